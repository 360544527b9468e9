namespace Zallavio.SearchEngine.Admin{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Zallavio.SearchEngine.DataAccess;
	using Zallavio.SearchEngine.Documents;
	/// <summary>
	/// Summary description for ManageURIList_welcome.
	/// </summary>
	public class ManageURIList_welcome : System.Web.UI.Page
	{		
		/// <summary>
		/// Static welcome page with no server logic.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
		}
		#region Web Form Designer generated code
		/// <summary>
		/// Wires designer-generated handlers before base initialisation.
		/// </summary>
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
