using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Zallavio.SearchEngine.Web
{
    /// <summary>
    /// A text box and a button that sends the query to ResultPageURL (as ?q=), where a
    /// SearchResult control shows the hits.
    /// </summary>
    public class SearchBox : Control, INamingContainer
    {
        internal const string QueryParameter = "q";
        private readonly TextBox queryBox = new TextBox();
        private readonly Button searchButton = new Button();
        private string resultPageURL = "";

        public string ResultPageURL
        {
            set { resultPageURL = value; }
        }

        protected override void CreateChildControls()
        {
            queryBox.ID = "Query";
            searchButton.ID = "Search";
            searchButton.Text = "Search";
            searchButton.Click += SearchButton_Click;
            Controls.Add(queryBox);
            Controls.Add(new LiteralControl(" "));
            Controls.Add(searchButton);
        }

        private void SearchButton_Click(object sender, EventArgs e)
        {
            Page.Response.Redirect(resultPageURL + "?" + QueryParameter + "=" + HttpUtility.UrlEncode(queryBox.Text));
        }
    }
}
