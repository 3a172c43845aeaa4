/*
 * Two-valued movement direction, either Up or Down, nothing else.
 */
using UnityEngine;

using UI = ObneTro.Lib.Unity.UI;
using ObneTro.Lib.Unity;

namespace ObneTro.Lib.Utility.Extensions
{
    public enum MoveDirection
    {
        Up,
        Down
    }
}
