/*
 * Runs the two console tools against a small site served in-process and checks what they leave on
 * disk, on a local FTP server and in a mail sink. Each test builds an index of the site in a fresh
 * temp folder with IndexedSite or the import runner. It publishes that index once through
 * IndexModel, then changes the site and runs the Republisher exe on the same index folder.
 * Assertions read the republisher.log written into the index folder, the slice files at the target
 * and the pages the site was asked for. xUnit makes a new instance per test, so the folder and web
 * server are never shared, and Dispose removes both.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zallavio.SearchEngine;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Web.Design.IMT2;
using Zallavio.SearchEngine.Web.Design.IMT2.Content.Publish;
using Xunit;

namespace Zallavio.Tests
{
    /// <summary>
    /// 007's console tools: the import runner, and the republish task (started by the Republisher
    /// exe) publishing to a folder and to vsftpd (scripts/serve-ftp), on sites served by the test.
    /// </summary>
    public class ImportRunnerRepublisherTests : IDisposable
    {
        /// <summary>
        /// Deleted recursively in Dispose, so every file a test or a tool writes under it goes with
        /// it.
        /// </summary>
        readonly string dir = Repo.NewTempDir();
        readonly TestWebServer site = new TestWebServer();
        readonly string index;

        public ImportRunnerRepublisherTests()
        {
            // The home page links only to roses.html, so a crawl from it finds two pages;
            // search.html stays unlinked and serves only as the publish test page.
            site.Pages["index.html"] = "<html><head><title>Garden</title></head><body>Welcome. <a href=\"roses.html\">Roses</a></body></html>";
            site.Pages["roses.html"] = "<html><head><title>Roses</title></head><body>Red roses smell sweet.</body></html>";
            site.Pages["search.html"] = "<html><body>results</body></html>";
            // "cabinet" holds the letters of a bin folder, which publishing skips.
            index = Path.Combine(dir, "cabinet", "index");
            Directory.CreateDirectory(index);
        }

        public void Dispose()
        {
            site.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Starts the exe under mono with its path quoted and closes its input at once, so any read
        /// from the console sees end of input instead of waiting. Output is read asynchronously
        /// before the wait so a full pipe cannot block the child; after 8 s the child is killed and
        /// the assert fails with whatever it had printed.
        /// </summary>
        static string Run(string exe, string arguments)
        {
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true };
            // With this setting Mono matches paths case-insensitively and accepts backslashes as
            // separators.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(start))
            {
                p.StandardInput.Close();
                var output = p.StandardOutput.ReadToEndAsync();
                bool exited = p.WaitForExit(8000);
                if (!exited) p.Kill();
                Assert.True(exited, "Still running 8 s after its start:\n" + output.Result);
                return output.Result;
            }
        }

        /// <summary>
        /// The index folder is the only argument; the target and test page come from the
        /// publish.cfg saved earlier by SavePublishCfgInfo.
        /// </summary>
        string Republish() => Run(Repo.At("007_Zallavio", "Republisher", "bin", "Debug", "net48", "Republisher.exe"), "\"" + index + "\"");

        string Log => File.ReadAllText(Path.Combine(index, "republisher.log"));

        /// <summary>
        /// Sorted so the names compare directly with the fixed arrays in the asserts.
        /// </summary>
        static string[] Slices(string folder) => Directory.GetFiles(folder, "*.cfs").Select(Path.GetFileName).OrderBy(n => n).ToArray();

        /// <summary>
        /// An index of the site (slice 1.cfs) with a direct proxy saved, so IndexModel asks no
        /// outside site for one; the returned model publishes it and saves publish.cfg.
        /// </summary>
        IndexModel IndexedSite(string smtpMailServer = "")
        {
            // With the default empty mail server no report can reach the sink; only the folder
            // test passes the sink's port.
            var conf = new Configuration { IndexDirectory = index, WebProxy = null, SmtpMailServer = smtpMailServer, EmailFrom = "republisher@localhost", EmailTo = "admin@localhost" };
            // Saved before the index is built, so the IndexModel opened at the end reads the same
            // settings from this folder.
            new ConfigurationManager(index).SaveSettings(conf);
            var documents = new DocumentIndex(conf);
            documents.ImportWebsite(site.Url("index.html"));
            // Optimizing and closing leave a single slice, which is why the first publish is
            // expected to hold only 1.cfs.
            documents.Optimize();
            documents.Close();
            return new IndexModel(index);
        }

        [Fact]
        public void TheImportRunnerImportsTheSiteAndOptimizesThenEnds()
        {
            // Arguments are the index folder and the start page; the two imported items are the
            // home page and roses.html.
            string output = Run(Repo.At("007_Zallavio", "src", "ImportRunner", "bin", "Debug", "net48", "ImportRunner.exe"), "\"" + index + "\" " + site.Url("index.html"));

            Assert.Contains("Successfully imported 2 items", output);
            Assert.Equal("1.cfs", File.ReadAllText(Path.Combine(index, "slices")).Trim());
            Assert.Contains(site.Url("roses.html"), File.ReadAllText(Path.Combine(index, "Documents.xml")));
            Assert.Contains("Optimizing", File.ReadAllText(Path.Combine(index, "republisher.log")));
        }

        [Fact]
        public void TheRepublisherCopiesANewIndexToTheFolderAndDeletesTheOldSlicesOnceTheTestPagePasses()
        {
            // The folder name has a non-ASCII letter, so the copy is also checked on such a path.
            string target = Path.Combine(dir, "Veröffentlicht");
            Directory.CreateDirectory(target);
            using (var smtp = new SmtpSink())
            {
                // Mail from the Republisher goes to the sink on its port.
                IndexModel model = IndexedSite("127.0.0.1:" + smtp.Port);
                model.SavePublishCfgInfo(target, true, site.Url("search.html"));
                model.Publish(target, s => { }, false, null);
                Assert.Equal(new[] { "1.cfs" }, Slices(target));
                // While Documents.xml is held with FileShare.None, a second publish must surface
                // an IOException, or any subclass, instead of finishing.
                using (File.Open(Path.Combine(target, "Documents.xml"), FileMode.Open, FileAccess.Read, FileShare.None))
                    Assert.ThrowsAny<IOException>(() => model.Publish(target, s => { }, false, null));
                // Closed before the separate Republisher process works on the same index folder.
                model.Close();
                site.Pages["index.html"] += "<a href=\"tulips.html\">Tulips</a>";
                site.Pages["tulips.html"] = "<html><body>Tulips of spring.</body></html>";
                // A null page makes the test page fail, which the log check after the next run
                // expects.
                site.Pages["search.html"] = null;

                // A failed test page keeps the old slice: the new 2.cfs is copied but 1.cfs stays,
                // and the failure is also mailed.
                Republish();
                Assert.Contains("Test page " + site.Url("search.html") + " failed.", Log);
                Assert.Equal(new[] { "1.cfs", "2.cfs" }, Slices(target));
                string mail = smtp.Mail();
                Assert.Contains("Subject: Republisher report", mail);
                Assert.Contains("To: admin@localhost", mail);
                Assert.Contains("Test page " + site.Url("search.html") + " failed.", mail);

                site.Pages["search.html"] = "<html><body>results</body></html>";
                // Each run writes a new slice number, so this run adds 3.cfs; with the test page
                // passing, 1.cfs and 2.cfs are deleted.
                Republish();
                Assert.Contains("Deleted OK", Log);
                Assert.Equal(new[] { "3.cfs" }, Slices(target));
                Assert.Equal("3.cfs", File.ReadAllText(Path.Combine(target, "slices")).Trim());
                Assert.Contains(site.Url("tulips.html"), File.ReadAllText(Path.Combine(target, "Documents.xml")));
                // Two requests in all means one per Republisher run and none from the direct
                // Publish calls.
                Assert.Equal(2, site.Requested.Count(p => p == "search.html"));
                // Opening and closing a DocumentIndex on the target checks that the published
                // folder loads as an index without throwing.
                new DocumentIndex(new Configuration { IndexDirectory = target }).Close();
            }
        }

        [Fact]
        public void TheRepublisherUploadsANewIndexOverFtpAndDeletesTheOldSlices()
        {
            int port = Repo.FreePort();
            // The script serves dir/ftp, so the FTP folder "index" is this local folder and its
            // files can be read directly.
            string remote = Path.Combine(dir, "ftp", "index");
            Process ftp = Process.Start(new ProcessStartInfo("sh", "\"" + Repo.At("scripts", "serve-ftp") + "\" \"" + Path.Combine(dir, "ftp") + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            try
            {
                // Waits until the server accepts connections before anything uploads.
                Repo.WaitForPort(port);
                IndexModel model = IndexedSite();
                model.SavePublishCfgInfo("ftp://127.0.0.1", port, "index", "anonymous", "republisher@127.0.0.1", false, site.Url("search.html"));
                // The user is anonymous, with a mail-style password.
                model.Publish("ftp://127.0.0.1", port, "index", "anonymous", "republisher@127.0.0.1", s => { }, false, null);
                model.Close();
                Assert.Equal(new[] { "1.cfs" }, Slices(remote));
                site.Pages["index.html"] += "<a href=\"tulips.html\">Tulips</a>";
                site.Pages["tulips.html"] = "<html><body>Tulips of spring.</body></html>";

                Republish();

                // After a successful run the old slice is deleted from the server and only 2.cfs
                // remains.
                Assert.Contains("Deleted 1.cfs", Log);
                Assert.Equal(new[] { "2.cfs" }, Slices(remote));
                Assert.Equal("2.cfs", File.ReadAllText(Path.Combine(remote, "slices")).Trim());
                Assert.Contains(site.Url("tulips.html"), File.ReadAllText(Path.Combine(remote, "Documents.xml")));
                Assert.Contains("search.html", site.Requested);

                // Downloads into dir from the same remote folder the Republisher used.
                var fetcher = new FTPUploader("ftp://127.0.0.1:" + port + "/index", dir, "anonymous", "republisher@127.0.0.1", s => { });
                // 1.cfs no longer exists remotely, so Download must return false; running it on a
                // task lets a hang fail the test after 10 s instead of stalling the run.
                Task<bool> download = Task.Run(() => fetcher.Download(new[] { "1.cfs", "slices" }));
                Assert.True(download.Wait(10000), "Still fetching 10 s after 1.cfs failed");
                Assert.False(download.Result);
            }
            finally
            {
                // The server is stopped and waited for here, before Dispose deletes the folder it
                // serves.
                if (!ftp.HasExited) ftp.Kill();
                ftp.WaitForExit();
            }
        }
    }
}
