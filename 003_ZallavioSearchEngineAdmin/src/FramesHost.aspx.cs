namespace Zallavio.SearchEngine.Admin
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	/// Summary description for FramesHost.
	/// </summary>
	public class FramesHost : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
            // Any session without a true validUser flag is sent to the login page; Redirect with
            // true ends the request.
            if (!Convert.ToBoolean(Session["validUser"]))
                Response.Redirect("loginForm.aspx", true);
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
