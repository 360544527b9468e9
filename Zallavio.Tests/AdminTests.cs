/*
 * Checks the admin pages through AdminSite and AdminClient: login handling and the licence
 * refusal, the settings form, deleting the index, the log viewer and the test search. Tests that
 * need content first build a real index in process with BuildIndex, crawling CoreIndexTests.Site,
 * before the site reads it. They then compare the pages' replies with what ConfigurationManager or
 * the files in the index directory hold. Field, button and postback names are taken from each
 * page's markup by regular expression, since the pages generate them.
 */
using System.IO;
using System.Text.RegularExpressions;
using Zallavio.SearchEngine;
using Zallavio.SearchEngine.Index;
using Xunit;

namespace Zallavio.Tests
{
    public class AdminTests
    {
        /// <summary>
        /// Text that the refusing pages put both in their reply and in the event log.
        /// </summary>
        const string LiteRefusal = "cannot be used with Search Lite installed";

        /// <summary>Crawls the pages of CoreIndexTests.Site() into the index and builds it.</summary>
        static void BuildIndex(string indexDirectory, TestWebServer web)
        {
            var index = new DocumentIndex(new Configuration { IndexDirectory = indexDirectory });
            index.ImportWebsite(web.Url("site/index.html"));
            index.Optimize();
            index.Close();
        }

        [Fact]
        public void LoginAndStartPageRefuseTheLiteLicenceAndOtherPagesAskForALogin()
        {
            using (var site = new AdminSite())
            {
                // A client with no session: the login form itself answers 500 with the refusal,
                // which is also written to the site's event log.
                AdminPage login = site.NewClient().Get("loginForm.aspx");
                Assert.Equal(500, login.Status);
                Assert.Contains(LiteRefusal, login.Html);
                Assert.Contains(LiteRefusal, site.EventLogText());

                // Without a session other pages redirect to the login form; the 302 is not
                // followed, so its Location can be checked.
                AdminPage settings = site.NewClient().Get("ConfigurationSettingsPage.aspx");
                Assert.Equal(302, settings.Status);
                Assert.EndsWith("loginForm.aspx", settings.Location);

                // The start page refuses even a session marked valid through TestLogin.aspx.
                AdminPage start = site.LogIn().Get("default.aspx");
                Assert.Equal(500, start.Status);
                Assert.Contains(LiteRefusal, start.Html);
            }
        }

        [Fact]
        public void SettingsPageShowsEachSettingSavesChangesAndResetsToDefaults()
        {
            using (var site = new AdminSite())
            {
                AdminClient admin = site.LogIn();
                AdminPage page = admin.Get("ConfigurationSettingsPage.aspx");
                // Each label must start a table row and be followed by a space.
                foreach (string label in new[] { "Logging", "Event handler assembly", "SMTP mail server", "Report sender", "Report recipient" })
                    Assert.Contains("<tr><td>" + label + " ", page.Html);

                // The &amp; in the markup is turned back into & so the help query reaches
                // help.aspx with its separators.
                string help = Regex.Match(page.Html, "href=\"(help.aspx[^\"]*)\"").Groups[1].Value.Replace("&amp;", "&");
                Assert.Contains("Write the engine&#39;s log (log.txt) in the index directory.", admin.Get(help).Html);

                string smtp = Regex.Match(page.Html, "name=\"([^\"]*SmtpMailServer[^\"]*)\"").Groups[1].Value;
                string logging = Regex.Match(page.Html, "name=\"([^\"]*Logging[^\"]*)\"").Groups[1].Value;
                // Post keeps the form's other fields. Setting the logging field to on checks the
                // box, and naming okButton makes Save the clicked button.
                AdminPage saved = admin.Post(page, smtp, "127.0.0.1:2525", logging, "on", "okButton", "Save");
                Assert.Contains("Settings saved.", saved.Html);
                // The saved values are read back from the index directory's settings rather than
                // from the reply page.
                var conf = new Configuration();
                new ConfigurationManager(site.IndexDirectory).RetrieveConfiguration(conf);
                Assert.Equal("127.0.0.1:2525", conf.SmtpMailServer);
                Assert.True(conf.Logging);

                // A freshly fetched form is posted for the reset, so it starts from the saved
                // values.
                AdminPage reset = admin.Post(admin.Get("ConfigurationSettingsPage.aspx"), "defaultButton", "Default values");
                Assert.Contains("Settings reset to default values.", reset.Html);
                Assert.DoesNotContain("127.0.0.1:2525", reset.Html);
                // With no checked attribute anywhere, Logging and any other box are shown
                // unchecked after the reset.
                Assert.DoesNotContain("checked", reset.Html);
            }
        }

        [Fact]
        public void TheDefaultWebPathIsTheIndexDirectoryInsideTheSite()
        {
            // A ~/ path as the default directory must resolve inside the site's own folder.
            var settings = new System.Collections.Generic.Dictionary<string, string> { { "zallavio-search-admin-default-directory", "~/IndexDirectory" } };
            using (var site = new AdminSite(settings))
            {
                // The test creates the folder itself because AdminSite's Copy skips any
                // IndexDirectory folder of the source.
                Directory.CreateDirectory(Path.Combine(site.Folder, "IndexDirectory"));
                AdminClient admin = site.LogIn();
                Assert.Contains("Settings saved.", admin.Post(admin.Get("ConfigurationSettingsPage.aspx"), "okButton", "Save").Html);
                Assert.True(File.Exists(Path.Combine(site.Folder, "IndexDirectory", "Settings.xml")));
            }
        }

        [Fact]
        public void DeleteIndexKeepsTheSettingsOrDeletesThemToo()
        {
            using (var web = CoreIndexTests.Site())
            using (var site = new AdminSite())
            {
                BuildIndex(site.IndexDirectory, web);
                // Settings are saved after the build, so the delete has both the index files and
                // Settings.xml to choose between.
                new ConfigurationManager(site.IndexDirectory).SaveSettings(new Configuration { SmtpMailServer = "127.0.0.1" });
                AdminClient admin = site.LogIn();

                // Keeping the settings deletes Documents.xml and the .cfs files, leaves
                // Settings.xml in place and redirects to default.aspx.
                AdminPage kept = admin.Post(admin.Get("DeleteIndex.aspx"), "Button2", "Delete the index, keep its settings");
                Assert.Equal(302, kept.Status);
                Assert.EndsWith("default.aspx", kept.Location);
                Assert.False(File.Exists(Path.Combine(site.IndexDirectory, "Documents.xml")));
                Assert.Empty(Directory.GetFiles(site.IndexDirectory, "*.cfs"));
                Assert.True(File.Exists(Path.Combine(site.IndexDirectory, "Settings.xml")));

                // The other button also removes Settings.xml; only that file is checked here.
                admin.Post(admin.Get("DeleteIndex.aspx"), "Button1", "Delete the index and its settings");
                Assert.False(File.Exists(Path.Combine(site.IndexDirectory, "Settings.xml")));
            }
        }

        [Fact]
        public void LogsPageListsShowsAndDeletesTheTxtFiles()
        {
            using (var site = new AdminSite())
            {
                File.WriteAllText(Path.Combine(site.IndexDirectory, "import.txt"), "imported 3 pages");
                // An upper-case .TXT file is written, and the list must leave it out.
                File.WriteAllText(Path.Combine(site.IndexDirectory, "notes.TXT"), "not a log");
                AdminClient admin = site.LogIn();
                AdminPage list = admin.Get("ViewLogs.aspx");
                Assert.Contains("import.txt</a>", list.Html);
                Assert.DoesNotContain("notes.TXT", list.Html);

                // The postback target is read from the link's __doPostBack call, whose quotes
                // appear as &#39; in the markup.
                string target = Regex.Match(list.Html, "__doPostBack\\(&#39;([^&]*)&#39;[^>]*>[^<]*import.txt</a>").Groups[1].Value;
                AdminPage shown = admin.PostBack(list, target);
                Assert.Contains("imported 3 pages", shown.Html);

                // Posting the shown page with DeleteBT deletes the log on display, and the reply
                // no longer links it.
                AdminPage deleted = admin.Post(shown, "DeleteBT", "Delete this log");
                Assert.False(File.Exists(Path.Combine(site.IndexDirectory, "import.txt")));
                Assert.DoesNotContain("import.txt</a>", deleted.Html);
            }
        }

        [Fact]
        public void SearchBoxLeadsToTheTestSearchPageListingTheHits()
        {
            using (var web = CoreIndexTests.Site())
            using (var site = new AdminSite())
            {
                BuildIndex(site.IndexDirectory, web);
                AdminClient admin = site.LogIn();
                AdminPage box = admin.Get("TestSearchBox.aspx");
                // The generated names end in Query and Search; their prefixes come from the page.
                string query = Regex.Match(box.Html, "name=\"([^\"]*Query)\"").Groups[1].Value;
                string button = Regex.Match(box.Html, "name=\"([^\"]*Search)\"").Groups[1].Value;
                AdminPage sent = admin.Post(box, query, "garden", button, "Search");
                // The box does not show results itself; it redirects to the results page with the
                // words in q.
                Assert.Equal(302, sent.Status);
                Assert.EndsWith("TestSearchResults.aspx?q=garden", sent.Location);

                AdminPage results = admin.Get("TestSearchResults.aspx?q=garden");
                Assert.Contains("2 documents found for <b>garden</b>", results.Html);
                Assert.Contains("<a href=\"" + web.Url("site/roses.html") + "\">Roses</a>", results.Html);
                // The home page's hit shows its title as the link, with its meta description after
                // the line break.
                Assert.Contains("<a href=\"" + web.Url("site/index.html") + "\">Home page</a><br />The start", results.Html);
                // zebra appears only inside a script block of roses.html, so no document is found
                // for it.
                Assert.Contains("No documents found for <b>zebra</b>", admin.Get("TestSearchResults.aspx?q=zebra").Html);
            }
        }
    }
}
