/*
 * Builds an index from a small local test site through DocumentIndex, then queries it through
 * SearchAgent and checks which pages come back on each result page. The second test watches the
 * index folder, where each Optimize call leaves one numbered compound file and a 'slices' file
 * naming it. Both tests use the site and index helpers of CoreIndexTests, and the index is closed
 * before a SearchAgent opens the same configuration.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Zallavio.SearchEngine;
using Zallavio.SearchEngine.Documents;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Search;
using Xunit;

namespace Zallavio.Tests
{
    public class CoreSearchTests
    {
        /// <summary>
        /// Flattens a result page to the URIs of its items, in the order the result holds them, so
        /// a page can be compared with an exact array.
        /// </summary>
        static string[] Hits(SearchResult result) => result.Cast<ResultItem>().Select(r => r.UriString).ToArray();

        /// <summary>
        /// Lists the compound-file slices in the index folder by file name only, sorted so the
        /// comparison does not depend on the order the file system returns them.
        /// </summary>
        static string[] Slices(Configuration conf) => Directory.GetFiles(conf.IndexDirectory, "*.cfs").Select(Path.GetFileName).OrderBy(n => n).ToArray();

        [Fact]
        public void ABuiltIndexFindsPagesByTheirWords()
        {
            using (var site = CoreIndexTests.Site())
            {
                var conf = CoreIndexTests.NewIndex();
                var index = new DocumentIndex(conf);
                index.ImportWebsite(site.Url("site/index.html"));
                Document tulips = index.GetDocument(new Uri(site.Url("site/tulips.html")));
                // Marking one page as not to be indexed and saving it leaves the built index
                // stale, which the next assertion checks before Optimize rebuilds it.
                tulips.DontIndex = true;
                index.UpdateDocumentCategories(tulips);
                Assert.False(index.GetState().ValidForSearching);
                index.Optimize();
                Assert.Equal(100, index.OptimizeProgress);
                Assert.True(index.OccurrenceCount > 10);
                State state = index.GetState();
                Assert.True(state.ValidForSearching);
                Assert.Equal(4, state.NumberOfDocuments);
                Assert.Equal("", state.GetInformationMessage());
                index.Close();

                var agent = new SearchAgent("any key", conf);
                // Arguments are query, page and page size: 'Garden' matches two pages in all, so
                // Count is 2 while page 1 of size 1 holds only roses.html; the lower-case query on
                // page 2 then returns index.html.
                SearchResult garden = agent.Search("Garden", 1, 1);
                Assert.Equal(2, garden.Count);
                Assert.Equal(new[] { site.Url("site/roses.html") }, Hits(garden));
                Assert.Equal(new[] { site.Url("site/index.html") }, Hits(agent.Search("garden", 2, 1)));
                Assert.Equal(new[] { site.Url("site/roses.html") }, Hits(agent.Search("red garden", (SearchOptions)null, 1, 25)));
                // Nothing comes back because the one page holding 'spring' was marked DontIndex
                // above.
                Assert.Empty(Hits(agent.Search("tulips spring", 1, 10)));
                Assert.Empty(Hits(agent.Search("zebra", 1, 10)));
                SearchResult common = agent.Search("the roses and", 1, 10);
                Assert.Equal(2, common.Count);
                // 'the' and 'and' are dropped and reported in query order, leaving 'roses' to
                // match two pages.
                Assert.Equal("the, and", common.IgnoredWords.ToCommaDelimitedString());
                Assert.Contains("smell sweet", agent.GetDocumentText(site.Url("site/roses.html")));
            }
        }

        [Fact]
        public void EachBuildWritesANewSliceAndAChangeAsksForTheNext()
        {
            using (var site = CoreIndexTests.Site())
            {
                var conf = CoreIndexTests.NewIndex();
                var index = new DocumentIndex(conf);
                index.ImportWebsite(site.Url("site/index.html"));
                index.Optimize();
                // Each Optimize writes a new numbered slice and leaves no earlier one behind: only
                // 1.cfs after the first build, only 2.cfs after the second.
                Assert.Equal(new[] { "1.cfs" }, Slices(conf));
                index.Optimize();
                Assert.Equal(new[] { "2.cfs" }, Slices(conf));
                Assert.Equal("2.cfs", File.ReadAllText(Path.Combine(conf.IndexDirectory, "slices")).Trim());

                // Removing a document after a build makes GetState report a non-empty information
                // message, unlike the freshly built index of the first test.
                index.RemoveDocument(site.Url("site/roses.html"));
                Assert.NotEqual("", index.GetState().GetInformationMessage());
                index.Close();
            }
        }
    }
}
