/*
 * Serializable record of backend endpoints, a version, a validity value and the dev-endpoint flag.
 */
using System;

namespace ObneTro.Miverel.Application.State
{
    [Serializable]
    public class BackendState
    {
        public string version;
        public string url;
        public string devUrl;
        public long valid;
        public bool usingDev;
    }
}
