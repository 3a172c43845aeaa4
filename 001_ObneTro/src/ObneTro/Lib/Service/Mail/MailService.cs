using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using ObneTro.Lib.Unity.Log;
using Logging = ObneTro.Lib.Unity.Log.Logging;

namespace ObneTro.Lib.Service.Mail
{
    /// <summary>
    /// This is a data container class for holding all important values to send an mail.
    /// </summary>
    public class Mail
    {
        public string from;
        public string to;
        public string subject;
        public string body;
        public string[] files;
        public bool async;
        
        /// <summary>
        /// Constructor to initialise the mail object
        /// </summary>
        /// <param name="files">Optional array, containing all file paths to attach on the mail.</param>
        public Mail(string from, string to, string subject, string body, string[] files = null, bool async = true)
        {
            this.from = from;
            this.to = to;
            this.subject = subject;
            this.body = body;
            this.files = files;
            this.async = async;
        }
    }

    /// <summary>
    /// Static service with one shared configuration for all callers; SetupSmtp must run before
    /// SendMail.
    /// </summary>
    public static class MailService
    {
        /// <summary>
        /// The mail service configuration which stores all values for the smtp configuration.
        /// This must be set-up by the user with SetupSmtp(smtp, port, ssl, username, pw)
        /// </summary>
        private static MailServiceConfiguration config;

        /// <summary>
        /// Set-up the smtp configuration.
        /// </summary>
        /// <param name="smtp">The mail server address.</param>
        /// <param name="port">The mail server port, which must be open.</param>
        /// <param name="ssl">Must this service use tls?</param>
        /// <param name="username">The username for login to the mail server. If the username is the same as the sender address, you could use sender as this parameter aswell.</param>
        /// <param name="pw">The password for login to the mail server</param>
        public static void SetupSmtp(string smtp, int port, bool ssl, string username, string pw)
        {
            // Each call replaces the previous configuration, and later SendMail calls use the
            // newest one.
            config = new MailServiceConfiguration(smtp, port, ssl, username, pw);
        }

        /// <summary>
        /// This method could be used to send a mail, it does all steps like creating smtp client, setting up mail objects and send it.
        /// Call SetupSmtp before you call SendMail, otherwise an error is raised and SendMail will not do anything!
        /// </summary>
        /// 
        /// <param name="from">Sender</param>
        /// <param name="to">Recipients</param>
        /// <param name="subject">Mail subject</param>
        /// <param name="body">Message content</param>
        /// <param name="files">Optional array, containing all file paths to attach on the mail.</param>
        /// <param name="async">Send sync/async</param>
        public static void SendMail(string from, string to, string subject, string body, string[] files = null, bool async = true)
        {
            //If there is no valid configuration, throw an error because the configuration hast to be set up first!
            if (config == null)
            {
                // Without a configuration the mail is dropped after logging, and nothing is thrown
                // to the caller.
                Logging.LogError("MailService: Smtp config must be setup before calling SendMail. Call SetupSmtp.");
                return;
            }

            //Create necessary objects
            SmtpClient smtpClient = CreateSmtpClient();
            if (smtpClient == null)
            {
                Logging.LogError("MailService: Cancel sending, because of an invalid smtp client.");
                return;
            }
            MailMessage mailMessage = CreateMail(from, to, subject, body, files);
            if (mailMessage == null)
            {
                Logging.LogError("MailService: Cancel sending, because of an invalid mail.");
                return;
            }

            //Send it
            ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            // Attachments keep their files open until they are disposed, so the message, its
            // attachments and the client are disposed once SendCompleted fires.
            smtpClient.SendCompleted += (s, o) =>
            {
                mailMessage.Attachments.Dispose();
                mailMessage.Dispose();
                smtpClient.Dispose();
            };

            // SendAsync returns at once, and its outcome is reported only through SendCompleted.
            // Send blocks the calling thread until the server answers and throws on failure.
            if (async)
            {
                smtpClient.SendAsync(mailMessage, null);
            }
            else
            {
                // SendCompleted fires only for SendAsync, so a synchronous send disposes here.
                using (smtpClient)
                using (mailMessage)
                {
                    smtpClient.Send(mailMessage);
                }
            }
        }

        /// <summary>
        /// Helper method to create an smtp client by using the mail config.
        /// </summary>
        /// <returns>Smtp client or null on error.</returns>
        private static SmtpClient CreateSmtpClient()
        {
            try
            {
                // Construction errors are logged and turned into null, and SendMail then cancels
                // the send.
                SmtpClient smtp = new SmtpClient(config.Smtp)
                {
                    Port = config.Port,
                    Credentials = new NetworkCredential(config.Username, config.Pw),
                    EnableSsl = config.Ssl
                };
                // Logs the outcome of every send made through this client.
                smtp.SendCompleted += SendCompletedCallback;

                Logging.Log("MailService: Successful initializing smtp client.");
                return smtp;
            }
            catch (System.Exception e)
            {
                Logging.LogError("MailService: Initializing smtp client failed.");
                Logging.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// Create a mail object from the provided values. Each mail must not have any attachment files.
        /// </summary>
        /// <param name="from">The mail sender.</param>
        /// <param name="to">The mail recipients.</param>
        /// <param name="subject">The message subject.</param>
        /// <param name="body">The message content.</param>
        /// <param name="files">An string array of all file paths, which should be attached to the mail.</param>
        private static MailMessage CreateMail(string from, string to, string subject, string body, string[] files = null)
        {
            MailMessage mail = null;
            try
            {
                mail = new MailMessage();
                mail.From = new MailAddress(from);
                mail.To.Add(to);
                mail.Subject = subject;
                mail.Body = body;

                if (files != null)
                {
                    Logging.Log(nameof(MailService), "Files attached, load them: " + string.Join(", ", files));
                    // Paths that do not exist are skipped silently; only the full list given by
                    // the caller is logged.
                    var mailAttachments = files
                        .Where(File.Exists)
                        .Select(file => new Attachment(file))
                        .ToList();
                    foreach (Attachment attachment in mailAttachments)
                    {
                        mail.Attachments.Add(attachment);
                    }
                }
            }
            catch (System.Exception e)
            {
                Logging.LogError("MailService: Creating Mail failed.");
                Logging.LogException(e);
                mail?.Dispose();
                return null;
            }
            return mail;
        }

        /// <summary>
        /// The method will be called, when the mail is successfully sent.
        /// </summary>
        /// <param name="sender">Object, which will invoke this method.</param>
        /// <param name="e">Event object.</param>
        static void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                Logging.Log("MailService: Sending was canceled.");
            }
            // e.Error holds the exception that ended a failed send.
            if (e.Error != null)
            {
                Logging.LogError("MailService: An Error occured while sending => " + e.Error.ToString());
            }
            else
            {
                Logging.Log("MailService: Sending Mail was successful.");
            }
        }
    }

    /// <summary>
    /// Data container class for smtp configurations.
    /// </summary>
    public class MailServiceConfiguration
    {
        /// <summary>
        /// True only when Smtp is null or empty.
        /// </summary>
        public bool Init { get => string.IsNullOrEmpty(Smtp); }
        public string Smtp { get; }
        public int Port { get; }
        public bool Ssl { get; }
        public string Username { get; }
        /// <summary>
        /// All values are read-only after construction, so changing them means calling SetupSmtp
        /// again.
        /// </summary>
        public string Pw { get; }

        public MailServiceConfiguration(string smtp, int port, bool ssl, string username, string pw)
        {
            Smtp = smtp;
            Port = port;
            Ssl = ssl;
            Username = username;
            Pw = pw;
        }
    }
}
