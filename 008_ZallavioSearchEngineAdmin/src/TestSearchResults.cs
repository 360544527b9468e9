namespace Zallavio.SearchEngine.Admin{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Zallavio.SearchEngine.Web;

	/// <summary>
	/// Summary description for TestSearchResults.
	/// </summary>
	public class TestSearchResults : AdminWebPage{
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;

		/// <summary>
		/// The search results control is added before IndexDirectory is set and points at this
		/// site's index files.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e){
			Setup();
			SearchResult result = new SearchResult();
			PlaceHolder1.Controls.Add(result);
			result.IndexDirectory = IndexDirectory.AbsoluteFilePath;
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}
		#endregion
	}
}
