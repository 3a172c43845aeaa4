namespace ObneTro.Miverel
{
    /// <summary>
    /// Ids of the menu buttons, as passed to ApplicationController.MenuBtnPressed.
    /// </summary>
    public enum MenuAction
    {
        EVENTS,
        SEARCH,
        SCAN,
        SHARE,
        ABOUT,
        HELP,
        IMPRINT,
        SETTINGS
    }
}
