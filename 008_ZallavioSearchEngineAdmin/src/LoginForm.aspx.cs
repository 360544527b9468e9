/*
 * Login page that refuses to run under the Lite license level. Otherwise it grants access by
 * putting true in Session["validUser"] and redirecting to default.aspx. The expected credentials
 * come from two app settings read through ConfigurationManagerWrapper.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;

namespace Zallavio.SearchEngine.Admin {
	public class LoginForm : Page {
		protected System.Web.UI.WebControls.TextBox TBUserName;

		protected System.Web.UI.WebControls.TextBox TBUserPassword;

		protected System.Web.UI.WebControls.Label LError;
		protected System.Web.UI.WebControls.Button BSubmit;

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e) {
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
		private void InitializeComponent() {    
			this.ID = "Form1";
		}
		#endregion

		NameValueCollection settings = ConfigurationManagerWrapper.AppSettings;
		protected void Page_Load(object sender, System.EventArgs e) {
			LicenseLevel level = new LicenseLevel();
			// Throws instead of showing the form, so no request gets past this page under the Lite
			// license.
			if (level.Level == LicenseType.Lite  ) {
				throw new Exception("The Zallavio Search Admin web app. cannot be used with Search Lite installed, please uninstall Search Lite, and install Search Pro.");
			}


			// If both settings are missing, or both are missing or empty, the form is skipped and
			// access is granted on load. For example, an empty username and an absent password
			// both become "" and match.
			if ((settings["zallavio-search-admin-username"] == null && settings["zallavio-search-admin-password"] == null) ||
				((settings["zallavio-search-admin-username"] ?? "").CompareTo("") == 0 && (settings["zallavio-search-admin-password"] ?? "").CompareTo("") == 0)){

				Session["validUser"]=true;
				Response.Redirect("default.aspx");
			}
		}

		protected void BSubmit_Click(object sender, System.EventArgs e) {			
			// If both settings are absent, any input is accepted. Otherwise a missing setting
			// counts as "", and each setting must equal the typed text by culture-sensitive
			// CompareTo, so an unset password is matched by an empty password box.
			if ((settings["zallavio-search-admin-username"] == null && settings["zallavio-search-admin-password"] == null) ||
				((settings["zallavio-search-admin-username"] ?? "").CompareTo(this.TBUserName.Text) == 0 && (settings["zallavio-search-admin-password"] ?? "").CompareTo(this.TBUserPassword.Text) == 0)){
				 
				Session["validUser"]=true;
				Response.Redirect("default.aspx");
			}
			else{ 
				LError.Text="Invalid login details, please try again.";
			}

		}
	}
}
