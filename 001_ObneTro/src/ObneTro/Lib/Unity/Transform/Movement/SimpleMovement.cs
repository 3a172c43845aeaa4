using UnityEngine;

namespace ObneTro.Lib.Unity.Transform.Movement
{
    /// <summary>
    /// Moves the panel to a defined target position 
    /// </summary>
    public class SimpleMovement : Movement
    {
        public Vector2 target;

        /// <summary>
        /// Prepare the component values
        /// </summary>
        protected override void Start()
        {
            base.Start();
            // target is a fraction of the screen size, e.g. (0.5, 0.5) is the screen centre in
            // pixels when Start runs. It is stored as index 1.
            positions.Add(new Vector2(Screen.width * target.x, Screen.height * target.y));
        }

        /// <summary>
        /// Call this method to toogle between to positions inside the array.
        /// If the panel is at the first position, it will move to the second.
        /// The move would not be called if the moveTo flag is set to not -1.
        /// </summary>
        public void Toogle()
        {
            // Toggles are ignored while a move is running.
            if (moveTo >= 0)
            {
                return;
            }
            if (currentPosition == 0)
            {
                StartMoving(1);
            }
            else
            {
                StartMoving(0);
            }
        }
    }
}
