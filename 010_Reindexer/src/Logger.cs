/*
 * Collects timestamped log lines in memory, echoes each to the console and can also append it to a
 * file beside the assembly. Flush sends the collected text by e-mail when e-mail logging is on.
 * LogPanic places a message at the top of the collected text so it heads that e-mail. The SMTP
 * server, port, credentials and addresses all come from app settings.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Mail;
using System.Reflection;

namespace Reindexer
{
    public class Logger
    {
        private string LogFileName
        {
            // The assembly path plus a suffix; for example, Reindexer.exe becomes
            // Reindexer.exe.log.txt.
            get { return GetType().Assembly.Location + ".log.txt"; }
        }
        
        private bool toEmail;
        private bool toFile;

        public Logger(bool toEmail, bool toFile)
        {            
            this.toEmail = toEmail;
            this.toFile = toFile;
            // Keeps the file bounded: a log larger than 500,000 bytes is deleted at startup, and
            // the next logged line starts a new file.
            if (toFile && File.Exists(LogFileName) && new FileInfo(LogFileName).Length > 500000)
            {
                File.Delete(LogFileName);
            }
        }

        private StringBuilder logBody = new StringBuilder();

        public void Log(string message)
        {
            // Log is called from the indexer's helper threads as well as the main thread. The lock
            // keeps each line whole and in the same order in the buffer, the file and the console.
            lock (logBody)
            {
                string s = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + ": " + message;
                logBody.AppendLine(s);
                if (toFile)
                {
                    using (StreamWriter w = new StreamWriter(LogFileName, true))
                    {
                        w.WriteLine(s);
                    }
                }

                Console.WriteLine(s);
            }
        }               

        public void LogPanic(string message)
        {
            Log(message);  
            // The message has already been logged in sequence above, so the e-mail shows it twice:
            // at the top and in its place.
            logBody.Insert(0, message + "\r\n\r\n");
        }

        public void Flush()
        {
            // Nothing is sent when e-mail logging is off, and the buffer is not cleared either
            // way.
            if (toEmail) SendEmail("Indexer", logBody.ToString());
        }

        private void SendEmail(string subject, string body)
        {
            Console.WriteLine("Sending email");
            try
            {
                // A missing port setting converts to 0.
                SmtpClient client = new SmtpClient(ConfigurationManager.AppSettings["SmtpMailServer"], Convert.ToInt32(ConfigurationManager.AppSettings["SmtpMailServerPort"]));
                // Specify username and password
                if (ConfigurationManager.AppSettings["SmtpMailServerUsername"] != null && ConfigurationManager.AppSettings["SmtpMailServerPassword"] != null)
                {
                    // Credentials are set only when both the user name and password settings
                    // exist; otherwise the client keeps its defaults.
                    client.UseDefaultCredentials = false;

                    client.Credentials = new NetworkCredential(ConfigurationManager.AppSettings["SmtpMailServerUsername"], ConfigurationManager.AppSettings["SmtpMailServerPassword"]);
                }
                client.Send(ConfigurationManager.AppSettings["EmailFrom"], ConfigurationManager.AppSettings["EmailTo"], subject, body);
                Console.WriteLine("Sent email");
            }
            catch (Exception e)
            {
                // Send failures go only to the console and not to the log, and they do not stop
                // the program.
                Console.WriteLine(e.Message);
            }
        }
    }   
}
