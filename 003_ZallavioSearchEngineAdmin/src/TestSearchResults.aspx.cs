namespace Zallavio.SearchEngine.Admin
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	/// Summary description for TestSearchResults.
	/// </summary>
	public class TestSearchResults : AdminWebPage
	{
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
	
		/// <summary>
		/// Setup runs first because IndexDirectory is read from it below.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
            Setup();
			Zallavio.SearchEngine.Web.SearchResult results = new Zallavio.SearchEngine.Web.SearchResult();
			PlaceHolder1.Controls.Add(results);
			// The result control is added to the page before its index directory is set.
			results.IndexDirectory = this.IndexDirectory.AbsoluteFilePath;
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
