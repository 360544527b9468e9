/*
 * Checks that the engine's settings and category data persist in an index folder. Configuration
 * values go out through ConfigurationManager.SaveSettings and come back through
 * RetrieveConfiguration, while content categories, location categories and security groups go
 * through XmlDataAccess and are read back by fresh instances. Open and Close may each be called
 * twice in a row without error. The last test drives Log.WriteLogEntry, both through a
 * Configuration whose Logging flag decides whether anything is written and through the overload
 * that takes a folder and a size cap.
 */
using System.IO;
using Zallavio.SearchEngine;
using Zallavio.SearchEngine.DataAccess;
using Xunit;

namespace Zallavio.Tests
{
    public class CoreSettingsTests
    {
        [Fact]
        public void SavedSettingsComeBackWithTheIndexDirectory()
        {
            string dir = Repo.NewTempDir();
            var saved = new Configuration { Logging = true, EventHandlerAssemblyPath = "plugin.dll", SmtpMailServer = "127.0.0.1:2525", EmailFrom = "a@example.com", EmailTo = "b@example.com" };
            // A null proxy still counts as set: after the round trip WebProxySet is true while
            // WebProxy stays null.
            saved.WebProxy = null;
            new ConfigurationManager(dir).SaveSettings(saved);

            var read = new Configuration();
            new ConfigurationManager(dir).RetrieveConfiguration(read);
            // IndexDirectory was not set on the saved object; it comes back as the folder the
            // manager was given.
            Assert.Equal(dir, read.IndexDirectory);
            Assert.True(read.Logging);
            Assert.Equal("plugin.dll", read.EventHandlerAssemblyPath);
            Assert.Equal("127.0.0.1:2525", read.SmtpMailServer);
            Assert.Equal("a@example.com", read.EmailFrom);
            Assert.Equal("b@example.com", read.EmailTo);
            Assert.True(read.WebProxySet);
            Assert.Null(read.WebProxy);
        }

        [Fact]
        public void AMissingFolderIsRefused()
        {
            string missing = Path.Combine(Repo.NewTempDir(), "missing");
            // Reading settings and checking the index format both throw DirectoryNotFoundException
            // for a folder that does not exist.
            Assert.Throws<DirectoryNotFoundException>(() => new ConfigurationManager(missing).RetrieveConfiguration(new Configuration()));
            Assert.Throws<DirectoryNotFoundException>(() => IndexConvertor.IsIndexFormatCurrent(missing));
        }

        [Fact]
        public void CategoriesAndGroupsPersistWithTheirRules()
        {
            var conf = new Configuration { IndexDirectory = Repo.NewTempDir() };
            var data = new XmlDataAccess(conf);
            data.Open();
            data.AddContent(ContentCategoryRecord.CreateContentCategoryRecord("news"));
            data.AddContent(ContentCategoryRecord.CreateContentCategoryRecord("sport"));
            data.AddLocation(LocationCategoryRecord.CreateLocationCategoryRecord("docs", "http://x/docs/"));
            data.AddSecurityGroup(SecurityGroupRecord.CreateSecurityGroupRecord("staff", "http://x/staff/"));
            data.Close();
            // A second Close on an already closed store is expected to pass, as is the second Open
            // further down.
            data.Close();

            var again = new XmlDataAccess(conf);
            again.Open();
            again.Open();
            ContentCategoryRecord news = again.GetContentCategoryRecord("news");
            news.Name = "sport";
            // Renaming 'news' to the existing name 'sport' is refused with false, while a free
            // name such as 'world' is accepted.
            Assert.False(again.UpdateContentCategory(news));
            news.Name = "world";
            Assert.True(again.UpdateContentCategory(news));
            LocationCategoryRecord docs = again.GetLocationCategoryRecord("docs");
            docs.Root = "http://x/manuals/";
            Assert.True(again.UpdateLocationCategory(docs));
            SecurityGroupRecord staff = again.GetSecurityGroupRecord("staff");
            staff.Name = "default";
            // A security group cannot take the name 'default', which the store already holds as
            // its own group.
            Assert.False(again.UpdateSecurityGroup(staff));
            again.Close();

            // This instance reads without calling Open first.
            var third = new XmlDataAccess(conf);
            // 'default' comes first, then the others in the order they were added, with 'news' now
            // renamed to 'world'.
            Assert.Equal(new[] { "default", "world", "sport" }, Names(third.GetContentCategories()));
            Assert.Equal("http://x/manuals/", third.GetLocationCategoryRecord("docs").Root);
            // The built-in default location category carries ID 1.
            Assert.Equal(1, third.GetLocationCategoryRecord("default").ID);
            Assert.Equal(new[] { "default", "staff" }, Names(third.GetSecurityGroups()));
            Assert.Null(third.GetContentCategoryRecord("news"));
        }

        [Fact]
        public void TheLogIsWrittenWhenLoggingIsOnAndStartsAnewPastItsSize()
        {
            var conf = new Configuration { IndexDirectory = Repo.NewTempDir() };
            string log = Path.Combine(conf.IndexDirectory, "log.txt");
            // With Logging off nothing is written and the log file is not even created.
            Log.WriteLogEntry("Test", "not written", conf);
            Assert.False(File.Exists(log));
            conf.Logging = true;
            Log.WriteLogEntry("Test", "first entry", conf);
            Assert.Contains("Test\tfirst entry", File.ReadAllText(log));

            // With a 100-byte cap the 200-character entry is still appended to the short existing
            // file; the next call finds the file past the cap and starts it over, so only the new
            // entry remains.
            Log.WriteLogEntry("Test", new string('x', 200), conf.IndexDirectory, 100);
            Assert.Contains("first entry", File.ReadAllText(log));
            Log.WriteLogEntry("Test", "after the cap", conf.IndexDirectory, 100);
            Assert.DoesNotContain("first entry", File.ReadAllText(log));
            Assert.Contains("after the cap", File.ReadAllText(log));
        }

        /// <summary>
        /// Renders each record through ToString, which the assertions expect to give its name.
        /// </summary>
        static string[] Names(System.Collections.ArrayList records)
        {
            var names = new System.Collections.Generic.List<string>();
            foreach (object r in records) names.Add(r.ToString());
            return names.ToArray();
        }
    }
}
