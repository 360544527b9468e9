/*
 * Lets an admin delete the search index from a page with two buttons: one also removes the index
 * configuration and the other keeps it. Each click opens the index with the page's configuration,
 * deletes, closes the index in a finally block even if deletion throws, then redirects to
 * default.aspx.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Utils;

namespace Zallavio.SearchEngine.Admin
{
	public class DeleteIndex : AdminWebPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.Image Image1;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Button Button2;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.WebControls.Label ErrLabel;

		protected void Page_Load(object sender, EventArgs e)
		{
            Setup();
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
	
		/// <summary>
		/// Button1 deletes the index together with its configuration (configToo = true).
		/// </summary>
		protected void Button1_Click(object sender, EventArgs e)
		{
			DoDelete(true);
		}

		/// <summary>
		/// Button2 deletes only the index and keeps its configuration (configToo = false).
		/// </summary>
		protected void Button2_Click(object sender, EventArgs e)
		{
			DoDelete(false);
		}

		private void DoDelete(bool configToo)
		{
            Setup();
			DocumentIndex index = null;
			try
			{
				index = new DocumentIndex(this.Configuration);
				index.DeleteIndex(configToo);
			}
			finally
			{
				// index stays null if the constructor throws, so Close is skipped; the exception
				// then propagates and the redirect is never reached.
				if (index != null)
					index.Close();
			}

			// Passing true ends the response here, so nothing runs after the redirect.
			Response.Redirect("default.aspx",true);
		}
	}
}
