using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Zallavio.SearchEngine.Admin
{
	/// <summary>
	/// Summary description for help.
	/// </summary>
	public class help : System.Web.UI.Page
	{
		protected HtmlForm Form1;
		protected Label message;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// A missing "text" parameter becomes empty. The value is URL-decoded and "&apos;" is
			// turned back into an apostrophe before the whole string is HTML-encoded for display.
			message.Text = HttpUtility.HtmlEncode(Page.Server.UrlDecode(Page.Request.Params.Get("text") ?? "")
				.Replace("&apos;", "'"));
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
