/*
 * Runs the onboarding step for user tags. Next checks the selection held by the linked
 * UserTagsController; if it is valid, the active tags go to the user state and this scene closes,
 * otherwise an error dialog asks for more tags. Back returns to the scene shown after skipping
 * groups.
 */
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Miverel;
using ObneTro.Miverel.Application.State;
using MiverelApplication.Utility;
using UnityEngine;
using ObneTro.Lib.Unity.Components.Multilanguage;

public class InitUserTagsController : SceneController
{
    public UserTagsController userTagController;

    public void Next()
    {
        if (this.userTagController.IsValid())
        {
            MonoBehaviorSingleton<ApplicationUtility>.Instance.User.UpdateUserTags(this.userTagController.GetActiveTags());
            // The scene closes only after the tags have been handed over.
            SceneMgr.CloseScene();
        }
        else
        {
            this.ShowTagsError();
        }
    }

    public void OpenUserTagScreen()
    {
        Logging.Log(this, "User pressed edit user tags.");
        SceneMgr.OpenScene("006-UserTagsSettings");
    }

    public void Back()
    {
        Logging.Log(this, "User pressed back button.");
        SceneMgr.OpenScene("010-SkipInitGroups", null, null, true);
    }

    private void ShowTagsError()
    {
        DialogPopUp dialog = new DialogPopUp
        {
            Head = "Schlagwörter nicht richtig eingestellt!",
            Body = "Es wurde einige erforderliche Schlagwörter nicht ausgewählt, bitte wählen sie weitere aus. "
        };
        dialog.AddAction("OK", delegate { });
        dialog.Show();
    }
}
