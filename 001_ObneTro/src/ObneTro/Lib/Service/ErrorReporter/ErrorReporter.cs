using UnityEngine;
using ObneTro.Lib.Service.Mail;
using ObneTro.Lib.Unity.Components.Multilanguage;
using ObneTro.Lib.Unity.DeviceInfo;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Utility;
using ObneTro.Miverel;

namespace ObneTro.Lib.Service.ErrorReporter
{
    /// <summary>
    /// The error reporter service could be used to sent big logFiles or errors to an given address.
    /// To setup the error reporter you need to call `ErrorReporter.Init(to, from, filePaths);`
    /// This init method must be called once before sending logs or errors. (Do it before you hook into the log-listener)
    /// 
    /// After the setup you could call `SendErrors(condition, stacktrace)` to send an error log or
    /// `SendLogs()` to send a complete log file.
    /// </summary>
    public static class ErrorReporter
    {
        /// <summary>
        /// Becomes true only after Init has completed.
        /// </summary>
        public static bool IsInit { get => init; }

        /// <summary>
        /// These values will be shown in the error reporting popup if the user wants to send the error/logs to the developer.
        /// </summary>
        private static string lastCondition;
        /// <summary>
        /// Hold the most recent request. The popup's send action reads them when it is clicked, so
        /// a later request made before the click replaces what gets sent.
        /// </summary>
        private static string lastStacktrace;

        /// <summary>
        /// Where to send the reports?
        /// </summary>
        private static string to;
        /// <summary>
        /// Where is the reports coming from?
        /// </summary>
        private static string from;

        /// <summary>
        /// The files, which should be sent to the receiver.
        /// </summary>
        private static string[] filePaths;
        /// <summary>
        /// Sent instead of filePaths when a request is made with debug set to true.
        /// </summary>
        private static string[] filePathsDebug;

        /// <summary>
        /// Unix time of the last send attempt; it is only used for logging here.
        /// </summary>
        private static long lastSend;
        /// <summary>
        /// The helper values and flags.
        /// </summary>
        private static bool init;

        /// <summary>
        /// Call init once before you can send reports.
        /// The error report will be sent to a default smtp mail server.
        /// </summary>
        /// <param name="to">A mail address like myname@example.com, where the report will be sent.</param>
        /// <param name="from">A mail address, where the report id from.</param>
        /// <param name="sendingFilePaths">The paths of files which should be added as attachment to the mails, which will be sent by using this library.</param>
        public static void Init(string to, string from, string[] sendingFilePaths, string[] sendingFilePathsDebug)
        {
            // Only the first successful Init counts; later calls are ignored, even when they pass
            // different addresses.
            if (init)
            {
                return;
            }

            //Setup library values
            ErrorReporter.to = to;
            ErrorReporter.from = from;
            filePaths = sendingFilePaths;
            filePathsDebug = sendingFilePathsDebug;

            //Setup the smtp config
            MailService.SetupSmtp("smtp.mailhost.example", 587, true, "SMTP_USERNAME", "SMTP_PASSWORD");

            // Both path arrays must be non-null, because string.Join throws on a null array and
            // init would then stay false.
            Logging.Log("ErrorReporter: Setup successful with file path " + string.Join(", ", filePaths) + " and debug file paths " + string.Join(", ", sendingFilePathsDebug));
            // Set last, so a failure above leaves the reporter uninitialised and Init can be
            // called again.
            init = true;
        }

        public static void RequestSendingLog(string condition, string stacktrace, bool debug = false)
        {
            if (!init)
            {
                Logging.LogError("ErrorReporter: Can't sending LogFile, because the error reporter hasn't been initialised. Call ErrorReport.Init(to, from, sendigFilePaths) first.");
                return;
            }

            lastCondition = condition;
            lastStacktrace = stacktrace;

            Unity.Log.LogFile.Instance.WriteLog(null);

            var dialog = new DialogPopUp
            {
                Head = MultilanguageManager.Instance.GetTextForKey("ML_APP_ERROR_HEADER"),
                Body = MultilanguageManager.Instance.GetTextForKey("ML_APP_ERROR_BODY")
            };
            // Mail is sent only when the user picks the send action; the other action does
            // nothing.
            dialog.AddAction(MultilanguageManager.Instance.GetTextForKey("ML_POPUP_SEND"), () =>
            {
                SendErrorLogs(lastCondition, lastStacktrace, debug);
            });
            dialog.AddAction(MultilanguageManager.Instance.GetTextForKey("ML_POPUP_DONT_SEND"), () =>
            {
                //If the user doesn't want to send something, then there is nothing to do :)
            });
            dialog.Show();
        }

        /// <summary>
        /// Send an error mail.
        /// </summary>
        /// <param name="condition">The condition of this error.</param>
        /// <param name="stacktrace">The stacktrace, containing each called method before this error.</param>
        /// <param name="debug">If debug=true the debug log files will be sent instead of the production log files.</param>
        private static void SendErrorLogs(string condition, string stacktrace, bool debug = false)
        {
            // The subject is the condition text on one line, as a mail subject takes no line breaks.
            string subject = condition?.Replace("\r", "").Replace("\n", " ");
            string body = SetupBody(condition, stacktrace);
            lastSend = Util.GetUnixTime();

            Logging.Log(string.Format("ErrorReporter: Tried to send mail at {0}, debugLog: {1}", Util.FromUnixTime(lastSend), debug));

            string[] attachmentPaths = (debug) ? ErrorReporter.filePathsDebug : ErrorReporter.filePaths;
            // SendMail sends asynchronously by default, so this returns before delivery, and the
            // result appears only in the MailService log.
            MailService.SendMail(from, to, subject, body, attachmentPaths);
        }

        /// <summary>
        /// Helper method to setup the mail body.
        /// </summary>
        /// <param name="condition">Error mail condition.</param>
        /// <param name="stacktrace">Error mail stacktrace.</param>
        /// <returns>Mail body content</returns>
        private static string SetupBody(string condition, string stacktrace)
        {
            // For example, condition "NullRef" and trace "at X" give "NullRef\n\nat X\n\n"
            // followed by the device info.
            return condition + "\n\n" + stacktrace + "\n\n" + Unity.DeviceInfo.DeviceInfo.GetDeviceInfo;
        }
    }
}
