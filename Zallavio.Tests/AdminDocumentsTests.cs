/*
 * Runs xunit tests against a running admin site and a local test web server whose pages get
 * indexed. AdminDocumentsSite is one fixture shared by the whole class. It serves pages, adds them
 * to the site's index, and reads documents back. Each test logs in, gets and posts admin pages,
 * and checks the returned HTML or the stored documents. The test classes share the site and index,
 * so the tests use distinct paths and category names.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Zallavio.SearchEngine;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Documents;
using Zallavio.SearchEngine.Index;
using Xunit;

namespace Zallavio.Tests
{
    /// <summary>One admin site and one web site to index for all of AdminDocumentsTests.</summary>
    public sealed class AdminDocumentsSite : IDisposable
    {
        /// <summary>
        /// Pages are looked up by path in Web.Pages; Url gives the address the indexer fetches.
        /// </summary>
        internal readonly TestWebServer Web = new TestWebServer();
        internal readonly AdminSite Site = new AdminSite();

        /// <summary>
        /// Builds a new Configuration on every read, set only to the admin site's index directory.
        /// </summary>
        internal Configuration Conf => new Configuration { IndexDirectory = Site.IndexDirectory };

        /// <summary>Serves a page at each path and adds it to the site's index.</summary>
        internal void AddDocuments(params string[] paths)
        {
            // Each call opens its own index and closes it in finally, also when fetching or adding
            // a page fails.
            var index = new DocumentIndex(Conf);
            try
            {
                foreach (string path in paths)
                {
                    // The page title is the path itself, so each page can be told apart by its
                    // title.
                    Web.Pages[path] = "<html><head><title>" + path + "</title></head><body>text of " + path + "</body></html>";
                    index.AddDocument(new Document(Web.Url(path), Conf));
                }
            }
            finally { index.Close(); }
        }

        /// <summary>
        /// Returns the stored document for a served path, read through a fresh index.
        /// </summary>
        internal Document Document(string path)
        {
            var index = new DocumentIndex(Conf);
            try { return index.GetDocument(new Uri(Web.Url(path))); }
            finally { index.Close(); }
        }

        /// <summary>
        /// Stops the admin site before the web server it indexes.
        /// </summary>
        public void Dispose()
        {
            Site.Dispose();
            Web.Dispose();
        }
    }

    /// <summary>
    /// xunit creates one AdminDocumentsSite for all tests in this class and passes it to each
    /// instance.
    /// </summary>
    public class AdminDocumentsTests : IClassFixture<AdminDocumentsSite>
    {
        readonly AdminDocumentsSite fx;

        public AdminDocumentsTests(AdminDocumentsSite fx) { this.fx = fx; }

        /// <summary>
        /// Takes the text of the LMessage element, or "" when the page has none.
        /// </summary>
        static string Message(AdminPage page) => Regex.Match(page.Html, "id=\"LMessage\"[^>]*>([^<]*)<").Groups[1].Value;

        /// <summary>Which of fruit, veg and greens the page's list shows ("name -> root" gives name).</summary>
        static string[] Names(AdminPage page) =>
            Regex.Matches(page.Html, "<option[^>]*value=\"([^\"]*)\"").Cast<Match>().Select(m => Regex.Replace(m.Groups[1].Value, " -(>|&gt;) .*", ""))
                .Where(new[] { "fruit", "veg", "greens" }.Contains).ToArray();

        /// <summary>The list's value of the item named so.</summary>
        static string Item(AdminPage page, string name) =>
            Regex.Match(page.Html, "<option[^>]*value=\"(" + Regex.Escape(name) + "(?: -> [^\"]*)?)\"").Groups[1].Value;

        [Fact]
        public void AddedUrlIsListedUnderItsDirectory()
        {
            // The page must be served before the form is posted, because adding a URL fetches it.
            fx.Web.Pages["added/page.html"] = "<html><head><title>Added</title></head><body>added by hand</body></html>";
            AdminClient admin = fx.Site.LogIn();
            AdminPage form = admin.Get("AddUrlPage.aspx");
            // A string that is not a URL is refused with a message.
            Assert.Contains("The URL entered does not appear valid", admin.Post(form, "AddUrlTB", "not a url", "AddUrlB", "Add").Html);

            // The same earlier form is posted again, now with the served address.
            AdminPage added = admin.Post(form, "AddUrlTB", fx.Web.Url("added/page.html"), "AddUrlB", "Add");
            string dir = fx.Web.Url("added");
            // After adding, the response points the right2 frame at the list of the page's
            // directory.
            Assert.Contains("top.right2.location.href='ManageURIList.aspx?directory=" + dir + "'", added.Html);
            Assert.Contains("href=\"ManageURIList.aspx?directory=" + dir + "\"", admin.Get("Directories.aspx").Html);
            Assert.Contains("href=\"" + fx.Web.Url("added/page.html") + "\"", admin.Get("ManageURIList.aspx?directory=" + dir).Html);
        }

        [Fact]
        public void DirectoriesPageShowsAnAddressWithMarkupCharactersAsText()
        {
            // The path contains '<', so the directory list must show it encoded.
            fx.AddDocuments("tom<jerry");
            string html = fx.Site.LogIn().Get("Directories.aspx").Html;
            Assert.Contains("href=\"ManageURIList.aspx?directory=" + fx.Web.Url("tom&lt;jerry") + "\"", html);
            Assert.DoesNotContain("tom<jerry", html);
        }

        [Fact]
        public void DocumentsPageSavesLocationContentGroupsAndRemovals()
        {
            fx.AddDocuments("docs/a.html", "docs/b.html");
            var data = new XmlDataAccess(fx.Conf);
            data.AddLocation(LocationCategoryRecord.CreateLocationCategoryRecord("pantry", ""));
            data.AddContent(ContentCategoryRecord.CreateContentCategoryRecord("recipes"));
            data.AddSecurityGroup(SecurityGroupRecord.CreateSecurityGroupRecord("staff", ""));
            string dir = fx.Web.Url("docs"), a = fx.Web.Url("docs/a.html"), b = fx.Web.Url("docs/b.html");
            AdminClient admin = fx.Site.LogIn();

            AdminPage list = admin.Get("ManageURIList.aspx?directory=" + dir);
            // Finds a row's control-name prefix by locating the document's link, then the first
            // later CBdontIndex field. The prefix is the name before "CBdontIndex".
            string rowA = Regex.Match(list.Html, "href=\"" + Regex.Escape(a) + "\"[\\s\\S]*?name=\"([^\"]*)CBdontIndex\"").Groups[1].Value;
            string rowB = Regex.Match(list.Html, "href=\"" + Regex.Escape(b) + "\"[\\s\\S]*?name=\"([^\"]*)CBdontIndex\"").Groups[1].Value;
            // In one save, document a gets the location, content category, security group and
            // don't-index flag, and document b is marked for removal.
            AdminPage saved = admin.Post(list, rowA + "DDlocations", "pantry", rowA + "LBcontent", "recipes", rowA + "LBsecurity", "staff",
                rowA + "CBdontIndex", "on", rowB + "CBremoveUndo", "on", "SaveBT", "Save");
            Assert.Contains("Saved.", saved.Html);

            // A fresh GET shows what was stored: b is gone, the three choices are selected, and
            // the checkbox is checked.
            AdminPage kept = admin.Get("ManageURIList.aspx?directory=" + dir);
            Assert.Contains(a, kept.Html);
            Assert.DoesNotContain(b, kept.Html);
            foreach (string chosen in new[] { "pantry", "recipes", "staff" })
                Assert.Contains("<option selected=\"selected\" value=\"" + chosen + "\">", kept.Html);
            Assert.Contains("checked=\"checked\"", kept.Html);
        }

        /// <summary>
        /// Adds fruit (with the root, where the page has one) and veg; a second fruit and renaming
        /// veg to fruit are refused, renaming veg to greens is kept and renaming greens to an empty
        /// name is ignored; after use makes fruit used by
        /// a document, removing default or fruit is refused and removing greens is kept.
        /// </summary>
        void CategoryPageAddsRenamesAndRemoves(string page, string list, string nameBox, string rootBox, string add, string edit, string remove,
            string root, Func<AdminClient, AdminPage, AdminPage> use)
        {
            AdminClient admin = fx.Site.LogIn();
            AdminPage p = admin.Get(page);
            // Pages without a root box (the content categories page) post no root field.
            string[] rootField = rootBox == null ? new string[0] : new[] { rootBox, root };
            p = admin.Post(p, new[] { nameBox, "fruit", add, "Add" }.Concat(rootField).ToArray());
            p = admin.Post(p, nameBox, "veg", add, "Add");
            // Adding an existing name is refused and the list keeps its two items.
            p = admin.Post(p, nameBox, "fruit", add, "Add");
            Assert.Contains("already", Message(p));
            Assert.Equal(new[] { "fruit", "veg" }, Names(p));

            // Item supplies the list's real value, which may carry a " -> root" suffix.
            p = admin.Post(p, list, Item(p, "veg"), nameBox, "fruit", edit, "Change");
            Assert.Contains("already in the database", Message(p));
            p = admin.Post(p, list, Item(p, "veg"), nameBox, "greens", edit, "Change");
            // An accepted rename leaves the message empty.
            Assert.Equal("", Message(p));
            Assert.Equal(new[] { "fruit", "greens" }, Names(p));
            p = admin.Post(p, list, Item(p, "greens"), nameBox, "", edit, "Change");
            // A fresh GET proves the empty name did not replace greens in storage.
            Assert.Equal(new[] { "fruit", "greens" }, Names(admin.Get(page)));

            // use must leave fruit in use by a document, so that its removal is refused.
            p = use(admin, p);
            // "default" is posted as a literal list value.
            p = admin.Post(p, list, "default", remove, "Remove");
            Assert.Contains("can't be removed", Message(p));
            p = admin.Post(p, list, Item(p, "fruit"), remove, "Remove");
            Assert.Contains("can only be removed after", Message(p));
            p = admin.Post(p, list, Item(p, "greens"), remove, "Remove");
            Assert.Equal(new[] { "fruit" }, Names(p));
            Assert.Equal(new[] { "fruit" }, Names(admin.Get(page)));
        }

        [Fact]
        public void ContentCategoriesPageAddsRenamesAndRemoves()
        {
            fx.AddDocuments("content/page.html");
            CategoryPageAddsRenamesAndRemoves("ManageContentCategories.aspx", "LBContentCategories", "TBNewCategory", null,
                "BAddCategory", "BEditCategory", "BRemoveCategory", null, (admin, p) =>
                {
                    // Content categories have no auto-assign, so fruit is put on the document
                    // directly through the index.
                    var index = new DocumentIndex(fx.Conf);
                    try
                    {
                        Document doc = index.GetDocument(new Uri(fx.Web.Url("content/page.html")));
                        doc.ContentCategories.Add(index.DataAccess.GetContentCategoryRecord("fruit"));
                        index.UpdateDocumentCategories(doc);
                    }
                    finally { index.Close(); }
                    return p;
                });
        }

        [Fact]
        public void LocationsPageAddsRenamesRemovesAndAutoAssignsByRoot()
        {
            fx.AddDocuments("loc/page.html");
            CategoryPageAddsRenamesAndRemoves("ManageLocationCategories.aspx", "LBUri", "TBLocationName", "TBLocationRoot",
                "BAddLocation", "BEditLocation", "BRemoveLocation", fx.Web.Url("loc/"), (admin, p) =>
                {
                    // Before auto-assign the page sits in default; fruit's root fx.Web.Url("loc/")
                    // then covers loc/page.html.
                    Assert.Equal("default", fx.Document("loc/page.html").LocationCategory.Name);
                    // Posts the auto-assign button by its full control name and caption.
                    p = admin.Post(p, "CategoryAutoSet1$AutoAssignBT", "Auto assign");
                    Assert.Contains("Documents have been reassigned.", p.Html);
                    Assert.Equal("fruit", fx.Document("loc/page.html").LocationCategory.Name);
                    return p;
                });
        }

        [Fact]
        public void SecurityGroupsPageAddsRenamesAndRemoves()
        {
            fx.AddDocuments("group/page.html");
            CategoryPageAddsRenamesAndRemoves("ManageSecurityGroups.aspx", "LBUri", "TBSecurityName", "TBSecurityRoot",
                "BAddSecurity", "BEditSecurity", "BRemoveSecurity", fx.Web.Url("group/"), (admin, p) =>
                {
                    p = admin.Post(p, "CategoryAutoSet1$AutoAssignBT", "Auto assign");
                    // Auto-assign by root leaves the page in exactly one group, fruit.
                    Assert.Equal("fruit", fx.Document("group/page.html").SecurityGroups.Cast<object>().Single().ToString());
                    return p;
                });
        }
    }
}
