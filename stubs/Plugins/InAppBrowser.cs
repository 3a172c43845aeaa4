// Stand-in for the InAppBrowser Unity plugin (prints what it is asked): not the plugin.
using System;

public static class InAppBrowser
{
    public class DisplayOptions
    {
        public bool displayURLAsPageTitle = true;
        public string backButtonText;
        public string barBackgroundColor;
        public string textColor;
        public string pageTitle;
        public bool pinchAndZoomEnabled;
    }

    public static void ClearCache() => Console.WriteLine("InAppBrowser.ClearCache");

    /// <summary>
    /// Only prints the address and options; the plugin opens the page in a browser view.
    /// </summary>
    public static void OpenURL(string URL, DisplayOptions displayOptions)
    {
        var o = displayOptions ?? new DisplayOptions();
        Console.WriteLine($"InAppBrowser.OpenURL: {URL} (title: {(o.displayURLAsPageTitle ? URL : o.pageTitle)}, back: {o.backButtonText}, "
            + $"bar: {o.barBackgroundColor}, text: {o.textColor}, zoom: {o.pinchAndZoomEnabled})");
    }

    public static void OpenURL(string URL) => OpenURL(URL, null);

    public static void CloseBrowser() => Console.WriteLine("InAppBrowser.CloseBrowser");
}
