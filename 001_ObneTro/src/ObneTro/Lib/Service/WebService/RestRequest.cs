/*
 * Enumerates the HTTP request methods used for web service calls.
 */
using UnityEngine;

using WebService = ObneTro.Lib.Service.WebService;
using Json       = ObneTro.Lib.Unity.Json;
using Log        = ObneTro.Lib.Unity.Log;

using UI         = ObneTro.Lib.Unity.UI;

namespace ObneTro.Lib.Service.WebService
{
    public enum RestRequest 
    { 
        GET, 
        PUT, 
        POST, 
        DELETE, 
        HEAD, 
        /// <summary>
        /// NONE is the only member naming no HTTP method.
        /// </summary>
        NONE
    }
}
