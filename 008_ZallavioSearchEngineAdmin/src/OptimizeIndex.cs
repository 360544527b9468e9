namespace Zallavio.SearchEngine.Admin{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Zallavio.SearchEngine.Utils;
	using Zallavio.SearchEngine.Index;
	/// <summary>
	/// Summary description for OptimizeIndex.
	/// </summary>
	public class OptimizeIndex : AdminWebPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.Label title2;
		protected System.Web.UI.WebControls.Label MessageLabel;
		protected System.Web.UI.WebControls.Label ErrorMessageLabel;
		protected bool lockedMode = false;
		/// <summary>
		/// Opening and closing an index throws IndexLockedException when it is locked; lockedMode
		/// then tells the page to show the locked state.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			Setup();
			//check locked
			try{
				// Only the opening is of interest, so the index is closed at once.
				DocumentIndex di = new DocumentIndex(this.Configuration);
				di.Close();
			}catch(IndexLockedException){
				lockedMode = true;
			}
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
