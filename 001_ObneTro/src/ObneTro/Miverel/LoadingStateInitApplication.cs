/*
 * Runs the app's one-time setup on the first Handle call; the loader keeps calling Handle every
 * frame, and later calls do nothing. The log path and error reporter are set before anything else
 * runs. The conf.ini values are applied before the start parameters are evaluated, so the config's
 * group is already loading by then. A user is created before the first scene opens.
 */
using System.IO;
using MiverelApplication.Utility;
using ObneTro.Lib.Service.ErrorReporter;
using ObneTro.Lib.Service.Mail;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Utility.Pattern.State;

namespace ObneTro.Miverel
{
    /// <summary>
    /// The app's start: log file, error reporter, conf.ini, start parameters and the user, then
    /// the first scene ("002", or the how-to "008" until it was done once). Final state.
    /// </summary>
    public class LoadingStateInitApplication : State
    {
        private bool done;

        public LoadingStateInitApplication() : base(true)
        {
        }

        public override void OnEnter(StateMachine stateMachine, State previousState)
        {
        }

        public override void OnExit(StateMachine stateMachine, State nextState)
        {
        }

        public override void Handle(StateMachine stateMachine)
        {
            if (done)
            {
                return;
            }
            // Set before the work, so a throw partway through does not rerun the setup on the next
            // frame.
            done = true;

            ApplicationUtility app = ApplicationUtility.Instance;
            string logFile = Path.Combine(app.General.DataPath, "log.txt");
            LogFile.Path = app.General.DataPath;
            ErrorReporter.Init(app.Settings.ErrorReceiver, app.Settings.ErrorSender, new[] { logFile },
                               new[] { logFile, Path.Combine(app.General.DataPath, "ApplicationState.jer") });

            ApplicationConfig config = ApplicationConfig.Instance;
            // Each config value is applied only when it is set; an empty host, URL or group leaves
            // things as they are.
            if (!string.IsNullOrEmpty(config.SmtpHost))
            {
                MailService.SetupSmtp(config.SmtpHost, config.SmtpPort, config.SmtpTls, "SMTP_USERNAME", "SMTP_PASSWORD");
            }
            if (!string.IsNullOrEmpty(config.BackendUrl))
            {
                app.Backend.UpdateExternalUrl(config.BackendUrl);
            }
            if (!string.IsNullOrEmpty(config.Group))
            {
                app.Groups.LoadGroup(config.Group);
                // Besides loading it now, the group is also stored as persistent in the general
                // state.
                app.General.AddPersistentGroup(config.Group);
            }
            if (config.UserTags != null)
            {
                app.General.AddPersistentUserTags(config.UserTags);
            }
            app.General.UpdateDefaultGeolocation(config.Latitude, config.Longitude);

            MiverelStartParameter.Evaluate();

            // A UserId of 0 means no user has been stored yet.
            if (app.User.UserId == 0)
            {
                Logging.Log("LoadingStateInitApplication: No user yet, create one.");
                app.User.CreateUser();
            }

            SceneMgr.OpenScene(app.Settings.Init ? "002" : "008");
        }
    }
}
