using System.Web;
using System.Web.UI;

namespace Zallavio.SearchEngine.Web.ConfigurationEditor.Web
{
    /// <summary>
    /// A help link that opens the admin's help.aspx with HelpText in a small window.
    /// </summary>
    public class HelpPopUp : Control
    {
        private string helpText = "";

        public string HelpText
        {
            set { helpText = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Encoded twice: help.aspx decodes the already decoded parameter once more.
            string url = "help.aspx?text=" + HttpUtility.UrlEncode(HttpUtility.UrlEncode(helpText));
            writer.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\" onclick=\"window.open(this.href, 'help', 'width=400,height=300,scrollbars=yes,resizable=yes'); return false;\" title=\"Help\">?</a>");
        }
    }
}
