/*
 * Serializable group record with its cluster access list. IdCode joins id and token with a hyphen.
 */
using System;
using System.Collections.Generic;
using ObneTro.Lib.Unity.Pattern;


namespace ObneTro.Miverel.Application.State
{
    [Serializable]
    public class Group : JsonObject
    {
        public string name;
        public int id = 0;
        public string token;
        public List<ClusterAccess> clusters;
        public bool delete;
        public string code = null;

        /// <summary>
        /// For id 7 and token "ab" this yields "7-ab"; a null token leaves just "7-".
        /// </summary>
        public string IdCode => $"{id}-{token}";

        [Serializable]
        public struct ClusterAccess
        {
            public string code;
            public bool modify;
        }
    }
}
