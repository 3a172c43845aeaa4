using UnityEngine;

namespace ObneTro.Lib.Unity.Transform.Rotation
{
    /// <summary>
    /// Parent class for panel rotation.
    /// </summary>
    public abstract class Rotation : MonoBehaviour
    {
        //Set the direction and rotation values to the different angles.
        protected Vector3 direction = new Vector3(0, 0, 0);

        //Visible
        public bool rotateAtStart = false;
        public float degree;
        public float duration;

        //Hidden
        private float currentDuration;
        private float totalDegree;
        private float remainingDegree;
        private bool isRotate = false;

        /// <summary>
        /// Prepare the component values
        /// </summary>
        protected virtual void Start()
        {
            // Inspector values are copied once here; later changes to degree or duration take
            // effect only through StartRotation.
            currentDuration = duration;
            totalDegree = degree;
            remainingDegree = degree;
            isRotate = rotateAtStart;
        }

        /// <summary>
        /// While rotate == true, execute this method each frame.
        /// </summary>
        private void FixedUpdate()
        {
            if(isRotate)
            {
                DoRotate();
            }
        }

        /// <summary>
        /// Rotates the object depending on the speed and degree.
        /// </summary>
        private void DoRotate()
        {
            //Calculate remaining degree and update speed
            float updateSpeed = totalDegree * Time.deltaTime / currentDuration;
            // For example, 90 degrees over 2 seconds with a 0.02 second step gives 0.9 degrees per
            // step for 100 steps. The last step is clamped so the total is exact; a negative
            // degree turns back the same way.
            if (Mathf.Abs(remainingDegree) > Mathf.Abs(updateSpeed))
            {
                remainingDegree -= updateSpeed;
            }
            else
            {
                updateSpeed = remainingDegree;
                remainingDegree = 0;
                isRotate = false;
            }

            //Move it
            Vector3 totalUpdateSpeed = new Vector3(updateSpeed * direction.x, updateSpeed * direction.y, updateSpeed * direction.z);
            // transform.Rotate turns around local axes by default.
            transform.Rotate(totalUpdateSpeed);
        }

        /// <summary>
        /// Rotates the object depending on its values.
        /// -> direction
        /// -> rotation
        /// -> duration
        /// -> currentDuration (init with Start() method)
        /// -> totalDegree (to total rotation time, init with Start() method)
        /// -> remainingDegree (init with Start() method)
        /// -> isRotate = true
        /// </summary>
        public void StartRotation()
        {
            currentDuration = duration;
            totalDegree = degree;
            remainingDegree = degree;
            isRotate = true;
        }

        /// <summary>
        /// A duration of zero gives an infinite step, so the degree is applied at once. The
        /// inspector fields are left unchanged.
        /// </summary>
        public void StartRotation(float duration, float degree)
        {
            currentDuration = duration;
            totalDegree = degree;
            remainingDegree = degree;
            isRotate = true;
        }
    }
}
