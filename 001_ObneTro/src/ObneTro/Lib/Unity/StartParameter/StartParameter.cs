using System;
using System.Collections.Generic;
using UnityEngine;
using ObneTro.Lib.Service.ErrorReporter;
using ObneTro.Lib.Unity.DeepLinking;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Lib.Utility.CommandLine;
using ObneTro.Lib.Utility.Url;

namespace ObneTro.Lib.Unity.StartParameter {
    /// <summary>
    /// Get start parameter from command line and/or deeplink
    /// </summary>
    public static class StartParameter {
        /// <summary>
        /// Get given keyed start parameter value from command line and/or deeplink
        /// </summary>
        /// <param name="keys">List of keys</param>
        /// <returns>Key value dictionary</returns>
        public static Dictionary<string, string> Get(List<string> keys) {
            // Mobile builds receive start options through a deep link and Windows builds through
            // the command line.
            if(Application.platform == RuntimePlatform.IPhonePlayer || 
               Application.platform == RuntimePlatform.Android) {
                Logging.Log(typeof(StartParameter).Name, "Read start parameter from deeplink");
                return GetParametersFromDeeplink(keys);
            }
            else if(Application.platform == RuntimePlatform.WindowsPlayer) {
                Logging.Log(typeof(StartParameter).Name, "Read start parameter from command line");
                return GetParametersFromCommandLine(keys);
            }
            else if(Application.platform == RuntimePlatform.WindowsEditor) {
                Logging.Log(typeof(StartParameter).Name, "Read start parameter (empty,in Editor)");
                return new Dictionary<string, string>();
            }
            // Any other platform gets null, while the Windows editor gets an empty dictionary, so
            // callers must handle both.
            return null;
        }

        /// <summary>
        /// Get given keyed start parameter value from deeplink
        /// </summary>
        /// <param name="keys">List of keys</param>
        /// <returns>Key value dictionary</returns>
        private static Dictionary<string, string> GetParametersFromDeeplink(List<string> keys) {
            string url = MonoBehaviorSingleton<DeepLinking.DeepLinking>.Instance.Get();
            // Null, not an empty dictionary, when no deep link has arrived.
            if(string.IsNullOrEmpty(url)) {
                return null;
            }
            return UrlUtil.GetParameter(url, keys);
        }

        /// <summary>
        /// Get given keyed start parameter value from command line
        /// </summary>
        /// <param name="keys">List of keys</param>
        /// <returns>Key value dictionary</returns>
        private static Dictionary<string, string> GetParametersFromCommandLine(List<string> keys) {
            string[] args = CommandLine.GetArgs();
            Logging.Log(typeof(StartParameter).Name, "CommandLineArgs: " + String.Join(",", args));
            // Null, not an empty dictionary, when the process was started without arguments.
            if(args.Length <= 0) {
                return null;
            }
            return CommandLine.GetParameter(args, keys);
        }
    }
}
