/*
 * Renders search hits for the request's query string, as a WebForms control. Render reads ?q= (the
 * name SearchBox also uses) and ?page=, runs the query with SearchAgent against the index in
 * IndexDirectory, and writes a count line, any ignored words, one numbered list item per hit, and
 * links to the other pages. All query text, titles, descriptions and addresses are HTML-encoded
 * before they are written.
 */
using System;
using System.Web;
using System.Web.UI;
using Zallavio.SearchEngine.Search;

namespace Zallavio.SearchEngine.Web
{
    /// <summary>
    /// Runs the query of the request (?q=, from a SearchBox; ?page= for the other pages of hits)
    /// against the index in IndexDirectory and shows the hits as links.
    /// </summary>
    public class SearchResult : Control
    {
        private const string PageParameter = "page";
        private const int PageSize = 10;
        private string indexDirectory = "";

        public string IndexDirectory
        {
            set { indexDirectory = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string query = Page.Request.QueryString[SearchBox.QueryParameter];
            // Without a query the control writes nothing, not even its div.
            if (String.IsNullOrEmpty(query))
                return;
            int page;
            // A missing, non-numeric, zero or negative page falls back to page 1.
            if (!Int32.TryParse(Page.Request.QueryString[PageParameter], out page) || page < 1)
                page = 1;
            Configuration conf = new Configuration();
            conf.IndexDirectory = indexDirectory;
            Search.SearchResult result = new SearchAgent("", conf).Search(query, page, PageSize);

            writer.Write("<div class=\"searchresult\"><p>");
            writer.Write(result.Count == 0 ? "No documents found for " : result.Count + " documents found for ");
            writer.Write("<b>" + HttpUtility.HtmlEncode(query) + "</b>.</p>");
            if (result.IgnoredWords.Count > 0)
                writer.Write("<p>Words left out of the search: " + HttpUtility.HtmlEncode(result.IgnoredWords.ToCommaDelimitedString()) + "</p>");
            // The list numbering continues across pages: on page 3 it starts at (3-1)*10+1 = 21.
            writer.Write("<ol start=\"" + ((page - 1) * PageSize + 1) + "\">");
            foreach (ResultItem item in result)
            {
                // A hit without a title is shown by its address.
                string title = String.IsNullOrEmpty(item.Title) ? item.UriString : item.Title;
                writer.Write("<li><a href=\"" + HttpUtility.HtmlAttributeEncode(item.UriString) + "\">" + HttpUtility.HtmlEncode(title) + "</a>");
                if (!String.IsNullOrEmpty(item.Description))
                    writer.Write("<br />" + HttpUtility.HtmlEncode(item.Description));
                writer.Write("</li>");
            }
            writer.Write("</ol>");
            // This is a ceiling division: 23 hits give (23+9)/10 = 3 pages, and 20 hits give 2.
            int pages = (result.Count + PageSize - 1) / PageSize;
            if (pages > 1)
            {
                writer.Write("<p>Pages:");
                for (int i = 1; i <= pages; i++)
                {
                    string url = Page.Request.Path + "?" + SearchBox.QueryParameter + "=" + HttpUtility.UrlEncode(query) + "&" + PageParameter + "=" + i;
                    // The current page is written as plain text. Every other page links back to
                    // this path with the same query.
                    writer.Write(i == page ? " " + i : " <a href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\">" + i + "</a>");
                }
                writer.Write("</p>");
            }
            writer.Write("</div>");
        }
    }
}
