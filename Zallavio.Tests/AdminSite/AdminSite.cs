using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Zallavio.Tests
{
    /// <summary>
    /// A copy of the admin web app (008, built) served by scripts/serve-web on a free port, with a
    /// fresh index directory as its default index (web.config), the test-only pages of this folder
    /// (TestLogin.aspx sets Session["validUser"]) and an event log store of its own. The copy, the
    /// index directory and the store are deleted on Dispose.
    /// </summary>
    sealed class AdminSite : IDisposable
    {
        public readonly string Folder = Repo.NewTempDir();
        public readonly string IndexDirectory = Repo.NewTempDir();
        /// <summary>Mono's event log store of the site: Application/*.log hold the entries.</summary>
        public readonly string EventLog = Repo.NewTempDir();
        readonly WebSite site;

        /// <param name="appSettings">web.config app settings to set (the default index directory is IndexDirectory unless given).</param>
        public AdminSite(IDictionary<string, string> appSettings = null)
        {
            string source = Repo.At("008_ZallavioSearchEngineAdmin");
            Copy(source, Folder);
            foreach (string page in Directory.GetFiles(Repo.At("Zallavio.Tests", "AdminSite"), "*.aspx"))
                File.Copy(page, Path.Combine(Folder, Path.GetFileName(page)));
            var settings = new Dictionary<string, string>(appSettings ?? new Dictionary<string, string>());
            if (!settings.ContainsKey("zallavio-search-admin-default-directory"))
                settings["zallavio-search-admin-default-directory"] = IndexDirectory;
            var config = new XmlDocument();
            config.Load(Path.Combine(Folder, "web.config"));
            foreach (var setting in settings)
                ((XmlElement)config.SelectSingleNode("/configuration/appSettings/add[@key='" + setting.Key + "']")).SetAttribute("value", setting.Value);
            config.Save(Path.Combine(Folder, "web.config"));

            string previous = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLog);
            try { site = new WebSite(Folder); }
            finally { Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", previous); }
        }

        static void Copy(string from, string to)
        {
            foreach (string dir in Directory.GetDirectories(from))
            {
                string name = Path.GetFileName(dir);
                if (name == "src" || name == "obj" || name == "IndexDirectory") continue;
                Directory.CreateDirectory(Path.Combine(to, name));
                Copy(dir, Path.Combine(to, name));
            }
            foreach (string file in Directory.GetFiles(from))
                if (!file.EndsWith(".csproj")) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        }

        public string Url(string path) => site.Url(path);

        /// <summary>A client with no session yet.</summary>
        public AdminClient NewClient() => new AdminClient(this);

        /// <summary>A client whose session is marked as a valid user, through TestLogin.aspx.</summary>
        public AdminClient LogIn()
        {
            var client = NewClient();
            client.Get("TestLogin.aspx");
            return client;
        }

        /// <summary>The text of all event log entries written so far.</summary>
        public string EventLogText()
        {
            var text = new StringBuilder();
            foreach (string file in Directory.GetFiles(EventLog, "*.log", SearchOption.AllDirectories))
                text.Append(File.ReadAllText(file));
            return text.ToString();
        }

        public void Dispose()
        {
            site.Dispose();
            foreach (string dir in new[] { Folder, IndexDirectory, EventLog })
                try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// A browser of the admin site that keeps its cookies (so its session) and does not follow
    /// redirects. Post sends a page's form back as a browser does, with the given fields set.
    /// </summary>
    sealed class AdminClient
    {
        readonly AdminSite site;
        readonly CookieContainer cookies = new CookieContainer();

        public AdminClient(AdminSite site) { this.site = site; }

        public AdminPage Get(string path) => Send(site.Url(path), null);

        /// <summary>
        /// Posts the form of the page back to its action: its hidden, text and password inputs,
        /// checked boxes, text areas and selected options, then the given name/value pairs (a
        /// value of null removes the field, e.g. to uncheck a box). Name the clicked button in
        /// the pairs, e.g. Post(page, "okButton", "Save").
        /// </summary>
        public AdminPage Post(AdminPage page, params string[] namesAndValues)
        {
            var fields = page.FormFields();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                if (namesAndValues[i + 1] == null) fields.Remove(namesAndValues[i]);
                else fields[namesAndValues[i]] = namesAndValues[i + 1];
            }
            var body = new StringBuilder();
            foreach (var field in fields)
                body.Append(body.Length == 0 ? "" : "&").Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(field.Value));
            string action = WebUtility.HtmlDecode(Regex.Match(page.Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
            return Send(new Uri(new Uri(site.Url(page.Path)), action).AbsoluteUri, body.ToString());
        }

        /// <summary>Posts back as a link button does (javascript:__doPostBack('target','')).</summary>
        public AdminPage PostBack(AdminPage page, string eventTarget, params string[] namesAndValues)
        {
            var pairs = new List<string> { "__EVENTTARGET", eventTarget, "__EVENTARGUMENT", "" };
            pairs.AddRange(namesAndValues);
            return Post(page, pairs.ToArray());
        }

        AdminPage Send(string url, string form)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookies;
            request.AllowAutoRedirect = false;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] bytes = Encoding.UTF8.GetBytes(form);
                using (Stream stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return new AdminPage
                {
                    Path = new Uri(url).PathAndQuery.TrimStart('/'),
                    Status = (int)response.StatusCode,
                    Location = response.Headers["Location"],
                    Html = reader.ReadToEnd()
                };
        }
    }

    sealed class AdminPage
    {
        /// <summary>The path and query it was requested with, e.g. "ViewLogs.aspx".</summary>
        public string Path;
        public int Status;
        /// <summary>Where a redirect (302) points; null otherwise.</summary>
        public string Location;
        public string Html;

        public override string ToString() => Status + " " + Path + "\n" + Html;

        static string Attribute(string tag, string name)
        {
            Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        /// <summary>The fields a browser would post with this page's form, with no button.</summary>
        public Dictionary<string, string> FormFields()
        {
            var fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Html, "<input[^>]*>"))
            {
                string tag = input.Value, type = Attribute(tag, "type"), name = Attribute(tag, "name");
                if (name == null || Attribute(tag, "disabled") != null) continue;
                if (type == "hidden" || type == "text" || type == "password")
                    fields[name] = Attribute(tag, "value") ?? "";
                else if ((type == "checkbox" || type == "radio") && Attribute(tag, "checked") != null)
                    fields[name] = Attribute(tag, "value") ?? "on";
            }
            foreach (Match area in Regex.Matches(Html, "(<textarea[^>]*>)\\r?\\n?(.*?)</textarea>", RegexOptions.Singleline))
                fields[Attribute(area.Groups[1].Value, "name")] = WebUtility.HtmlDecode(area.Groups[2].Value);
            foreach (Match select in Regex.Matches(Html, "(<select[^>]*>)(.*?)</select>", RegexOptions.Singleline))
            {
                MatchCollection options = Regex.Matches(select.Groups[2].Value, "<option[^>]*>");
                string chosen = null;
                foreach (Match option in options)
                    if (chosen == null || Attribute(option.Value, "selected") != null) chosen = Attribute(option.Value, "value");
                if (chosen != null) fields[Attribute(select.Groups[1].Value, "name")] = chosen;
            }
            return fields;
        }
    }
}
