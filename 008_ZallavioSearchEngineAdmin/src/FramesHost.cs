namespace Zallavio.SearchEngine.Admin{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	/// Summary description for FramesHost.
	/// </summary>
	public class FramesHost : System.Web.UI.Page
	{
		/// <summary>
		/// Pages in the frame set are shown only to a session marked as a valid user; others go to
		/// the login form.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (!Convert.ToBoolean(Session["validUser"]))
			{				
				Response.Redirect("loginForm.aspx",true);
			}
		}
		#region Web Form Designer generated code
		/// <summary>
		/// Designer-generated initialisation.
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
