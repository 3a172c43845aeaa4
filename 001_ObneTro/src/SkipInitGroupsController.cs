/*
 * Handles the screen shown after skipping groups. Next moves on to the user tags scene and Back
 * returns to the group scene, and both log the press first.
 */
using ObneTro.Lib.Unity.Components.Multilanguage;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Miverel;
using ObneTro.Miverel.Application.State;
using MiverelApplication.Utility;
using UnityEngine;

public class SkipInitGroupsController : SceneController
{
    public void Next()
    {
        Logging.Log(this, "User pressed next button.");
        SceneMgr.OpenScene("011-InitUserTags", null, null, true);
    }

    public void Back()
    {
        Logging.Log(this, "User pressed back button.");
        SceneMgr.OpenScene("009-InitGroups", null, null, true);
    }
}
