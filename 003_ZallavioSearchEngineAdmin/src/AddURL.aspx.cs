/*
 * Lets a logged-in administrator add one document address to the index store by hand, then
 * refreshes the surrounding admin frames. Page_Load runs the shared Setup check and adds a help
 * popup. The button handler trims the text box and parses it into a Uri. It stores a new
 * DocumentRecord through DataAccess between Open and Close, then registers a script. The script
 * reloads the left frame and points the right2 frame at the URL list for the new address's parent
 * path.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;

namespace Zallavio.SearchEngine.Admin
{
	public class AddUrlPage : AdminWebPage
	{
        protected System.Web.UI.WebControls.Button AddUrlB;
        protected System.Web.UI.WebControls.TextBox AddUrlTB;
        protected System.Web.UI.WebControls.Label InvalidUrlLabel;
        protected System.Web.UI.WebControls.HyperLink HyperLink1;
        protected System.Web.UI.WebControls.PlaceHolder HelpPH;

		private void Page_Load(object sender, System.EventArgs e)
		{
			this.Setup();

			HelpPopUp help = new HelpPopUp();

			help.HelpText = "Document URLs can be added manually to the index here.  They will be indexed with the next build index operation.";

			HelpPH.Controls.Add(help);
        }

		#region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
        }
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.AddUrlB.Click += new System.EventHandler(this.BAddUrl_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
		#endregion

		private void BAddUrl_Click(object sender, System.EventArgs e)
		{
			// Clears any earlier message so only this click's outcome shows. The empty check is
			// done before trimming, so a box holding only spaces gets past it; the Uri constructor
			// then throws on the empty trimmed text and the invalid-URL message appears.
			InvalidUrlLabel.Text= "";
			if (AddUrlTB.Text != "")
			{
                this.DataAccess.Open();
                Uri itemUri;
                try
                {
                    try
                    {
                        itemUri = new Uri(AddUrlTB.Text.Trim());
                    }
                    catch(Exception)
                    {
                        this.InvalidUrlLabel.Text = "The URL entered does not appear valid, please check it.";
                        // Returning inside the outer try still runs its finally, so the store is
                        // closed and no record is added or script registered.
                        return;
                    }
                    DocumentRecord docrec = new DocumentRecord(itemUri,false);
                    this.DataAccess.AddDocument(docrec);
                }
                finally
                {
                    this.DataAccess.Close();
                }

                // Cuts the address back to its last slash to get the directory shown in the list
                // frame. An address whose last slash is at index 20 keeps its first 20 characters.
                // A slash at index 8 or below, or none at all (-1), can only be in the scheme
                // part, so the whole address is kept.
                int slashIndex = itemUri.AbsoluteUri.LastIndexOf("/");
                if (slashIndex <= 8) slashIndex = itemUri.AbsoluteUri.Length;
                string newUrl = itemUri.AbsoluteUri.Substring(0, slashIndex);

                //update manage page too:
                this.Page.RegisterStartupScript("refresh","<script type='text/javascript'>top.left.location.reload();top.right2.location.href='ManageURIList.aspx?directory=" + EncodeQueryValue(newUrl) + "';</script>");

            }
            else
                InvalidUrlLabel.Text = "Please enter a URL to add to the index.";




		}

		private static string EncodeQueryValue(string value)
		{
			// UrlEncode leaves apostrophes as they are, so they are turned into %27 to stop the
			// value from ending the single-quoted strings in the startup script.
			return HttpUtility.UrlEncode(value).Replace("'", "%27");
		}
    }
}
