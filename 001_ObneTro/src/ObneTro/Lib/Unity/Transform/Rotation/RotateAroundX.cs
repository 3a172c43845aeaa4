/*
 * Rotation subclass that sets direction to the x axis before the base Start runs.
 */
using UnityEngine;

namespace ObneTro.Lib.Unity.Transform.Rotation
{
    public class RotateAroundX : Rotation
    {
        protected override void Start()
        {
            direction = new Vector3(1, 0, 0);
            base.Start();
        }
    }
}
