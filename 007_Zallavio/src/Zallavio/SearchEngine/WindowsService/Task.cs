using System.Net.Mail;

namespace Zallavio.SearchEngine.WindowsService
{
    public class Task
    {
        /// <summary>
        /// Sends a mail from Configuration.EmailFrom to Configuration.EmailTo through
        /// Configuration.SmtpMailServer ("host" or "host:port"). A timeout of -1 keeps the mail
        /// client's own.
        /// </summary>
        public static void SendEmail(string subject, string body, Configuration conf, int timeout)
        {
            string[] server = conf.SmtpMailServer.Split(':');
            using (SmtpClient client = server.Length > 1 ? new SmtpClient(server[0], int.Parse(server[1])) : new SmtpClient(server[0]))
            {
                if (timeout > 0)
                    client.Timeout = timeout;
                client.Send(conf.EmailFrom, conf.EmailTo, subject, body);
            }
        }
    }
}
