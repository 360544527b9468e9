/*
 * Handles the admin login, checking entries against the appSettings keys
 * zallavio-search-admin-username and zallavio-search-admin-password. A successful login sets
 * Session["validUser"] and redirects to default.aspx. Page_Load first refuses to run under the
 * Lite license, then lets the user in without the form when no credentials are configured.
 */
namespace Zallavio.SearchEngine.Admin {
    using System;
    using System.Collections.Specialized;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;    

    /// <summary>
    ///		Summary description for LoginForm.
    /// </summary>
    public class LoginForm : System.Web.UI.Page {
        protected System.Web.UI.WebControls.TextBox TBUserName;
        protected System.Web.UI.WebControls.TextBox TBUserPassword;
        protected System.Web.UI.WebControls.Label LError;
        protected System.Web.UI.WebControls.Button BSubmit;

        /// <summary>
        /// Read once when the page instance is constructed.
        /// </summary>
        NameValueCollection settings=ConfigurationManagerWrapper.AppSettings;

        protected void Page_Load(object sender, System.EventArgs e) {
            //LicenseCheck!
            Zallavio.SearchEngine.LicenseLevel l=new Zallavio.SearchEngine.LicenseLevel();
			// Throws before any login handling, so under the Lite license the page shows an error
			// instead of the form.
			if(l.Level==Zallavio.SearchEngine.LicenseType.Lite) {
				throw new Exception("The Zallavio Search Admin web app. cannot be used with SearchUnit Lite installed, "+
						"please uninstall SearchUnit Lite, and install SearchUnit Pro.");
			}

            //pass login if no username and password exist in web.config
            if((settings["zallavio-search-admin-username"]==null && settings["zallavio-search-admin-password"]==null) 
                || ((settings["zallavio-search-admin-username"] ?? "").CompareTo("")==0 && (settings["zallavio-search-admin-password"] ?? "").CompareTo("")==0)) {
                Session["validUser"]=true;
                Response.Redirect("default.aspx");
            }
        }

        protected override void OnInit(EventArgs e) {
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
            this.ID="Form1";
        }

        protected void BSubmit_Click(object sender, System.EventArgs e) {
            // A missing setting counts as an empty string, so with only the password configured,
            // an empty user name plus the correct password is accepted.
            if((settings["zallavio-search-admin-username"]==null && settings["zallavio-search-admin-password"]==null) 
                || ((settings["zallavio-search-admin-username"] ?? "").CompareTo(TBUserName.Text)==0 && (settings["zallavio-search-admin-password"] ?? "").CompareTo(TBUserPassword.Text)==0)) {
                Session["validUser"]=true;
                Response.Redirect("default.aspx");
            }
            else
                LError.Text="Invalid login details, please try again.";    
        }
    }
}
