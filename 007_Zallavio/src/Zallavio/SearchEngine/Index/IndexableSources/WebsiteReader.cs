/*
 * Crawls a website breadth-first and turns its pages into documents. Read starts at the source
 * record's location and fetches each page through the private ReadPage. ReadPage sends an HTTP
 * request with the configured proxy and any matching credentials, then buffers the whole body.
 * HTML goes to HtmlPage for its title, description, text and links, and other text is kept as it
 * is. Links inside the start folder and outside the excluded prefixes are queued once each, keyed
 * by their address without fragment. A page with text goes to the handler, which can end the crawl
 * by returning false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.Documents;
using Zallavio.SearchEngine.Utils;

namespace Zallavio.SearchEngine.Index.IndexableSources
{
    /// <summary>
    /// Crawls a website over HTTP from its start address: every page it links to under the
    /// folder of the start address becomes a document, but for those under an excluded path.
    /// </summary>
    internal class WebsiteReader : SourceReader
    {
        internal WebsiteReader(IndexableSourceRecord record, DocumentIndex index)
            : base(record, index)
        {
        }

        internal override void Read(DocumentHandler handler)
        {
            Uri start = new Uri(record.Location);
            string scope = start.GetLeftPart(UriPartial.Path);
            scope = scope.Substring(0, scope.LastIndexOf('/') + 1);
            // A value that is null or not an ArrayList leaves the crawl without exclusions.
            ArrayList excluded = record.GetExtensionData()[IndexableSourceRecord.ExcludedPathsOption] as ArrayList ?? new ArrayList();
            Queue<Uri> queue = new Queue<Uri>();
            HashSet<string> seen = new HashSet<string>();
            queue.Enqueue(start);
            // The start address is marked before it is fetched, so links back to it are never
            // queued.
            seen.Add(start.GetLeftPart(UriPartial.Query));
            // Stays true until one page has been read, so only a failure on the start page aborts
            // the whole read; later failures are reported and skipped.
            bool first = true;
            while (queue.Count > 0)
            {
                Uri uri = queue.Dequeue();
                // seen.Count counts every address queued or served so far, not the pages already
                // done.
                index.ReportProgress(seen.Count, uri.AbsoluteUri);
                DocumentRecord document;
                ArrayList links;
                try
                {
                    document = ReadPage(uri, index.Configuration, out links);
                }
                catch (Exception e)
                {
                    if (first)
                        throw new StartUrlCannotBeReadException("The start URL " + uri + " cannot be read: " + e.Message, e);
                    index.OnReaderException(uri, e);
                    continue;
                }
                first = false;
                // The served address differs from the requested one after a redirect, so marking
                // it stops a link to the redirect target from being fetched a second time.
                seen.Add(document.Uri.GetLeftPart(UriPartial.Query));
                foreach (Uri link in links)
                {
                    // The scope test is a case-insensitive prefix match on the absolute address;
                    // seen.Add returns false for a known address, so each address is queued at
                    // most once.
                    if (link.AbsoluteUri.StartsWith(scope, StringComparison.OrdinalIgnoreCase) && !IsExcluded(link, excluded)
                        && seen.Add(link.GetLeftPart(UriPartial.Query)))
                        queue.Enqueue(link);
                }
                // Links are queued before the handler runs. A page that is not text has a null
                // Text and no links, so it is skipped; a false from the handler drops whatever is
                // still queued.
                if (document.Text != null && !handler(document, links))
                    return;
            }
        }

        private static bool IsExcluded(Uri link, ArrayList excluded)
        {
            foreach (object path in excluded)
            {
                string prefix = Convert.ToString(path);
                if (prefix.Length > 0 && link.AbsoluteUri.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reads one page into the record (title, description, text); a page that is not text
        /// leaves the text as it was.
        /// </summary>
        internal static void ReadPage(DocumentRecord record, Configuration conf)
        {
            ArrayList links;
            // The links are discarded and the served address is not copied back to the record.
            DocumentRecord page = ReadPage(record.Uri, conf, out links);
            // A page that is not text keeps the record's earlier title, description and text.
            if (page.Text == null)
                return;
            record.Title = page.Title;
            record.Description = page.Description;
            record.Text = page.Text;
        }

        /// <summary>
        /// Requests the page and returns it as a document under the address it was served from,
        /// with the http and https links found in it. The text of a page that is not text is null.
        /// </summary>
        private static DocumentRecord ReadPage(Uri uri, Configuration conf, out ArrayList links)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.UserAgent = "Zallavio.SearchEngine";
            if (conf.WebProxySet)
                request.Proxy = conf.WebProxy;
            foreach (DictionaryEntry entry in conf.WebsiteCredentials)
            {
                // The key is a site address that the pages start with, a host name, or else the
                // Windows domain of credentials for every site.
                string key = Convert.ToString(entry.Key);
                bool address = key.Contains("://");
                // Keys without "://" always match, and every matching entry overwrites the
                // credentials, so the last match in enumeration order wins.
                if (!address || uri.AbsoluteUri.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                {
                    bool domain = !address && !string.Equals(uri.Host, key, StringComparison.OrdinalIgnoreCase);
                    request.Credentials = ((ResourceCredentials)entry.Value).ToNetworkCredential(domain ? key : null);
                    request.PreAuthenticate = true;
                }
            }
            byte[] body;
            string contentType;
            Uri served;
            // GetResponse throws WebException for error status codes; the exception reaches the
            // catch in Read.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                MemoryStream buffer = new MemoryStream();
                stream.CopyTo(buffer);
                body = buffer.ToArray();
                // A missing content type becomes empty, and lower-casing makes the prefix tests
                // below case-insensitive.
                contentType = (response.ContentType ?? "").ToLowerInvariant();
                served = response.ResponseUri;
            }
            DocumentRecord document = new DocumentRecord(served, false);
            links = new ArrayList();
            // Null marks a page that is not text, for both callers.
            document.Text = null;
            if (contentType.StartsWith("text/html") || contentType.StartsWith("application/xhtml"))
            {
                HtmlPage.Parse(HtmlPage.Decode(body, contentType), served, document, links);
            }
            else if (contentType.StartsWith("text/"))
            {
                // Plain text has no title of its own, so the address stands in as the title.
                document.Title = served.AbsoluteUri;
                document.Text = HtmlPage.Decode(body, contentType);
            }
            return document;
        }
    }

    /// <summary>
    /// Reads the title, description, text and links of an HTML page.
    /// </summary>
    internal static class HtmlPage
    {
        /// <summary>
        /// Singleline lets "." cross line breaks, so a script or comment spanning many lines is
        /// matched as one block.
        /// </summary>
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        /// <summary>
        /// These parts are cut before the text is taken. The lazy ".*?" ends each match at the
        /// first closing tag.
        /// </summary>
        private static readonly Regex Hidden = new Regex(@"<script\b.*?</script\s*>|<style\b.*?</style\s*>|<!--.*?-->|<title\b.*?</title\s*>", Options);
        private static readonly Regex Title = new Regex(@"<title\b[^>]*>(.*?)</title\s*>", Options);
        private static readonly Regex Meta = new Regex(@"<meta\b[^>]*>", Options);
        /// <summary>
        /// A value is double-quoted (group 2), single-quoted (group 3) or unquoted (group 4); an
        /// attribute without "=" is not matched.
        /// </summary>
        private static readonly Regex Attribute = new Regex(@"\b(\w+)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", Options);
        private static readonly Regex Link = new Regex(@"<(?:a|area|frame|iframe)\b[^>]*>", Options);
        private static readonly Regex Charset = new Regex(@"charset\s*=\s*[""']?([\w-]+)", Options);
        private static readonly Regex Tag = new Regex(@"<[^>]*>", Options);
        private static readonly Regex Space = new Regex(@"\s+", Options);

        /// <summary>
        /// The text of a page, in the character set that its content type or meta tag names
        /// (UTF-8 when neither does).
        /// </summary>
        internal static string Decode(byte[] body, string contentType)
        {
            // The content type is tried first; otherwise the first 2048 bytes, read as ASCII, are
            // searched for a charset in a meta tag.
            Match charset = Charset.Match(contentType);
            if (!charset.Success)
                charset = Charset.Match(Encoding.ASCII.GetString(body, 0, Math.Min(body.Length, 2048)));
            Encoding encoding = Encoding.UTF8;
            if (charset.Success)
            {
                try
                {
                    // GetEncoding throws ArgumentException for an unknown name, and UTF-8 then
                    // stays.
                    encoding = Encoding.GetEncoding(charset.Groups[1].Value);
                }
                catch (ArgumentException)
                {
                }
            }
            return encoding.GetString(body);
        }

        private static Dictionary<string, string> Attributes(string tag)
        {
            // Keys are case-insensitive and a repeated attribute overwrites the earlier one;
            // values are HTML-decoded, so "&amp;" in an href becomes "&".
            Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in Attribute.Matches(tag))
                attributes[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value);
            return attributes;
        }

        internal static string PlainText(string html)
        {
            // Tags become spaces so adjacent words stay apart, entities are decoded only after
            // tags are stripped, and runs of whitespace collapse. Example: "<b>a</b>&amp;b"
            // becomes "a &b".
            return Space.Replace(WebUtility.HtmlDecode(Tag.Replace(html, " ")), " ").Trim();
        }

        internal static void Parse(string html, Uri address, DocumentRecord document, ArrayList links)
        {
            Match title = Title.Match(html);
            document.Title = title.Success ? PlainText(title.Groups[1].Value) : "";
            document.Description = "";
            // When several description meta tags exist, the last one wins.
            foreach (Match meta in Meta.Matches(html))
            {
                Dictionary<string, string> attributes = Attributes(meta.Value);
                string name, content;
                if (attributes.TryGetValue("name", out name) && name.Equals("description", StringComparison.OrdinalIgnoreCase)
                    && attributes.TryGetValue("content", out content))
                    document.Description = content.Trim();
            }
            foreach (Match tag in Link.Matches(html))
            {
                Dictionary<string, string> attributes = Attributes(tag.Value);
                string target;
                Uri link;
                // href is tried before src. Relative targets resolve against the served address,
                // and schemes other than http and https, such as mailto, are dropped.
                if ((attributes.TryGetValue("href", out target) || attributes.TryGetValue("src", out target))
                    && Uri.TryCreate(address, target.Trim(), out link) && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
                {
                    // The fragment is dropped, so "page#a" and "page#b" give one link; first-seen
                    // order is kept.
                    link = new Uri(link.GetLeftPart(UriPartial.Query));
                    if (!links.Contains(link))
                        links.Add(link);
                }
            }
            // The text is taken from the whole page once hidden parts are cut, so link text is
            // included.
            document.Text = PlainText(Hidden.Replace(html, " "));
        }
    }
}
