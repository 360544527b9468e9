namespace Zallavio.SearchEngine.Admin{
using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	///		Summary description for OperationLog.
	/// </summary>
	public class OperationLogViewer : System.Web.UI.UserControl
	{
		/// <summary>
		/// Log viewer control with no page logic of its own.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Only defers to the base unload.
		/// </summary>
		protected override void OnUnload(EventArgs e)
		{
			base.OnUnload (e);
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
	}
}
