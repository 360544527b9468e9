/*
 * Lets an administrator add one document URL to the index by hand. Page_Load runs Setup and shows
 * a help popup. BAddUrl_Click parses the typed text as a URI and adds it as a new document through
 * a DocumentIndex built from the page Configuration, then closes the index. It then registers a
 * startup script that reloads the left frame and points the right2 frame at the URI's directory.
 */
namespace Zallavio.SearchEngine.Admin {
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
    using Zallavio.SearchEngine.DataAccess;
    using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;
	/// <summary>
	///		Summary description for AddUrlPage.
	/// </summary>
	public class AddUrlPage : AdminWebPage
	{
		protected Button AddUrlB;
		protected TextBox AddUrlTB;
		protected Label InvalidUrlLabel;
		protected HyperLink HyperLink1;
		protected PlaceHolder HelpPH;

		protected void Page_Load(object sender, System.EventArgs e)
		{
            this.Setup();
            Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp helper = new Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp();
            helper.HelpText = "Document URLs can be added manually to the index here.  They will be indexed with the next build index operation.";
            this.HelpPH.Controls.Add(helper);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}
		#endregion

		protected void BAddUrl_Click(object sender, System.EventArgs e)
		{
			// Clears any earlier error so that a successful add leaves no stale message on the
			// page.
			InvalidUrlLabel.Text = "";
			if (AddUrlTB.Text != "")
			{
                DocumentRecord chosenRecord;
                Uri uri;
                //validate the url
                Zallavio.SearchEngine.Index.DocumentIndex idx = new Zallavio.SearchEngine.Index.DocumentIndex(Configuration);
                // If Uri cannot parse the trimmed text, the error is shown and the index opened
                // above is closed before returning.
                try
                {
                    uri = new Uri(AddUrlTB.Text.Trim());
                }
                catch (Exception) 
                {
                    InvalidUrlLabel.Text = "The URL entered does not appear valid, please check it.";
                    idx.Close();
                    return;
                }
                chosenRecord = new DocumentRecord(uri, false); //add behind
                
                idx.AddDocument(new Zallavio.SearchEngine.Documents.Document(chosenRecord,Configuration));
				idx.Close();
                int treeViewTo = uri.AbsoluteUri.LastIndexOf("/");
                if (treeViewTo <= 8) 
                    treeViewTo = uri.AbsoluteUri.Length;
                string nodeGoal = uri.AbsoluteUri.Substring(0, treeViewTo);
                ScriptRegisterWrapper.RegisterStartupScript(this.Page, "refresh" ,"<script type='text/javascript'>top.left.location.reload();top.right2.location.href='ManageURIList.aspx?directory=" + nodeGoal + "';</script>");
			}
			else
				InvalidUrlLabel.Text = "Please enter a URL to add to the index.";
		}
	}
}
