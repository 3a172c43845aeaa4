using System.Collections.Generic;
using MiverelApplication.Utility;
using ObneTro.Lib.Unity.Log;
using StartParameters = ObneTro.Lib.Unity.StartParameter.StartParameter;

namespace ObneTro.Miverel
{
    /// <summary>
    /// The app's start parameters (command line or deep link): "code" opens that theme after
    /// start, "group" loads that group.
    /// </summary>
    public static class MiverelStartParameter
    {
        public static void Evaluate()
        {
            Dictionary<string, string> parameters = StartParameters.Get(new List<string> { "code", "group" });
            if (parameters == null)
            {
                return;
            }
            if (parameters.TryGetValue("code", out string code) && !string.IsNullOrEmpty(code))
            {
                Logging.Log(typeof(MiverelStartParameter), "Found theme code in start parameter: " + code);
                ApplicationUtility.Instance.Settings.StartTheme = code;
            }
            if (parameters.TryGetValue("group", out string group) && !string.IsNullOrEmpty(group))
            {
                Logging.Log(typeof(MiverelStartParameter), "Found group in start parameter: " + group);
                ApplicationUtility.Instance.Groups.LoadGroup(group);
            }
        }
    }
}
