using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Zallavio.SearchEngine.Admin
{
	public class help : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.Label message;

        /// <summary>
        /// Request.Params reads query string, form, cookie and server variables alike.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // The text is URL-decoded, "&apos;" is turned back into an apostrophe, and the result
            // is HTML-encoded, because the Label writes its text into the page unencoded.
            if (this.Page.Request.Params.Get("text") != null)
                message.Text = HttpUtility.HtmlEncode(this.Page.Server.UrlDecode(this.Page.Request.Params.Get("text")).Replace("&apos;", "'"));
        }

        protected override void OnInit(EventArgs e)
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
	}
}
