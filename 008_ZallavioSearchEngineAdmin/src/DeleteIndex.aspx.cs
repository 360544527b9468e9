namespace Zallavio.SearchEngine.Admin {
	using System;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
    using Zallavio.SearchEngine.Index;
	/// <summary>
	/// Summary description for DeleteIndex.
	/// </summary>
	public class DeleteIndex : AdminWebPage {
		protected HtmlForm Form1;
		protected HyperLink HyperLink1;
		protected System.Web.UI.WebControls.Image Image1;
		protected Label Label1;
		protected Button Button2;
		protected Button Button1;
		protected Label ErrLabel;
		
		protected void Page_Load(object sender, System.EventArgs e) {
            Setup();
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

        /// <summary>
        /// Button1 deletes the configuration along with the index, and Button2 keeps it.
        /// </summary>
        protected void Button1_Click(object sender, System.EventArgs e) {
            DoDelete(true);
        }

        protected void Button2_Click(object sender, System.EventArgs e) {
            DoDelete(false);
        }

        private void DoDelete(bool configToo) {
            this.Setup();
            // Starts as null so the finally closes the index only if the constructor succeeded.
            DocumentIndex index = null;
            try
            {
                index = new DocumentIndex(Configuration);
                index.DeleteIndex(configToo);
            }
            finally
            {
                if (index != null)
                    index.Close();
            }
            // Runs only after a successful delete, because a thrown exception skips it. Passing
            // true ends the response here.
            Response.Redirect("default.aspx", true);
        }
	}
}
