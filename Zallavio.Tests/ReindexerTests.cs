/*
 * Runs the Reindexer exe end to end against a local FTP server, a mail sink and a site served by
 * the test. Each test builds a Rig, which copies the build output into a temp app folder and
 * rewrites five appSettings values to point at those services. A test runs the exe once or more,
 * changing the site or file permissions between runs. It then reads the state file beside the exe,
 * the remote index folder, the console output or the mail. Rig.Dispose stops the services and
 * deletes the whole temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Zallavio.Tests
{
    /// <summary>
    /// 010 Reindexer: the built exe, copied with its config into a temp folder, run against vsftpd
    /// (scripts/serve-ftp), an SMTP sink (Python's smtpd) and a site served by the test.
    /// </summary>
    public class ReindexerTests
    {
        sealed class Rig : IDisposable
        {
            /// <summary>
            /// Holds the FTP root, the app copy and the local index, all deleted in Dispose.
            /// </summary>
            readonly string dir = Repo.NewTempDir();
            readonly Process ftp;
            readonly SmtpSink smtp = new SmtpSink();
            public readonly TestWebServer Site = new TestWebServer();
            public readonly string App, Index, RemoteIndex;

            public Rig()
            {
                Site.Pages["site/index.html"] = "<html><head><title>Garden</title></head><body>Welcome. <a href=\"roses.html\">Roses</a></body></html>";
                Site.Pages["site/roses.html"] = "<html><head><title>Roses</title></head><body>Red roses smell sweet.</body></html>";
                // Outside site/, so the crawl never reaches it; it is requested only as the search
                // test page.
                Site.Pages["search.html"] = "<html><body>results</body></html>";
                int ftpPort = Repo.FreePort();
                ftp = Start("sh", "\"" + Repo.At("scripts", "serve-ftp") + "\" \"" + Path.Combine(dir, "ftp") + "\" " + ftpPort);
                Repo.WaitForPort(ftpPort);
                // The FTP root is dir/ftp, so the URL path /index/ is this folder.
                RemoteIndex = Path.Combine(dir, "ftp", "index");
                App = Path.Combine(dir, "app");
                Index = Path.Combine(dir, "index");
                Directory.CreateDirectory(App);
                Directory.CreateDirectory(Index);
                // The exe runs from a copy, so editing its config leaves the build output as it
                // was.
                foreach (string file in Directory.GetFiles(Repo.At("010_Reindexer", "bin", "Debug", "net48")))
                    File.Copy(file, Path.Combine(App, Path.GetFileName(file)));
                string config = Path.Combine(App, "Reindexer.exe.config");
                XDocument doc = XDocument.Load(config);
                foreach (XElement add in doc.Root.Element("appSettings").Elements("add"))
                {
                    string value;
                    switch ((string)add.Attribute("key"))
                    {
                        case "IndexDirectory": value = Index; break;
                        case "UploadFtpUrl": value = "ftp://127.0.0.1:" + ftpPort + "/index/"; break;
                        case "ImportUrl": value = Site.Url("site/index.html"); break;
                        case "SearchTestUrl": value = Site.Url("search.html"); break;
                        case "SmtpMailServerPort": value = smtp.Port.ToString(); break;
                        // Other keys keep their built values; continue skips the write below.
                        default: continue;
                    }
                    add.SetAttributeValue("value", value);
                }
                doc.Save(config);
            }

            static Process Start(string file, string arguments)
            {
                var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                return Process.Start(info);
            }

            /// <summary>
            /// Runs the exe once, until it ends by itself, and returns its console output. With
            /// terminal, its input is a terminal (script's) that stays open and sends no key.
            /// </summary>
            public string Run(bool terminal = false)
            {
                string exe = Path.Combine(App, "Reindexer.exe");
                // script -q runs quietly, -f flushes at once, -e returns the child's exit code,
                // and -c runs the command; its transcript goes to /dev/null.
                Process p = terminal ? Start("script", "-qfec \"mono \\\"" + exe + "\\\"\" /dev/null") : Start("mono", "\"" + exe + "\"");
                // Without a terminal, input is closed so any console read sees end of input at
                // once.
                if (!terminal) p.StandardInput.Close();
                var output = new StringBuilder();
                // Lines arrive on other threads, so the builder is locked; the final null line
                // appends an empty line.
                p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                p.BeginOutputReadLine();
                bool finished = p.WaitForExit(60000);
                if (!finished) p.Kill();
                // The wait without a timeout also lets the asynchronous output handler finish
                // before the text is read.
                p.WaitForExit();
                Assert.True(finished, "The run did not end within a minute:\n" + output);
                return output.ToString();
            }

            /// <summary>
            /// The tests see "Uploaded", "FailedIndex" and "FailedUpload" here.
            /// </summary>
            public string State => File.ReadAllText(Path.Combine(App, "Reindexer.exe-state.txt"));

            public string Remote(string name) => Path.Combine(RemoteIndex, name);

            public string[] RemoteSlices => Directory.GetFiles(RemoteIndex, "*.cfs").Select(Path.GetFileName).OrderBy(n => n).ToArray();

            public string Mail() => smtp.Mail();

            public void Dispose()
            {
                if (!ftp.HasExited) ftp.Kill();
                ftp.WaitForExit();
                smtp.Dispose();
                Site.Dispose();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FirstRunIndexesTheSiteUploadsTheIndexAndReachesTheSearchPage()
        {
            using (var rig = new Rig())
            {
                string output = rig.Run();

                Assert.Equal("Uploaded", rig.State);
                Assert.Equal(new[] { "1.cfs" }, rig.RemoteSlices);
                Assert.Equal("1.cfs", File.ReadAllText(rig.Remote("slices")).Trim());
                Assert.Contains(rig.Site.Url("site/roses.html"), File.ReadAllText(rig.Remote("Documents.xml")));
                // The last upload line ends with the slices file, so it is uploaded after every
                // other file.
                Assert.EndsWith("/index/slices", output.Split('\n').Last(l => l.Contains("Uploading ")).Trim());
                Assert.Contains("search.html", rig.Site.Requested);
                Assert.Contains("search page returns 200", output);
            }
        }

        [Fact]
        public void ARunOnATerminalThatSendsNoKeyEndsByItself()
        {
            using (var rig = new Rig())
            {
                Assert.Contains("Sent email", rig.Run(terminal: true));
                Assert.Equal("Uploaded", rig.State);
            }
        }

        [Fact]
        public void SecondRunAfterAPageChangedUploadsNewSlicesAndDeletesTheOld()
        {
            using (var rig = new Rig())
            {
                rig.Run();
                rig.Site.Pages["site/index.html"] = "<html><body>Welcome. <a href=\"roses.html\">Roses</a> <a href=\"tulips.html\">Tulips</a></body></html>";
                rig.Site.Pages["site/tulips.html"] = "<html><body>Tulips of spring.</body></html>";
                string output = rig.Run();

                Assert.Contains("Downloading only XML index files", output);
                Assert.Equal("Uploaded", rig.State);
                // The new slice replaces the old one on the server.
                Assert.Equal(new[] { "2.cfs" }, rig.RemoteSlices);
                Assert.Equal("2.cfs", File.ReadAllText(rig.Remote("slices")).Trim());
                Assert.Contains(rig.Site.Url("site/tulips.html"), File.ReadAllText(rig.Remote("Documents.xml")));
            }
        }

        [Fact]
        public void AFailedIndexIsRedoneFromTheRemoteCopyOnTheNextRun()
        {
            using (var rig = new Rig())
            {
                rig.Run();
                string home = rig.Site.Pages["site/index.html"];
                // With the start page gone the indexing fails, and the state and remote slices
                // show the upload was skipped.
                rig.Site.Pages.Remove("site/index.html");
                rig.Run();
                Assert.Equal("FailedIndex", rig.State);
                Assert.Equal(new[] { "1.cfs" }, rig.RemoteSlices);
                // A file left in the local index must be gone after the next run, since that run
                // downloads every remote file again.
                File.WriteAllText(Path.Combine(rig.Index, "stray.txt"), "left by the failed run");

                rig.Site.Pages["site/index.html"] = home;
                string output = rig.Run();

                Assert.Contains("previously failed indexing attempt", output);
                Assert.Contains("Downloading all existing index files", output);
                Assert.False(File.Exists(Path.Combine(rig.Index, "stray.txt")));
                Assert.Equal("Uploaded", rig.State);
                Assert.Equal(new[] { "2.cfs" }, rig.RemoteSlices);
            }
        }

        [Fact]
        public void AFailedUploadStopsAndIsRetriedOnTheNextRun()
        {
            using (var rig = new Rig())
            {
                // With the remote folder not writable the upload fails and no slices file arrives;
                // 755 makes it writable again for the retry.
                Chmod("555", rig.RemoteIndex);
                rig.Run();
                Assert.Equal("FailedUpload", rig.State);
                Assert.False(File.Exists(rig.Remote("slices")));

                Chmod("755", rig.RemoteIndex);
                string output = rig.Run();

                Assert.Contains("Attempting to upload previously failed upload attempt", output);
                Assert.Equal("Uploaded", rig.State);
                Assert.Equal(new[] { "1.cfs" }, rig.RemoteSlices);
                Assert.Equal("1.cfs", File.ReadAllText(rig.Remote("slices")).Trim());
            }
        }

        [Fact]
        public void AFailedDownloadStopsAndGivesUpWithoutIndexing()
        {
            using (var rig = new Rig())
            {
                rig.Run();
                // With this file's mode changed, the next download fails, so the run stops before
                // indexing and the state and remote slices stay as they were.
                Chmod("600", rig.Remote("ContentCategories.xml"));
                string output = rig.Run();

                Assert.Contains("Couldn't sync remote files to local", output);
                Assert.DoesNotContain("Indexer created", output);
                Assert.Equal("Uploaded", rig.State);
                Assert.Equal(new[] { "1.cfs" }, rig.RemoteSlices);
            }
        }

        [Fact]
        public void TheLogIsMailedWithAFailingSearchPageOnTop()
        {
            using (var rig = new Rig())
            {
                rig.Site.Pages["search.html"] = null;
                rig.Run();
                string mail = rig.Mail();

                // The sink logs each mail line as a Python bytes literal, so lines are matched in
                // b'...' form.
                Assert.Contains("b'Subject: Indexer'", mail);
                Assert.Contains("b'To: admin@127.0.0.1'", mail);
                // Line ends are made \n so the match needs an empty line directly followed by the
                // warning line, at the top of the body.
                Assert.Contains("b''\nb'SEARCH PAGE RETURNS AN ERROR CODE!!! CHECK FILES WERE UPLOADED CORRECTLY'", mail.Replace("\r\n", "\n"));
                Assert.Contains("Current state is: Unknown", mail);
                Assert.Contains("End session.", mail);
            }
        }

        /// <summary>
        /// Waits for chmod to end so the new mode holds before the next run.
        /// </summary>
        static void Chmod(string mode, string path) => Process.Start("chmod", mode + " \"" + path + "\"").WaitForExit();
    }
}
