/*
 * Runs the onboarding step for joining a group, either from a typed code or from a scanned QR
 * code. Both paths end in Groups.LoadGroup with AddGroupCallback. On success it shows a dialog and
 * swaps the skip button for the next button; on failure it shows an error dialog. A scanned string
 * is accepted only if it starts with the expected address prefix, and its code and group
 * parameters are then read from it. Skip and Next open the following onboarding scenes, and the
 * state observer method does nothing.
 */
using System;
using System.Collections.Generic;
using ObneTro.Lib.Unity.Components.Multilanguage;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Lib.Utility.Url;
using ObneTro.Miverel;
using ObneTro.Miverel.Application.State;
using MiverelApplication.Utility;
using UnityEngine;
using UnityEngine.UI;
using ObneTro.Lib.Service.ErrorReporter;
using ZXing;

public class InitGroupsController : SceneController, IApplicationStateObserver
{
    public InputField groupCode;
    public GameObject skip;
    public GameObject next;

    public void OpenScanner()
    {
        Logging.Log(this, "Open Scanner.");
        // QrCodeScanned is passed as the delegate that receives the scanned string from the
        // scanner scene.
        SceneMgr.OpenScene("003-ScanQrCode", null, QrCodeScanned, false);
    }

    public void AddCode()
    {
        string code = this.groupCode.text;
        Logging.Log(this, $"Add Code {code}.");
        // The field text is sent as it is, even when empty; the result arrives in
        // AddGroupCallback.
        MonoBehaviorSingleton<ApplicationUtility>.Instance.Groups.LoadGroup(code, AddGroupCallback);
    }

    public void Skip()
    {
        Logging.Log(this, "User pressed skip.");
        SceneMgr.OpenScene("010-SkipInitGroups", null, null, true);
    }

    public void Next()
    {
        Logging.Log(this, "User pressed next.");
        SceneMgr.OpenScene("011-InitUserTags", null, null, true);
    }

    private void QrCodeScanned(string inputString)
    {
        Logging.Log(this, $"Received scanned string: {inputString}");
        // A string without the expected address prefix is rejected with a dialog before any
        // parameter is read.
        if (!inputString.StartsWith("https://resources.mood-app.example"))
        {
            ShowScanFailurePopup();
            return;
        }
        // Only the code and group parameters are requested. Either, both or neither may be
        // present; with neither, the scan ends without any message.
        Dictionary<string, string> urlParameter = UrlUtil.GetParameter(inputString, new List<string>(){"code", "group"});

        if (urlParameter.ContainsKey("code"))
        {
            Logging.Log(typeof(MiverelStartParameter), "Found theme code in deeplink: " + urlParameter["code"]);
            // A theme code is stored as the start theme in settings, and no dialog confirms it.
            MonoBehaviorSingleton<ApplicationUtility>.Instance.Settings.StartTheme = urlParameter["code"];
        }

        if (urlParameter.ContainsKey("group"))
        {
            Logging.Log(typeof(MiverelStartParameter), "Found group in deeplink: " + urlParameter["group"]);
            // The group parameter takes the same loading path as a typed code.
            MonoBehaviorSingleton<ApplicationUtility>.Instance.Groups.LoadGroup(urlParameter["group"], AddGroupCallback);
        }
    }

    private void SetSkipToNext()
    {
        this.skip.SetActive(false);
        this.next.SetActive(true);
    }

    /// <summary>
    /// errorMessage defaults to null, in which case the failure dialog falls back to the localized
    /// invalid-code text, just as it does for an empty string.
    /// </summary>
    private void AddGroupCallback(bool success, string idCode, string groupName, string errorMessage = null)
    {
        if (success)
        {
            ShowGroupAddSuccessPopup(groupName);
            // After a success the screen offers next instead of skip.
            SetSkipToNext();
        }
        else
        {
            this.ShowGroupAddFailedPopup(errorMessage);
        }
    }

    private void ShowGroupAddSuccessPopup(string groupname)
    {
        DialogPopUp dialog = new DialogPopUp
        {
            Head = MultilanguageManager.Instance.GetTextForKey("ML_GROUPS_SUCCESS_HEADER"),
            Body = MultilanguageManager.Instance.GetTextForKey("ML_GROUPS_SUCCESS") + " " + groupname
        };
        // Confirming the success dialog goes straight on to the user tags scene through Next.
        dialog.AddAction(MultilanguageManager.Instance.GetTextForKey("ML_POPUP_NEXT"), Next);
        dialog.Show();
    }

    private void ShowGroupAddFailedPopup(string errorMessage)
    {
        DialogPopUp dialog = new DialogPopUp
        {
            Head = MultilanguageManager.Instance.GetTextForKey("ML_GROUPS_ADD_HEADER"),
            Body = string.IsNullOrEmpty(errorMessage)
                ? MultilanguageManager.Instance.GetTextForKey("ML_GROUPS_ADD_INVALID")
                : errorMessage
        };
        dialog.AddAction(MultilanguageManager.Instance.GetTextForKey("ML_POPUP_NEXT"), delegate {});
        dialog.Show();
    }

    private void ShowScanFailurePopup()
    {
        DialogPopUp dialog = new DialogPopUp
        {
            Head = "QR-Code scannen fehlgeschlagen",
            Body =
                "Der QR-Code scheint nicht zu unserer App zu gehören, falls doch versuchen Sie es bitte erneut."
        };
        dialog.AddAction("Ok", delegate {});
        dialog.Show();
    }


    public void ApplicationStateChanged(MiverelApplication.State.ApplicationState applicationState)
    {
    }
}
