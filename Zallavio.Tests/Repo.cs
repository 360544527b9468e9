/*
 * Test helpers that find the checkout root, create temporary folders and start local servers for
 * tests to talk to. WebSite runs a shell script and SmtpSink runs Python's smtpd as child
 * processes. Each takes a port from FreePort in its field initializer, passes it on the command
 * line, and blocks in WaitForPort until the port accepts connections. Dispose stops the child
 * process and waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Zallavio.Tests
{
    /// <summary>Paths of the checkout and the programs that tests start.</summary>
    static class Repo
    {
        /// <summary>
        /// Computed once, the first time Repo is used.
        /// </summary>
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one folder at a time from the build output. If no ancestor holds the
            // solution, dir becomes null above the filesystem root and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "Zallavio.sln")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>
        /// The parts are joined first and then put under Root, so At("scripts", "serve-web") gives
        /// Root/scripts/serve-web.
        /// </summary>
        public static string At(params string[] parts) => Path.Combine(Root, Path.Combine(parts));

        /// <summary>A new empty folder, deleted when the test run ends.</summary>
        public static string NewTempDir()
        {
            // The "N" format gives 32 hex digits without hyphens, so every call names a distinct
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "zallavio-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // IO and access errors are swallowed during cleanup, so the folder can be left behind
            // without failing the run.
            AppDomain.CurrentDomain.DomainUnload += (s, e) => { try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { } };
            return dir;
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system choose a free port. The listener is stopped before
            // returning so that the caller can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void WaitForPort(int port, int seconds = 60)
        {
            // With the default of 60 s and a 200 ms pause after each refused connect, this makes
            // at most about 300 attempts. After the deadline, the last SocketException is
            // rethrown.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                // The connection is closed at once, because only its success matters.
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { if (DateTime.Now > end) throw; Thread.Sleep(200); }
            }
        }
    }

    /// <summary>A web site served by scripts/serve-web on 127.0.0.1 for the life of the object.</summary>
    sealed class WebSite : IDisposable
    {
        readonly Process process;
        /// <summary>
        /// Field initializers run before the constructor body, so Port is set when the command line
        /// is built.
        /// </summary>
        public readonly int Port = Repo.FreePort();

        public WebSite(string siteFolder)
        {
            // The script path and the site folder are quoted for sh, and the port is passed as the
            // third argument.
            process = Process.Start(new ProcessStartInfo("sh", "\"" + Repo.At("scripts", "serve-web") + "\" \"" + siteFolder + "\" " + Port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            Repo.WaitForPort(Port);
        }

        public string Url(string path) => "http://127.0.0.1:" + Port + "/" + path;

        public string Get(string path)
        {
            using (var client = new WebClient())
                return client.DownloadString(Url(path));
        }

        public void Dispose()
        {
            // Sends the default signal to the sh process by id, then gives it up to 10 s to exit.
            if (!process.HasExited) Process.Start("kill", process.Id.ToString()).WaitForExit();
            process.WaitForExit(10000);
        }
    }
}

namespace Zallavio.Tests
{
    /// <summary>An SMTP sink on 127.0.0.1 (Python 3.11's smtpd) that keeps what it is sent.</summary>
    sealed class SmtpSink : IDisposable
    {
        readonly Process process;
        readonly System.Text.StringBuilder mail = new System.Text.StringBuilder();
        public readonly int Port = Repo.FreePort();

        public SmtpSink()
        {
            // -u makes Python's output unbuffered so that lines arrive as they are printed, and
            // DebuggingServer writes each received message to stdout.
            process = Process.Start(new ProcessStartInfo("python3", "-u -m smtpd -n -c DebuggingServer 127.0.0.1:" + Port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // The handler runs on a reader thread, so each append is made under the same lock that
            // Mail reads with.
            process.OutputDataReceived += (s, e) => { lock (mail) mail.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            Repo.WaitForPort(Port);
        }

        /// <summary>What was sent, once a message has ended (waits up to 5 s for one).</summary>
        public string Mail()
        {
            // 50 checks 100 ms apart make about 5 s. If no marker appears, whatever has been
            // collected is returned anyway, which may be empty.
            for (int i = 0; i < 50; i++)
            {
                lock (mail)
                    if (mail.ToString().Contains("END MESSAGE")) break;
                Thread.Sleep(100);
            }
            lock (mail) return mail.ToString();
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }
    }
}
