/*
 * Three theme list choices: My, Current and Nearby themes.
 */
using UnityEngine;

namespace ObneTro.Miverel.Application.State
{
    public enum ThemesList
    {
        My, Current, Nearby
    }
}
