/*
 * Drives the how-to scene. Start opens the group setup scene and shows the help screen after one
 * second. Done records that setup is finished and opens scene "002". Back returns to the tag-skip
 * scene.
 */
using MiverelApplication.Utility;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Lib.Unity.Log;
using UnityEngine;

namespace ObneTro.Miverel
{
    public class ApplicationHowTo : SceneController
    {
        public GameObject helpScreen;

        public void Start()
        {
            SceneMgr.OpenScene("009-InitGroups");
            // Invoke by method name delays the help screen by one second.
            Invoke(nameof(ShowHelpScreen), 1);
        }

        public void ShowHelpScreen()
        {
            if (helpScreen != null)
            {
                helpScreen.SetActive(true);
            }
        }

        public void Done()
        {
            ApplicationUtility.Instance.Settings.Init = true;
            SceneMgr.OpenScene("002", null, null, true);
        }

        public void Back()
        {
            Logging.Log(this, "User pressed back button.");
            SceneMgr.OpenScene("012-SkipInitUserTags");
        }
    }
}
