using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using ObneTro.Lib.Service.ErrorReporter;
using ObneTro.Lib.Utility.FileIO;

namespace ObneTro.Lib.Unity.Log {
    /// <summary>
    /// Represents a log item which saved into a file
    /// </summary>
    public struct Log {
        public DateTime time;
        public string condition;
        public LogType type;

        public Log(DateTime time, string condition, LogType type) {
            this.time = time;
            this.condition = condition;
            this.type = type;
        }
    }

    /// <summary>
    /// Store logs in memory and write to file in lifecycle
    /// </summary>
    public class LogFile {
        /// <summary>
        /// List of logs
        /// </summary>
        private static List<Log> log = new List<Log>();
        /// <summary>
        /// Gets the singleton instance of the LogFile class.
        /// </summary>
        public static LogFile Instance { get { return lazy.Value; } }
        /// <summary>
        /// True: write is in progress
        /// </summary>
        bool writingInProgress = false;
        /// <summary>
        /// Path of the log file
        /// </summary>
        private static string path;
        /// <summary>
        /// Folder of the log file
        /// </summary>
        private static string folderPath;

        /// <summary>
        /// Instance of LogFile
        /// </summary>
        private static readonly Lazy<LogFile> lazy = new Lazy<LogFile>(() => new LogFile());

        /// <summary>
        /// Private constructor wth default parameter
        /// </summary>
        private LogFile() {

        }

        /// <summary>
        /// Gets the value of path property and sets the value of path property.
        /// </summary>
        /// <remarks>The setter deferred the path as folder path for special purpose files.</remarks>
        public static string Path {
            // Only the setter exists. Until a folder is set, WriteLog does nothing; log.txt and
            // tmp-log.txt are both kept in this folder.
            set {
                folderPath = value;
                path = System.IO.Path.Combine(folderPath, "log.txt");
            }
        }

        /// <summary>
        /// Add new log item to logs
        /// </summary>
        /// <param name="condition">Log message</param>
        /// <param name="type">Log type</param>
        public static void AddLog(string condition, LogType type) {
            // Uses a local time stamp. The list is static and grows until the next write clears
            // it.
            Log newLog = new Log(DateTime.Now, condition, type);
            // Logs come from any thread; the list is locked while it changes.
            lock (log) {
                log.Add(newLog);
            }
        }

        /// <summary>
        /// Start write logs asyncron to file
        /// </summary>
        /// <remarks>WriteLog is blocking by writingInProgress property. You need call it again from different thread to write it to file.</remarks>
        /// <param name="callback">This action will be called at the end of writing in the same thread which call writing</param>
        public void WriteLog(Action callback = null) {
            if (string.IsNullOrEmpty(path)) {
                return;
            }

            // Skips the call while a write is running; the flag is cleared at the end of Write, or
            // when Write stops early or fails.
            lock (log) {
                if (writingInProgress) {
                    return;
                }

                writingInProgress = true;
            }
            try {
                Write(callback);
            } catch {
                writingInProgress = false;
                throw;
            }
        }

        /// <summary>
        /// Maximum file size for log.txt
        /// </summary>
        private static long maxFileSize = 512 * 1024;
        /// <summary>
        /// Reducing log file size when get to maximum
        /// </summary>
        private void ReduceLogSize() {
            // Keeps the newest lines, counting back from the last line until they reach
            // 524288 - 150000 = 374288 bytes, and writes them in their order.
            string tempPath = System.IO.Path.Combine(folderPath, "tmp-log.txt");
            List<string> fileLog = File.ReadAllLines(path).ToList();

            if (!File.Exists(tempPath)) {
                File.Create(tempPath).Close();
            }
            using (var streamWriter = new StreamWriter(tempPath)) {
                int index = fileLog.Count - 1;
                long tempFileSize = 0;
                while (tempFileSize < maxFileSize - 150000) {
                    tempFileSize += streamWriter.Encoding.GetByteCount(fileLog[index--] + streamWriter.NewLine);
                }
                foreach (string line in fileLog.Skip(index + 1)) {
                    streamWriter.WriteLine(line);
                }
            }
            // The old file is deleted first because File.Move throws when the destination exists.
            File.Delete(path);
            File.Move(tempPath, path);
        }

        private void Write(Action callback) {
            FileInfo fi = new FileInfo(path);
            if (!File.Exists(path)) {
                File.Create(path).Close();
            }

            if (FileIO.IsFileLocked(fi)) {
                writingInProgress = false;
                return;
            }

            // Entries are copied and the list is cleared before writing, so entries added during
            // the write wait for the next call.
            List<Log> fileLog;
            lock (log) {
                fileLog = log.Select((item) => { return new Log(item.time, item.condition, item.type); }).ToList();

                log.Clear();
            }

            using (var streamWriter = new StreamWriter(path, true)) {
                foreach (Log item in fileLog) {
                    streamWriter.WriteLine("{0} | {1}: {2}", item.time, item.type, item.condition);
                }
            }

            // The size is checked after appending, and trimming brings the file back to about
            // 374288 bytes.
            if (fi.Length > maxFileSize) {
                ReduceLogSize();
            }

            writingInProgress = false;

            // The callback runs on the thread that called WriteLog, after the flag is cleared, and
            // only when the write ran.
            if (callback != null) {
                callback();
            }
        }
    }

    /// <summary>
    /// Log to file and console
    /// </summary>
    public class Logging {
        /// <summary>
        /// Hooks Unity's threaded log callback the first time Logging is used; output logged before
        /// that is not captured here.
        /// </summary>
        static Logging() {
            Application.logMessageReceivedThreaded += HandleUnityLog;
            // Console output only in the editor or development builds, while entries are always
            // added to the file list.
            UnityLogs = Application.isEditor || Debug.isDebugBuild;
        }

        /// <summary>
        /// Log to console and write it to log file
        /// </summary>
        /// <param name="e">Exception which be logged</param>
        public static void LogException(Exception e) {
            LogFile.AddLog(e.ToString(), LogType.Exception);
            UnityLog(e);
        }

        /// <summary>
        /// Log error to console and write it to log file
        /// </summary>
        /// <param name="message">Error message</param>
        public static void LogError(object message) {
            LogFile.AddLog(message.ToString(), LogType.Error);
            UnityLog(LogType.Error, message.ToString());
        }
        /// <summary>
        /// Log error to console and write it to log file
        /// </summary>
        /// <param name="sender">Logged object</param>
        /// <param name="message">Error message</param>
        public static void LogError(object sender, object message) {
            // The prefix is the runtime type name of sender, for example "CodeScanner: text";
            // sender must not be null.
            LogError(string.Format("{0}: {1}", sender.GetType().Name, message));
        }
        /// <summary>
        /// Log error to console and write it to log file
        /// </summary>
        /// <param name="sender">Logged object</param>
        /// <param name="message">Error message</param>
        public static void LogError(string sender, object message) {
            LogError(string.Format("{0}: {1}", sender, message));
        }

        /// <summary>
        /// Log to console and write it to log file
        /// </summary>
        /// <param name="message">Log message</param>
        public static void Log(object message) {
            LogFile.AddLog(message.ToString(), LogType.Log);
            UnityLog(LogType.Log, message.ToString());
        }
        /// <summary>
        /// Log message to console and write it to log file
        /// </summary>
        /// <param name="sender">Object which logged</param>
        /// <param name="message">Log message</param>
        public static void Log(object sender, object message) {
            Log(string.Format("{0}: {1}", sender.GetType().Name, message));
        }

        /// <summary>
        /// Log message to console and write it to log file
        /// </summary>
        /// <param name="sender">Object which logged</param>
        /// <param name="message">Log message</param>
        public static void Log(string sender, object message) {
            Log(string.Format("{0}: {1}", sender, message));
        }

        /// <summary>
        /// Log warning message to console and write it to log file
        /// </summary>
        /// <param name="message">Log message</param>
        public static void LogWarning(object message) {
            LogFile.AddLog(message.ToString(), LogType.Warning);
            UnityLog(LogType.Warning, message.ToString());
        }
        /// <summary>
        /// Log warning message to console and write it to log file
        /// </summary>
        /// <param name="sender">Object which logged</param>
        /// <param name="message">Log message</param>
        public static void LogWarning(object sender, object message) {
            LogWarning(string.Format("{0}: {1}", sender.GetType().Name, message));
        }

        /// <summary>
        /// Log warning message to console and write it to log file
        /// </summary>
        /// <param name="sender">Object which logged</param>
        /// <param name="message">Log message</param>
        public static void LogWarning(string sender, object message) {
            LogWarning(string.Format("{0}: {1}", sender, message));
        }

        /// <summary>
        /// True: Log to unity console
        /// Default: Editor or Debug build mode
        /// </summary>
        private static bool UnityLogs;

        /// <summary>
        /// Log message to unity console if UnityLogs is true
        /// </summary>
        /// <param name="type">Unity log type</param>
        /// <param name="message">Log message</param>
        private static void UnityLog(LogType type, string message) {
            // Types other than Warning and Error are printed as plain logs.
            if (UnityLogs) {
                switch (type) {
                    case LogType.Log:
                        Debug.Log(message);
                        break;
                    case LogType.Warning:
                        Debug.LogWarning(message);
                        break;
                    case LogType.Error:
                        Debug.LogError(message);
                        break;
                    default:
                        Debug.Log(message);
                        break;
                }
            }
        }

        /// <summary>
        /// Log exception to unity console
        /// </summary>
        /// <param name="e">Exception</param>
        private static void UnityLog(Exception e) {
            if (UnityLogs) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Handling Unity Logs and save exceptions to LogFile.
        /// </summary>
        /// <param name="condition">Log message</param>
        /// <param name="stackTrace">Callstack</param>
        /// <param name="type">Type of log</param>
        private static void HandleUnityLog(string condition, string stackTrace, UnityEngine.LogType type) {
            // Only exceptions from Unity's log are stored; other Unity messages are ignored here.
            if (type == UnityEngine.LogType.Exception) {
                LogFile.AddLog(condition, LogType.Exception);
                // Each exception triggers a write, and the log is sent with message and stack
                // trace only if that write actually runs.
                LogFile.Instance.WriteLog(() => {
                    ErrorReporter.RequestSendingLog(condition, stackTrace, Debug.isDebugBuild);
                });
            }
        }
    }
}
