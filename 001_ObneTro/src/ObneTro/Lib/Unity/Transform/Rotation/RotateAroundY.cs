/*
 * Rotation subclass that sets direction to the y axis before the base Start runs.
 */
using UnityEngine;

namespace ObneTro.Lib.Unity.Transform.Rotation
{
    public class RotateAroundY : Rotation
    {
        protected override void Start()
        {
            direction = new Vector3(0, 1, 0);
            base.Start();
        }
    }
}
