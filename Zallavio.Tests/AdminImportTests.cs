/*
 * Drives the admin site's import, test and optimize pages over HTTP in the same way their page
 * script does, then checks the results against the index on disk. Call builds a helper query from
 * name/value pairs and requires a 200 reply. PollUntil repeats a progress call until its text
 * begins with an expected ending, and then requires that no operation is current. Each test logs
 * in through AdminSite.LogIn, so the helpers see the session cookies carried by that AdminClient.
 * Within a test the steps build on each other's server-side state: options are set before the
 * crawl, the crawl runs before the optimize, and the optimize runs before the search and the
 * delete.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Zallavio.SearchEngine;
using Zallavio.SearchEngine.Index;
using Xunit;

namespace Zallavio.Tests
{
    public class AdminImportTests
    {
        /// <summary>Calls the page's AJAX helper (ImportHelper.ashx or OptimizeHelper.ashx).</summary>
        static string Call(AdminClient admin, string helper, string func, params string[] namesAndValues)
        {
            // Only the values are escaped, not the helper, the func or the names, so names must
            // already be safe in a URL. For example, Call(admin, "ImportHelper.ashx", "GetCount",
            // "listItem", "All") requests ImportHelper.ashx?func=GetCount&listItem=All.
            var query = new StringBuilder(helper + "?func=" + func);
            // Pairs are read two at a time, so an odd count leaves the last name without a value
            // and reading i + 1 throws IndexOutOfRangeException.
            for (int i = 0; i < namesAndValues.Length; i += 2)
                query.Append('&').Append(namesAndValues[i]).Append('=').Append(Uri.EscapeDataString(namesAndValues[i + 1]));
            AdminPage answer = admin.Get(query.ToString());
            // Any other status fails the test here instead of returning the body, including a 302
            // to the login form when the session is lost.
            Assert.Equal(200, answer.Status);
            return answer.Html;
        }

        /// <summary>Polls the progress, as the page's script does, until it reads the final text.</summary>
        static void PollUntil(AdminClient admin, string helper, string func, string final)
        {
            // Starts empty so the loop always makes at least one call; each call waits first.
            string progress = "";
            // At most 100 rounds of 200 ms, which is about 20 seconds plus request time, before
            // the assertion below fails with the last progress text seen.
            for (int i = 0; i < 100 && !progress.StartsWith(final); i++)
            {
                Thread.Sleep(200);
                progress = Call(admin, helper, func);
            }
            Assert.StartsWith(final, progress);
            // The final text alone is not taken as the end of the operation: GetCurrentOp must
            // also answer none before the test goes on to start another one.
            Assert.Equal("none", Call(admin, helper, "GetCurrentOp"));
        }

        [Fact]
        public void ImportPageCrawlsASiteWithItsMoreOptionsListsItAndTheErrorsThenTheIndexIsBuiltAndTheSourceDeleted()
        {
            // The crawled pages come from CoreIndexTests.Site. Its index page links to roses,
            // tulips, a broken page and two addresses outside site/.
            using (var web = CoreIndexTests.Site())
            using (var site = new AdminSite())
            {
                AdminClient admin = site.LogIn();
                AdminPage import = admin.Get("Import2.aspx");
                Assert.Contains("<span id=\"locationLabel\">Start URL</span>", import.Html);
                // The script's moreOptionsID names one options set. The options page, StartImport
                // and ReadImportParams all get this same ID.
                string moreOptionsID = Regex.Match(import.Html, "var moreOptionsID = \"([^\"]+)\"").Groups[1].Value;

                AdminPage options = admin.Get("Import_MoreOptions.aspx?ID=" + moreOptionsID);
                // The field names are generated by the page, so they are read from the markup. The
                // OK button is named in the pairs because Post sends no button otherwise.
                string excluded = Regex.Match(options.Html, "<td>ExcludedPaths</td><td><textarea[^>]*name=\"([^\"]+)\"").Groups[1].Value;
                string ok = Regex.Match(options.Html, "name=\"([^\"]+)\" value=\"OK\"").Groups[1].Value;
                // Excluding site/tulips drops tulips.html, and with it notes.txt, which only
                // tulips links to. That leaves index and roses as the 2 new items awaited below.
                // The reply closes the options window.
                Assert.Contains("close();", admin.Post(options, excluded, web.Url("site/tulips"), ok, "OK").Html);

                string start = web.Url("site/index.html");
                // A web crawl uses the type, start location and options ID here; the remaining
                // parameters are sent empty.
                Assert.Equal("Started", Call(admin, "ImportHelper.ashx", "StartImport", "type", "WebCrawl", "location", start,
                    "query", "", "uniqueField", "", "resultURL", "", "moreOptionsID", moreOptionsID));
                PollUntil(admin, "ImportHelper.ashx", "GetImportProgress", "Ended with 2 new items imported.");
                // The exclusion is checked against the server's requests, so tulips.html must not
                // even be fetched.
                Assert.DoesNotContain("site/tulips.html", web.Requested);
                string errors = Call(admin, "ImportHelper.ashx", "GetReaderExceptions");
                // The error list links the failed address as a quoted href and names the status it
                // received.
                Assert.Contains("href='" + web.Url("site/broken.html") + "'", errors);
                Assert.Contains("InternalServerError", errors);

                // A crawled source is listed under its type and its start address, joined by a
                // colon and a space.
                string source = "WebCrawl: " + start;
                Assert.Equal(source, Call(admin, "ImportHelper.ashx", "UpdateSources"));
                Assert.Equal("2", Call(admin, "ImportHelper.ashx", "GetCount", "listItem", source));
                AdminPage listed = admin.Get("Import2.aspx");
                Assert.Contains("<option value=\"" + source + "\">", listed.Html);
                // Choosing XML in the source type list posts back with the crawl source selected,
                // and the reply relabels the location and unique field boxes.
                AdminPage switched = admin.PostBack(listed, "sourceTypeDD", "sourceTypeDD", "XML", "SourcesLB", source);
                Assert.Contains("<span id=\"locationLabel\">XML file</span>", switched.Html);
                Assert.Contains("<span id=\"uniqueFieldLabel\">Unique field</span>", switched.Html);
                // The stored parameters come back joined by backquotes: an empty field, the start
                // URL, two empty fields, then the type.
                Assert.Equal("`" + start + "```WebCrawl", Call(admin, "ImportHelper.ashx", "ReadImportParams", "listItem", source, "moreOptionsID", moreOptionsID));

                // The finished crawl must not leave the index locked for the optimize page.
                Assert.DoesNotContain("The index is locked", admin.Get("OptimizeIndex.aspx").Html);
                Assert.Equal("Started", Call(admin, "OptimizeHelper.ashx", "StartOptimization"));
                PollUntil(admin, "OptimizeHelper.ashx", "GetProgress", "Optimized index successfully.");
                // The dashboard that reports the build refuses the Lite licence (AdminTests), so
                // the state it would show is read from the index.
                Assert.Contains("cannot be used with Search Lite installed", admin.Get("default.aspx").Html);
                // The index is closed straight after its state is read, so the test holds no open
                // index while the site deletes the source below.
                var index = new DocumentIndex(new Configuration { IndexDirectory = site.IndexDirectory });
                State state = index.GetState();
                index.Close();
                Assert.True(state.ValidForSearching);
                // The build date must fall within five minutes of now, so a date from before this
                // run would fail.
                Assert.True(DateTime.Now - state.LastIndexBuildDate < TimeSpan.FromMinutes(5));
                Assert.Equal(2, state.NumberOfDocuments);
                // Both imported pages, index and roses, contain garden.
                Assert.Contains("2 documents found for <b>garden</b>", admin.Get("TestSearchResults.aspx?q=garden").Html);

                // Deleting the source removes its documents too, so the count for All drops to 0
                // and no source is listed.
                Assert.Equal("Started", Call(admin, "ImportHelper.ashx", "Delete", "listItem", source));
                PollUntil(admin, "ImportHelper.ashx", "GetDeleteProgress", "Deleted source.");
                Assert.Equal("", Call(admin, "ImportHelper.ashx", "UpdateSources"));
                Assert.Equal("0", Call(admin, "ImportHelper.ashx", "GetCount", "listItem", "All"));
            }
        }

        [Fact]
        public void ImportPageListsABrokenAddressWithAnApostropheAsText()
        {
            // A bare test server whose only page links to an address with an apostrophe that
            // serves no page.
            using (var web = new TestWebServer())
            using (var site = new AdminSite())
            {
                web.Pages["start.html"] = "<html><body><a href=\"o'brien.html\">gone</a></body></html>";
                AdminClient admin = site.LogIn();
                string moreOptionsID = Regex.Match(admin.Get("Import2.aspx").Html, "var moreOptionsID = \"([^\"]+)\"").Groups[1].Value;
                Call(admin, "ImportHelper.ashx", "StartImport", "type", "WebCrawl", "location", web.Url("start.html"),
                    "query", "", "uniqueField", "", "resultURL", "", "moreOptionsID", moreOptionsID);
                // The start page is the one new item; the linked page fails and goes to the error
                // list.
                PollUntil(admin, "ImportHelper.ashx", "GetImportProgress", "Ended with 1 new items imported.");
                // The apostrophe must appear as &#39; in both the href and the link text, so it is
                // shown as text and cannot end the single-quoted attribute.
                string broken = web.Url("o&#39;brien.html");
                Assert.Contains("href='" + broken + "'>" + broken + "</a>", Call(admin, "ImportHelper.ashx", "GetReaderExceptions"));
            }
        }

        [Fact]
        public void TestPageShowsTheFirstTenRowsOfAnXmlSourceEachTimeTestIsPressed()
        {
            // Every run rewrites this one file, so each press of Test must read it afresh rather
            // than repeat an earlier sample.
            string xml = Path.Combine(Repo.NewTempDir(), "recipes.xml");
            using (var site = new AdminSite())
            {
                AdminClient admin = site.LogIn();
                for (int run = 1; run <= 6; run++)
                {
                    var rows = new StringBuilder("<Recipes>");
                    // Twelve rows named by run and row. Row 10 shown and row 11 absent proves the
                    // ten-row limit, and the run number proves the rows are new.
                    for (int i = 1; i <= 12; i++)
                        rows.Append("<Recipe><Name>Dish " + run + "." + i + "</Name><Id>" + i + "</Id><Body>food</Body></Recipe>");
                    File.WriteAllText(xml, rows.Append("</Recipes>").ToString());
                    // Opening the page with the source in its address starts a sample. The ID
                    // ctl00 is passed without any options page having been opened.
                    AdminPage test = admin.Get("ImportTestPage.aspx?type=XML&location=" + Uri.EscapeDataString(xml) + "&query=&uniqueField=Id&resultURL=&moreOptionsID=ctl00");
                    // While the sample runs, the page contains a reloadPage() call. Plain reloads
                    // are polled up to 50 times, about 10 seconds, until it is gone.
                    for (int i = 0; i < 50 && test.Html.Contains("reloadPage()"); i++)
                    {
                        Thread.Sleep(200);
                        test = admin.Get("ImportTestPage.aspx");
                    }
                    Assert.Contains("Finished.", test.Html);
                    Assert.Contains("<td>Uri</td><td>Title</td><td>Text</td>", test.Html);
                    Assert.Contains("<td>Dish " + run + ".10</td>", test.Html);
                    Assert.DoesNotContain("Dish " + run + ".11", test.Html);
                }
                // A reload after the sample has finished, with no source in the address, shows the page.
                Assert.Equal(200, admin.Get("ImportTestPage.aspx").Status);
            }
        }
    }
}
