/*
 * Admin page for adding one document URL to the index by hand. The click handler parses the text
 * box into a Uri and wraps it in a document record. It adds that record through a DocumentIndex,
 * which is closed whether or not the add succeeds. It then registers a startup script that reloads
 * the left frame and points the right frame at the URL's directory. Page_Load runs Setup and adds
 * a help popup.
 */
using System;


namespace Zallavio.SearchEngine.Admin
{
	public class AddUrlPage : AdminWebPage
	{
		protected System.Web.UI.WebControls.Button AddUrlB;
		protected System.Web.UI.WebControls.TextBox AddUrlTB;
		protected System.Web.UI.WebControls.Label InvalidUrlLabel;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.PlaceHolder HelpPH;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			Setup();		
			Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp helps = new Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp();
			helps.HelpText = "Document URLs can be added manually to the index here.  They will be indexed with the next build index operation.";
			HelpPH.Controls.Add(helps);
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
		private void InitializeComponent(){}

		#endregion

		protected void BAddUrl_Click(object sender, System.EventArgs e)
		{
			// Clear any message left over from an earlier click, so only this attempt's outcome is
			// shown.
			InvalidUrlLabel.Text = "";
			if(AddUrlTB.Text != "")
			{
				Zallavio.SearchEngine.Index.DocumentIndex idx = new Zallavio.SearchEngine.Index.DocumentIndex(Configuration);
				Zallavio.SearchEngine.DataAccess.DocumentRecord doc;
				Uri uri;
				try
				{
					// Surrounding spaces are trimmed before parsing; any exception from the Uri
					// constructor is treated as an invalid URL.
					uri = new Uri(AddUrlTB.Text.Trim());
				}
				catch(Exception)
				{
					InvalidUrlLabel.Text = "The URL entered does not appear valid, please check it.";
					// The index was opened before parsing, so it has to be closed here before the
					// early return.
					idx.Close();
					return;
				}
				try
				{
					doc = new Zallavio.SearchEngine.DataAccess.DocumentRecord(uri, false);					
					idx.AddDocument(new Zallavio.SearchEngine.Documents.Document(doc, Configuration));
				}
				finally
				{
					idx.Close();
				}

				int lastSlash = uri.AbsoluteUri.LastIndexOf('/');
				if(lastSlash <= 8)
				{
					lastSlash = uri.AbsoluteUri.Length;
				}
				string directory = uri.AbsoluteUri.Substring(0,lastSlash);

				//after adding the url, reload the left and right hand side of page as necessary
				ScriptRegisterWrapper.RegisterStartupScript(this.Page, "refresh", "<script type='text/javascript'>top.left.location.reload();top.right2.location.href='ManageURIList.aspx?directory=" + EncodeJsString(directory) + "';</script>");
			}
			else
			{
				InvalidUrlLabel.Text = "Please enter a URL to add to the index.";
			}
		}

		private static string EncodeJsString(string value)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
			foreach (char c in value)
			{
				if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < ' ' || c == '\u2028' || c == '\u2029')
					sb.AppendFormat("\\u{0:x4}", (int)c);
				else
					sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
