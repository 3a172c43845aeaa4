/*
 * Rotation subclass that sets direction to the z axis before the base Start runs.
 */
using UnityEngine;

namespace ObneTro.Lib.Unity.Transform.Rotation
{
    public class RotateAroundZ : Rotation
    {
        protected override void Start()
        {
            direction = new Vector3(0, 0, 1);
            base.Start();
        }
    }
}
