/*
 * Tests the search engine's DocumentIndex directly, without the admin site: web crawls, XML rows,
 * folders and data-set classes as sources, location categories and the index write lock. Site()
 * supplies the crawled pages and is shared with the admin tests, and NewIndex gives each test a
 * fresh index directory. Several tests import into one DocumentIndex, close it, then open another
 * on the same configuration to check what was stored. Each test closes the instances it writes
 * through, because the lock test shows that a writer left open keeps every other instance from
 * opening or writing.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using Zallavio.SearchEngine;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.Documents;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Index.IndexableSources;
using Zallavio.SearchEngine.Search;
using Xunit;

namespace Zallavio.Tests
{
    public class CoreIndexTests
    {
        /// <summary>
        /// index.html links to two pages under site/, a broken one, one outside site/ and one on
        /// another host, and tulips links on to notes.txt. A null page is served as an error; the
        /// crawl test below expects a 500 for it.
        /// </summary>
        internal static TestWebServer Site()
        {
            var site = new TestWebServer();
            site.Pages["site/index.html"] = "<html><head><title>Home page</title><meta name=\"description\" content=\"The start\"></head><body>Welcome to the garden. <a href=\"roses.html\">Roses</a> <a href='tulips.html#top'>Tulips</a> <a href=\"broken.html\">Broken</a> <a href=\"/outside.html\">Out</a> <a href=\"http://example.invalid/\">Far</a></body></html>";
            site.Pages["site/roses.html"] = "<html><head><title>Roses</title></head><body><script>var hidden='zebra';</script>Red roses grow in the garden &amp; smell sweet, the best garden flowers. <a href=\"index.html\">Home</a></body></html>";
            site.Pages["site/tulips.html"] = "<html><head><title>Tulips</title></head><body>Tulips are flowers of spring. <a href=\"notes.txt\">Notes</a></body></html>";
            site.Pages["site/notes.txt"] = "plain notes about bulbs";
            site.Pages["site/broken.html"] = null;
            site.Pages["outside.html"] = "<html><body>outside the site</body></html>";
            return site;
        }

        internal static Configuration NewIndex() => new Configuration { IndexDirectory = Repo.NewTempDir() };

        /// <summary>
        /// The absolute URIs of a list of Documents, sorted so that a list in import order compares
        /// with a fixed expected array.
        /// </summary>
        static string[] Uris(ArrayList documents) => documents.Cast<Document>().Select(d => d.Uri.AbsoluteUri).OrderBy(u => u).ToArray();

        [Fact]
        public void CrawlFollowsLinksUnderTheStartAndReportsUnreadablePages()
        {
            using (var site = Site())
            {
                var conf = NewIndex();
                var index = new DocumentIndex(conf);
                var errors = new ArrayList();
                index.ReaderExceptionOccurred += (s, e) => errors.Add(e);
                // The crawl stays under site/: outside.html is never requested, the other host is
                // not added, and the #top link to tulips gives no second entry.
                ArrayList added = index.ImportWebsite(site.Url("site/index.html"));
                index.Close();

                string[] expected = { site.Url("site/index.html"), site.Url("site/notes.txt"), site.Url("site/roses.html"), site.Url("site/tulips.html") };
                Assert.Equal(expected, Uris(added));
                // Exactly one reader error is raised, for broken.html, and it carries the server's
                // 500 response.
                var error = Assert.IsType<ReaderExceptionOccurredEventArgs>(Assert.Single(errors));
                Assert.Equal(site.Url("site/broken.html"), error.Uri.AbsoluteUri);
                Assert.Equal(500, HttpStatusCode500(error));
                Assert.DoesNotContain("outside.html", site.Requested);

                // A new DocumentIndex on the same configuration reads back what the closed one
                // stored.
                index = new DocumentIndex(conf);
                Assert.Equal(expected, Uris(index.GetIndexedDocuments()));
                DocumentRecord home = index.GetDocument(new Uri(site.Url("site/index.html"))).DocumentRecord;
                Assert.Equal("Home page", home.Title);
                Assert.Equal("The start", home.Description);
                var source = (IndexableSourceRecord)Assert.Single(index.GetIndexableSourceRecords());
                // The crawl is stored as one source record that owns all four documents.
                Assert.Equal(4, index.GetNumberOfDocumentsFromIndexableSource(source));
                index.Close();
            }
        }

        static int HttpStatusCode500(ReaderExceptionOccurredEventArgs e) => (int)((System.Net.HttpWebResponse)e.WebException.Response).StatusCode;

        [Fact]
        public void AnUnreadableStartAndACancelStopTheCrawlAndTheNextBuildTakesWhatWasRead()
        {
            using (var site = Site())
            {
                var index = new DocumentIndex(NewIndex());
                // A start page that cannot be read throws instead of importing nothing.
                Assert.Throws<StartUrlCannotBeReadException>(() => index.ImportWebsite(site.Url("site/missing.html")));
                // After the pause, the loop below waits until one item is imported and then
                // cancels. The check that only one item was added depends on the pause holding the
                // crawl at that point.
                index.Pause();
                ArrayList added = null;
                var import = new Thread(() => added = index.ImportWebsite(site.Url("site/index.html")));
                import.Start();
                while (index.ItemsImported == 0)
                    Thread.Sleep(10);
                index.Cancel();
                import.Join();
                Assert.Single(added);
                Assert.True(index.Cancelled);
                index.Optimize();
                // The optimize builds the searchable index from the single item read before the
                // cancel, so garden gives one hit.
                Assert.Equal(1, new SearchAgent("", index.Configuration).Search("garden", 1, 10).Count);
                index.Close();
                // A second Close is accepted and leaves the index closed.
                index.Close();
                Assert.True(index.IsClosed);
            }
        }

        [Fact]
        public void ProtectedSitesAreCrawledWithTheirCredentials()
        {
            using (var site = Site())
            {
                // The test server now demands these credentials, and the configuration maps them
                // to the site/ prefix, so all four pages are read.
                site.User = "reader";
                site.Password = "secret";
                var conf = NewIndex();
                conf.WebsiteCredentials.Add(site.Url("site/"), new Zallavio.SearchEngine.Utils.ResourceCredentials("reader", "secret"));
                var index = new DocumentIndex(conf);
                Assert.Equal(4, index.ImportWebsite(site.Url("site/index.html")).Count);
                index.Close();
            }
        }

        internal static string WriteRecipesXml()
        {
            string path = Path.Combine(Repo.NewTempDir(), "recipes.xml");
            File.WriteAllText(path, "<Recipes><Recipe><Name>Pancakes</Name><Id>1</Id><Body>eggs milk flour</Body></Recipe><Recipe><Name>Soup</Name><Id>2</Id><Body>tomatoes onion</Body></Recipe></Recipes>");
            return path;
        }

        [Fact]
        public void XmlRowsBecomeDocumentsAndGoWithTheirSource()
        {
            var conf = NewIndex();
            var index = new DocumentIndex(conf);
            // The result URL pattern takes the unique field value, the field name and the source
            // ID in that order, as the expected URIs show.
            IndexableSourceRecord xml = IndexableSourceRecordFactory.CreateRecord(SourceType.XML, WriteRecipesXml(), "", "Id", "http://localhost/recipe.aspx?id={0}&field={1}&source={2}");
            ArrayList added = index.Import(xml);
            Assert.Equal(new[] { "http://localhost/recipe.aspx?id=1&field=Id&source=1", "http://localhost/recipe.aspx?id=2&field=Id&source=1" }, Uris(added));
            Assert.Equal("Pancakes", ((Document)added[0]).DocumentRecord.Title);

            // Importing the same source again adds no second source record.
            index.Import(xml);
            Assert.Single(index.GetIndexableSourceRecords());
            var unassigned = new Document("http://localhost/lone.html", conf);
            index.AddDocument(unassigned);
            // Counting across all sources includes the unassigned document: two rows plus
            // lone.html make 3.
            Assert.Equal(3, index.GetNumberOfDocumentsFromIndexableSource(new AllIndexableSourceRecords()));

            // Removing the source deletes its two rows and reports 100 percent deleted; the
            // unassigned document stays.
            index.RemoveSource((IndexableSourceRecord)index.GetIndexableSourceRecords()[0]);
            Assert.Equal(100, index.PercentItemsDeleted);
            Assert.Empty(index.GetIndexableSourceRecords());
            Assert.Equal(new[] { "http://localhost/lone.html" }, Uris(index.GetIndexedDocuments()));
            // A unique field that the rows do not have fails the import with a ReaderException.
            Assert.Throws<ReaderException>(() => index.Import(IndexableSourceRecordFactory.CreateRecord(SourceType.XML, WriteRecipesXml(), "", "Missing", "")));
            index.Close();
        }

        /// <summary>The rows a data-set class source supplies.</summary>
        public class RecipeRows : System.Data.DataSet
        {
            public RecipeRows()
            {
                var table = Tables.Add("Recipes");
                table.Columns.Add("Name");
                table.Columns.Add("Id");
                table.Rows.Add("Porridge", "p1");
                table.Rows.Add("Toast", "t2");
            }
        }

        [Fact]
        public void FoldersAndDataSetClassesAreImported()
        {
            string folder = Repo.NewTempDir();
            // The space in this folder name becomes %20 in the document URI under the given base.
            Directory.CreateDirectory(Path.Combine(folder, "sub dir"));
            File.WriteAllText(Path.Combine(folder, "a.html"), "<html><head><title>Page A</title></head><body>apples</body></html>");
            File.WriteAllText(Path.Combine(folder, "sub dir", "b.txt"), "bananas");
            // The binary file is not imported, which leaves only the html and txt files.
            File.WriteAllBytes(Path.Combine(folder, "c.bin"), new byte[] { 1, 0, 2 });
            var conf = NewIndex();
            var index = new DocumentIndex(conf);
            // The base URL that the documents are listed under comes before the folder path.
            ArrayList files = index.Import(IndexableSourceRecordFactory.CreateRecord(SourceType.FileSystemDocumentStore, "http://localhost/docs", folder, "", ""));
            Assert.Equal(new[] { "http://localhost/docs/a.html", "http://localhost/docs/sub%20dir/b.txt" }, Uris(files));
            Assert.Equal("Page A", ((Document)files[0]).DocumentRecord.Title);

            string assembly = typeof(RecipeRows).Assembly.Location;
            ArrayList rows = index.Import(IndexableSourceRecordFactory.CreateRecord(SourceType.CustomInMemory, assembly, typeof(RecipeRows).FullName, "Id", ""));
            Assert.Equal(new[] { "indexablesource://source0/p1", "indexablesource://source0/t2" }, Uris(rows));
            // After the folder and in-memory imports only one source record is listed. The
            // assembly import below is numbered 2 and raises the count to two.
            Assert.Single(index.GetIndexableSourceRecords());
            rows = index.Import(IndexableSourceRecordFactory.CreateRecord(SourceType.Assembly, assembly, typeof(RecipeRows).FullName, "Id", ""));
            Assert.Equal("indexablesource://source2/p1", ((Document)rows[0]).Uri.AbsoluteUri);
            Assert.True(IndexableSourceUri.UriIsIndexableSource(((Document)rows[0]).Uri));
            // The source ID is read back from the host part of the URI, source2 here.
            Assert.Equal(2, IndexableSourceUri.GetSourceID(((Document)rows[0]).Uri));
            Assert.Equal(2, index.GetIndexableSourceRecords().Count);
            index.Close();
        }

        [Fact]
        public void AutoAssignGivesTheLocationWithTheLongestRoot()
        {
            using (var site = Site())
            {
                var conf = NewIndex();
                var index = new DocumentIndex(conf);
                index.ImportWebsite(site.Url("site/index.html"));
                // all covers the whole server; roses covers only addresses starting with
                // site/roses.
                index.AddLocation(LocationCategoryRecord.CreateLocationCategoryRecord("all", site.Url("")));
                index.AddLocation(LocationCategoryRecord.CreateLocationCategoryRecord("roses", site.Url("site/roses")));
                Document tulips = index.GetDocument(new Uri(site.Url("site/tulips.html")));
                // tulips is set to roses by hand, although it lies outside that location's root.
                tulips.LocationCategory = index.DataAccess.GetLocationCategoryRecord("roses");
                index.UpdateDocumentCategories(tulips);

                // With true the hand-set tulips stays in roses, while the other pages get the
                // location with the longest matching root. With false tulips is reassigned to all.
                index.AutoAssignDocumentLocation(true);
                Assert.Equal("roses", index.GetDocument(new Uri(site.Url("site/roses.html"))).LocationCategory.Name);
                Assert.Equal("all", index.GetDocument(new Uri(site.Url("site/index.html"))).LocationCategory.Name);
                Assert.Equal("roses", index.GetDocument(new Uri(site.Url("site/tulips.html"))).LocationCategory.Name);
                index.AutoAssignDocumentLocation(false);
                Assert.Equal("all", index.GetDocument(new Uri(site.Url("site/tulips.html"))).LocationCategory.Name);

                Assert.True(index.IsLocationUsed("roses"));
                // Removing a location that is in use moves its documents to the default category.
                index.RemoveLocation("roses");
                Assert.Equal("default", index.GetDocument(new Uri(site.Url("site/roses.html"))).LocationCategory.Name);
                index.Close();
            }
        }

        [Fact]
        public void OnlyOneWriterAtATimeAndNoneOpensWhileItWrites()
        {
            var conf = NewIndex();
            // Two instances open on the same directory; the one that writes first takes the lock.
            var reader = new DocumentIndex(conf);
            var writer = new DocumentIndex(conf);
            writer.AddDocument(new Document("http://localhost/a.html", conf));
            // While the writer holds the lock, no new instance can open and the other instance
            // cannot write.
            Assert.Throws<IndexLockedException>(() => new DocumentIndex(conf));
            Assert.Throws<IndexLockedException>(() => reader.RemoveDocument("http://localhost/a.html"));
            writer.Close();

            // Once the writer is closed, the other instance can write.
            reader.RemoveDocument("http://localhost/a.html");
            reader.Close();
            // stale writes b.html and is left open, so its lock remains until UnlockIndexDirectory
            // releases it and a new instance can open and close.
            var stale = new DocumentIndex(conf);
            Assert.Empty(stale.GetIndexedDocuments());
            stale.AddDocument(new Document("http://localhost/b.html", conf));
            DocumentIndex.UnlockIndexDirectory(conf.IndexDirectory);
            new DocumentIndex(conf).Close();
        }
    }
}
