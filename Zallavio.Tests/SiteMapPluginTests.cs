/*
 * Checks that DocumentIndex loads the event handler assembly named by EventHandlerAssemblyPath and
 * that this handler writes sitemap.txt into the index folder. A wrong path must leave the
 * dispatcher uninitialized, name the path in its problems, write no sitemap and still let the
 * crawl finish.
 */
using System.IO;
using Zallavio.SearchEngine.Index;
using Xunit;

namespace Zallavio.Tests
{
    public class SiteMapPluginTests
    {
        /// <summary>
        /// 66-character rules: hash lines separate blocks, and a dash line separates a page from
        /// the links under it.
        /// </summary>
        static readonly string Hashes = new string('#', 66), Dashes = new string('-', 66);

        [Fact]
        public void TheEngineLoadsThePluginWhichMapsEachCrawledPage()
        {
            using (var site = CoreIndexTests.Site())
            {
                var conf = CoreIndexTests.NewIndex();
                // Points into the Debug net48 build output, so that project must be built before
                // this test runs.
                conf.EventHandlerAssemblyPath = Repo.At("011_ZallavioSearchEngine", "bin", "Debug", "net48", "Zallavio.SearchEngine.ExternalEventHandler.dll");
                var index = new DocumentIndex(conf);
                index.ImportWebsite(site.Url("site/index.html"));
                index.Close();

                Assert.True(conf.CentralEventDispatcher.Initialized);
                string map = File.ReadAllText(Path.Combine(conf.IndexDirectory, "sitemap.txt"));
                // Removing \r lets the check pass with either line ending. This expects the tulips
                // block to list notes.txt as its only link.
                Assert.Contains(string.Join("\n", Hashes, site.Url("site/tulips.html"), Dashes, site.Url("site/notes.txt"), ""), map.Replace("\r", ""));
                // The index block lists its links in order, including a page outside the site
                // folder and a host on another domain, and it ends at the next hash rule.
                Assert.Contains(string.Join("\n", Hashes, site.Url("site/index.html"), Dashes, site.Url("site/roses.html"), site.Url("site/tulips.html"),
                    site.Url("site/broken.html"), site.Url("outside.html"), "http://example.invalid/", Hashes), map.Replace("\r", ""));
                Assert.Equal(4, System.Text.RegularExpressions.Regex.Matches(map, Hashes).Count);
            }
        }

        [Fact]
        public void AWrongPluginPathIsReportedAndTheCrawlGoesOn()
        {
            using (var site = CoreIndexTests.Site())
            {
                var conf = CoreIndexTests.NewIndex();
                conf.EventHandlerAssemblyPath = "missing.dll";
                var index = new DocumentIndex(conf);
                // The crawl still returns four items even though the assembly failed to load.
                Assert.Equal(4, index.ImportWebsite(site.Url("site/index.html")).Count);
                index.Close();
                Assert.False(conf.CentralEventDispatcher.Initialized);
                Assert.Contains("missing.dll", conf.CentralEventDispatcher.InitializationProblems);
                Assert.False(File.Exists(Path.Combine(conf.IndexDirectory, "sitemap.txt")));
            }
        }
    }
}
