using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ObneTro.Lib.Unity.Transform.Movement
{
    /// <summary>
    /// Parent class for panel movement on the xy-plane.
    /// </summary>
    public abstract class Movement : MonoBehaviour
    {
        //Flags and values
        protected List<Vector2> positions = new List<Vector2>();
        /// <summary>
        /// -1 means idle; otherwise it is the index of the position moved towards on each
        /// FixedUpdate.
        /// </summary>
        protected int moveTo = -1;
        /// <summary>
        /// A zero offset also marks a move that has not started yet. StartMoving rejects targets
        /// equal to the current position.
        /// </summary>
        protected Vector2 offset = new Vector2(0, 0);
        protected Vector2 remaninigOffset = new Vector2(0, 0);

        //Visible in editor
        public float duration;

        //Helper vriables
        protected RectTransform rectTransform;
        protected bool isInit = false;
        protected int currentPosition = 0;

        /// <summary>
        /// Prepare the component values
        /// </summary>
        protected virtual void Start()
        {
            // Without a RectTransform, isInit stays false and StartMoving ignores all calls.
            rectTransform = GetComponent<RectTransform>();
            if (rectTransform == null)
            {
                return;
            }
            // Index 0 is the starting position, and subclasses append their targets after
            // base.Start.
            positions.Add(rectTransform.position);
            currentPosition = 0;
            isInit = true;
        }

        /// <summary>
        /// While moveTo is not -1, execute this method each frame.
        /// </summary>
        protected void FixedUpdate()
        {
            //Call here the move method, because its impossible to call the move method from a task/another thread
            //Because the UnityAPI isn't thread save (transform::getPosition or something like that).
            if (moveTo >= 0)
            {
                MoveTo(positions[moveTo]);
            }
        }

        /// <summary>
        /// Move the panel to a defined position at the intialised duration.
        /// If the panel already a position stored, it will move to it, then the draw target will be updated.
        /// </summary>
        /// <param name="index">A position to move.</param>
        public void StartMoving(int index)
        {
            if (!isInit)
            {
                return;
            }

            //Check if the index is in range of our stored positions.
            if (positions.Count == 0)
            {
                return;
            }
            if (positions.Count <= index)
            {
                return;
            }

            //Check if we are at the desired position, dont move to dert position again
            if (positions[index].x == rectTransform.position.x && positions[index].y == rectTransform.position.y)
            {
                return;
            }

            //Start the move task for the provided time by the MovingPopUp component.
            //A new target during a running move takes its own offset from the current position.
            offset = Vector2.zero;
            currentPosition = index;
            moveTo = index;
        }

        /// <summary>
        /// Move the panel to the given position
        /// </summary>
        /// <param name="target">Target position to move</param>
        protected void MoveTo(Vector2 target)
        {
            //If the duration equals zero, move it by skipping this move loop
            if (duration == 0)
            {
                // With zero duration the panel jumps straight to the target.
                rectTransform.position = target;
                moveTo = -1;
                return;
            }

            //If the offset equals Vector2(0, 0), setup the offset to
            if (offset == Vector2.zero)
            {
                // The offset is taken once, at the first step, from the current position.
                offset.x = target.x - rectTransform.position.x;
                offset.y = target.y - rectTransform.position.y;
                remaninigOffset = offset;
            }

            //calculate the moveable area
            Vector2 updatePosition = new Vector2((offset.x * Time.deltaTime) / duration,
                (offset.y * Time.deltaTime) / duration);

            //Check the remaining offset
            if (Mathf.Abs(remaninigOffset.x) < Mathf.Abs(updatePosition.x))
            {
                // Clamping to the remainder makes the last step land on the target and leaves the
                // remainder at exactly zero.
                updatePosition.x = remaninigOffset.x;
            }
            if (Mathf.Abs(remaninigOffset.y) < Mathf.Abs(updatePosition.y))
            {
                updatePosition.y = remaninigOffset.y;
            }

            //Move the panel
            rectTransform.position = new Vector2(rectTransform.position.x + updatePosition.x, rectTransform.position.y + updatePosition.y);

            //Update remaining offset
            remaninigOffset -= updatePosition;

            //If we are really at the position, set move flag to false.
            if (remaninigOffset.x == 0 && remaninigOffset.y == 0)
            {
                // The offset is cleared so the next move computes its own.
                offset = Vector2.zero;
                moveTo = -1;
            }
        }
    }
}
