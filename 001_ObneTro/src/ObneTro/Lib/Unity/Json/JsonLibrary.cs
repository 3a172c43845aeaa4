/*
 * Two JSON library choices: Unity's own, or Newtonsoft's Json.NET.
 */
using UnityEngine;

namespace ObneTro.Lib.Unity.Json
{
    public enum JsonLibrary
    {
        UNITY_JSON,
        NEWTONSOFT_JSON
    }
}
