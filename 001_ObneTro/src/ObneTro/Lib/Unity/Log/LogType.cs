/*
 * Same five members, in the same order, as UnityEngine.LogType.
 */
using System;

namespace ObneTro.Lib.Unity.Log
{
    public enum LogType { Error, Assert, Warning, Log, Exception } 
}
