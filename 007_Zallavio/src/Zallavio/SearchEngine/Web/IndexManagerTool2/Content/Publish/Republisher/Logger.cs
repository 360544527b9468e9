/*
 * Collects timestamped log lines for a job in a StringBuilder and, when file logging is on, also
 * appends each line to republisher.log in the configured index directory. Flush sends the whole
 * buffer to one destination: an email when emailing was requested, otherwise a log entry.
 */
using System;
using System.IO;
using System.Text;

namespace Zallavio.SearchEngine.Web.IndexManagerTool2.Content.Publish.Republisher
{
    /// <summary>
    /// Collects log lines in memory and optionally in a file in the index directory; on flush they are emailed or written to the log
    /// </summary>
    public class Logger
    {
        private bool _toEmail;
        private bool _toFile;
        internal StringBuilder logBuffer;
        internal static string LogFileName = "republisher.log";
        private Configuration _conf;

        private string LogFilePath
        {
            get
            {
                // Rebuilt on each use from the index directory in the configuration.
                return Path.Combine(_conf.IndexDirectory, LogFileName);
            }
        }

        public Logger(bool toEmail, bool toFile, Configuration conf)
        {
            logBuffer = new StringBuilder();
            _conf = conf;
            _toEmail = toEmail;
            _toFile = toFile;
            //start a fresh log file once it has grown too large
            if (toFile && File.Exists(LogFilePath) && new FileInfo(LogFilePath).Length > 500000L)
            {
                // The 500000-byte limit is checked only here, so a single logger's run can grow
                // the file past it.
                File.Delete(LogFilePath);
            }
        }

        public void Log(string message)
        {
            lock (logBuffer)
            {
                // The stamp uses the current culture's short date and short time formats.
                string line = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " " + message;
                logBuffer.AppendLine(line);
                if (_toFile)
                {
                    // On every call the file is opened, appended to and closed inside the lock, so
                    // concurrent Log calls write whole lines in order.
                    using (StreamWriter file = new StreamWriter(LogFilePath, true))
                    {
                        file.WriteLine(line);
                    }
                }
            }
        }

        public void LogPanic(string message)
        {
            Log(message);
            // Also puts the message at the top of the buffer so a flushed report starts with it.
            // The message therefore appears twice, once untimestamped at the top and once
            // timestamped in sequence.
            logBuffer.Insert(0, message + "\r\n");
        }

        public void Flush()
        {
            // Email replaces the log entry rather than adding to it.
            if (_toEmail)
            {
                SendEmail("Republisher report", logBuffer.ToString());
                return;
            }
            Zallavio.SearchEngine.DataAccess.Log.WriteLogEntry("Republisher", "Republisher log: " + logBuffer.ToString(), _conf);
        }

        private void SendEmail(string subject, string body)
        {
            Zallavio.SearchEngine.WindowsService.Task.SendEmail(subject, body, _conf, -1);
        }
    }
}
