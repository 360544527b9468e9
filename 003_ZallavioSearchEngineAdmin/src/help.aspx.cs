using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Zallavio.SearchEngine.Admin{
	public class help : System.Web.UI.Page
	{
		
		#region protected UI component declarations
		protected System.Web.UI.WebControls.Label message;
		#endregion
		
		private void Page_Load(object sender, System.EventArgs e)
		{
            // "text" may come from the query string or the form. It is decoded again, "&apos;" is
            // turned back into an apostrophe, and the result is HTML-encoded so it shows as text.
            if (Page.Request.Params.Get("text") != null)
                message.Text = Page.Server.HtmlEncode(Page.Server.UrlDecode(Page.Request.Params.Get("text")).Replace("&apos;", "'"));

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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
