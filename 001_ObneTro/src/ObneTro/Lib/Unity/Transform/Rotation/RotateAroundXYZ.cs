using UnityEngine;

namespace ObneTro.Lib.Unity.Transform.Rotation
{
    /// <summary>
    /// This class could be used to rotate all 3 axis in one script.
    /// Use the given parameters to set the flow and speed of the rotation.
    /// Call StartRotation() if you want to start the rotation at the beginning.
    /// Call StartRotation(speed, Vector3(x, y, z)) to set the rotation dynamically at runtime.
    /// </summary>
    public class RotateAroundXYZ : MonoBehaviour
    {
        //Public values to set the amount of roration and speed.
        public float rotationX = 360;
        public float rotationY = 360;
        public float rotationZ = 360;
        public float rotationSpeed = 1;
        public bool rotateAtStart = false;

        //Helperflags and values.
        private Vector3 speed;
        private Vector3 degree;
        private bool rotate = false;

        /// <summary>
        /// Prepare the component values
        /// </summary>
        private void Start()
        {
            // rotationSpeed is the time in seconds each axis takes, e.g. 360 / 1 gives 360 degrees
            // per second.
            speed = new Vector3(rotationX / rotationSpeed, rotationY / rotationSpeed, rotationZ / rotationSpeed);
            Reset();
            rotate = rotateAtStart;
        }

        /// <summary>
        /// While rotate == true, execute this method each frame.
        /// </summary>
        private void FixedUpdate()
        {
            // Inside FixedUpdate, Time.deltaTime is the fixed timestep, so the rate does not
            // depend on frame rate.
            if (rotate)
            {
                DoRotate();
            }
        }

        /// <summary>
        /// Rotates the object depending on the speed and degree.
        /// </summary>
        private void DoRotate()
        {
            //Calculate the current moveable area.
            Vector3 updateSpeed = speed * Time.deltaTime;
            Debug.Log(Time.deltaTime);
            Debug.Log(speed);

            //Calculate remaining degree
            //So right, this part is a little bit ugly, but it has to be like that ... hope so :/
            //My question is, are the rotation angles really provided by the euler(x, y, z);. Because the real rotation
            //is not at these plane at all.
            if (degree.x != 0)
            {
                // The axes turn one after another, first x fully, then y, then z, and only one
                // axis moves per step. With 360 each at speed 1, the whole turn takes 3 seconds.
                // The last step of an axis is clamped to what remains, so it ends exactly on the
                // amount.
                if (Mathf.Abs(degree.x) > Mathf.Abs(updateSpeed.x))
                {
                    degree.x -= updateSpeed.x;
                }
                else
                {
                    updateSpeed.x = degree.x;
                    degree.x = 0;
                }

                updateSpeed.y = 0;
                updateSpeed.z = 0;
            }
            else if (degree.y != 0)
            {
                if (Mathf.Abs(degree.y) > Mathf.Abs(updateSpeed.y))
                {
                    degree.y -= updateSpeed.y;
                }
                else
                {
                    updateSpeed.y = degree.y;
                    degree.y = 0;
                }

                updateSpeed.x = 0;
                updateSpeed.z = 0;
            }
            else
            {
                if (Mathf.Abs(degree.z) > Mathf.Abs(updateSpeed.z))
                {
                    degree.z -= updateSpeed.z;
                }
                else
                {
                    updateSpeed.z = degree.z;
                    degree.z = 0;
                }

                updateSpeed.x = 0;
                updateSpeed.y = 0;
            }

            //If there is no degree left to rotate, then set the rotate flag off.
            if (degree.x == 0 && degree.y == 0 && degree.z == 0)
            {
                // The final clamped step is still applied below before the rotation stops.
                rotate = false;
            }

            //Move it
            transform.Rotate(updateSpeed);
        }

        /// <summary>
        /// Reset the degree to be totalDegree.
        /// </summary>
        private void Reset()
        {
            // Unity also calls a method named Reset in the editor when the component is added or
            // reset.
            degree = new Vector3(rotationX, rotationY, rotationZ);
        }

        /// <summary>
        /// Rotates the object depending on its values.
        /// -> rotationX
        /// -> rotationY
        /// -> rotationZ
        /// -> rotationSpeed
        /// </summary>
        public void StartRotation()
        {
            speed = new Vector3(rotationX / rotationSpeed, rotationY / rotationSpeed, rotationZ / rotationSpeed);
            Reset();
            rotate = true;
        }

        /// <summary>
        /// Start the rotation with the given parameters.
        /// </summary>
        /// <param name="duration">How long does it take to rotate the object?</param>
        /// <param name="degree">How much should the object be rotated?</param>
        public void StartRotation(float duration, Vector3 degree)
        {
            // The duration is in seconds per axis, e.g. degree (90, 0, 0) and duration 2
            // give 45 degrees per second on x.
            speed = new Vector3(degree.x / duration, degree.y / duration, degree.z / duration);
            this.degree = degree;
            rotate = true;
        }
    }
}
