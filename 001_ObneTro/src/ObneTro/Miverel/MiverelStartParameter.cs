using System.Collections.Generic;
using System.Linq;
using MiverelApplication.Utility;
using ObneTro.Lib.Unity.Log;
using StartParameters = ObneTro.Lib.Unity.StartParameter.StartParameter;

namespace ObneTro.Miverel
{
    /// <summary>
    /// The app's start parameters (command line or deep link): "code" opens that theme after
    /// start, "group" loads that group. A theme of a group not yet known opens once the group has
    /// loaded, since only then does the backend key cover it; when no request for the group is
    /// sent (e.g. the conf.ini group already loading), the code stays the start theme.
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
                if (string.IsNullOrEmpty(code) || ApplicationUtility.Instance.Groups.GetGroup(group.Split('-').Last()) != null)
                {
                    ApplicationUtility.Instance.Groups.LoadGroup(group);
                    return;
                }
                if (ApplicationUtility.Instance.Groups.LoadGroup(group, (success, token, name, error) => OpenTheme(code, token)))
                {
                    ApplicationUtility.Instance.Settings.StartTheme = null;
                }
            }
        }

        /// <summary>
        /// Opens the theme in the running main scene, or leaves it as start theme for the main
        /// scene's start.
        /// </summary>
        private static void OpenTheme(string code, string group)
        {
            ApplicationController controller = UnityEngine.Object.FindObjectOfType<ApplicationController>();
            if (controller == null)
            {
                ApplicationUtility.Instance.Settings.StartTheme = code;
                return;
            }
            controller.AddCode(code, group);
        }
    }
}
