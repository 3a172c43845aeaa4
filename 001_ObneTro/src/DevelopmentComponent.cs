/*
 * Keeps its game object active only in debug builds, checking once at start and again every frame.
 * It also gives debug controls two actions: asking the error reporter to send the log file, and
 * switching the application's backend through the shared utility singleton.
 */
using UnityEngine;
using ObneTro.Lib.Service.ErrorReporter;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Pattern;
using MiverelApplication.Utility;

public class DevelopmentComponent : MonoBehaviour
{
    void Start()
    {
        if (Debug.isDebugBuild)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (Debug.isDebugBuild)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void SendLogs()
    {
        ErrorReporter.RequestSendingLog("manuel debug logfile", "", true);
    }

    public void SwitchBackend()
    {
        Logging.Log("DevelopmentComponent: Switch Backend");
        MonoBehaviorSingleton<ApplicationUtility>.Instance.Backend.SwitchBackend();
    }
}
