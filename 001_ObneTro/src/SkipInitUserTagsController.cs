/*
 * Next ends this step through the inherited Close, and Back reopens the user tags scene.
 */
using ObneTro.Lib.Unity.Log;
using ObneTro.Miverel;

public class SkipInitUserTagsController : SceneController
{
    public void Next()
    {
        Logging.Log(this, "User pressed next button.");
        Close();
    }

    public void Back()
    {
        Logging.Log(this, "User pressed back button.");
        SceneMgr.OpenScene("011-InitUserTags", null, null, true);
    }
}
