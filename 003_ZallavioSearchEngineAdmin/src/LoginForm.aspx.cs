/*
 * Login page for the admin web app. It refuses to run under a Lite license, lets everyone in when
 * no admin user name and password are configured, and otherwise compares the typed credentials
 * with the configured ones. A match sets the session flag validUser and redirects to default.aspx.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;
using System.Collections.Specialized;

namespace Zallavio.SearchEngine.Admin
{
	using System;

	public class LoginForm : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox TBUserName;
		protected System.Web.UI.WebControls.TextBox TBUserPassword;
		protected System.Web.UI.WebControls.Label LError;
		protected System.Web.UI.WebControls.Button BSubmit;

		private NameValueCollection settings = ConfigurationSettings.AppSettings;

		private void Page_Load(object sender, System.EventArgs e)
		{
            LicenseLevel licensing = new LicenseLevel();
            if (licensing.Level == LicenseType.Lite)
                throw new Exception("The Zallavio Search Admin web app. cannot be used with Search Lite installed, please uninstall Search Lite, and install Search Pro.");

            // && binds tighter than ||. The second test counts a missing setting as an empty
            // string, so if both settings are absent or empty, the form is skipped entirely.
            if  (settings["zallavio-search-admin-username"] == null && settings["zallavio-search-admin-password"] == null ||
                 (settings["zallavio-search-admin-username"] ?? "").CompareTo("") == 0 && (settings["zallavio-search-admin-password"] ?? "").CompareTo("") == 0)
			{
				Session["validUser"]=true;
				Response.Redirect("default.aspx");
			}
		}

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
			this.BSubmit.Click += new System.EventHandler(this.BSubmit_Click);
			this.ID = "Form1";
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void BSubmit_Click(object sender, System.EventArgs e)
		{
			// Missing settings are compared as empty strings with a culture-sensitive CompareTo.
			// For example, if only the user name is set, the login succeeds when the name matches
			// and the password box is empty.
			if ((settings["zallavio-search-admin-username"] == null &&  settings["zallavio-search-admin-password"] == null ||
				 (settings["zallavio-search-admin-username"] ?? "").CompareTo(TBUserName.Text) == 0 && (settings["zallavio-search-admin-password"] ?? "").CompareTo(TBUserPassword.Text) == 0))
			{
				Session["validUser"]=true;
				Response.Redirect("default.aspx");
			}
			else
			{
				LError.Text="Invalid login details, please try again.";
			}
		}
	}
}
