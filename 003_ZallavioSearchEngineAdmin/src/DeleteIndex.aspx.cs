using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Documents;

namespace Zallavio.SearchEngine.Admin
{
	/// <summary>
	/// Clears the index (Button1) or rebuilds it from its own documents (Button2); both mark it not
	/// valid for searching.
	/// </summary>
	public class DeleteIndex : AdminWebPage
	{
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.HyperLink HyperLink1;
        protected System.Web.UI.WebControls.Label ErrLabel;
        protected System.Web.UI.WebControls.Image Image1;
        protected System.Web.UI.WebControls.Button Button2;
        protected System.Web.UI.WebControls.Button Button1;

		private void Page_Load(object sender, System.EventArgs e)
		{
            this.Setup();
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
            this.Button2.Click += new System.EventHandler(this.Button2_Click);
            this.Button1.Click += new System.EventHandler(this.Button1_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
		#endregion

		private void Button1_Click(object sender, System.EventArgs e)
		{
            this.Setup();
            DocumentIndex documentIndex = null;
			try
			{
				//create a DocIndex instance
				documentIndex = new DocumentIndex(this.Configuration);
				documentIndex.Open();

				// create an array list of document URIs
				ArrayList docUriList = documentIndex.GetIndexedDocuments();

				// enumerate the array list using an enumerator and remove each item
				foreach(Document doc in docUriList)
				{
					// remove each document from the container
					documentIndex.RemoveDocument(doc.Uri.AbsoluteUri);
				}
			}
			finally
			{
                // The index is marked invalid even if removal failed part-way, so search does not
                // use a partly emptied index.
                if (documentIndex != null)
                {
                    documentIndex.MarkIndexValid(false);
                    documentIndex.Close();
                }
			}

			Response.Redirect("default.aspx", true);
		}

		private void Button2_Click(object sender, System.EventArgs e)
		{
            this.Setup();
            DocumentIndex documentIndex = null;
			try
			{
				//create a DocIndex instance
				documentIndex = new DocumentIndex(this.Configuration);
				documentIndex.Open();

				// create an array list of document URIs
				ArrayList docUriList = documentIndex.GetIndexedDocuments();

				// enumerate the array list using an enumerator and remove/add each item
				foreach(Document doc in docUriList)
				{
					// remove each document from the container
					documentIndex.RemoveDocument(doc.Uri.AbsoluteUri);
                    // add it back, but no movement to category default
                    // (we don't know where it has been moved to by user) and no auto-assign category.
                    documentIndex.AddDocument(doc, false, false);
				}
			}
			finally
			{
                // The re-added documents still need a build, so the index stays marked invalid
                // until then.
                if (documentIndex != null)
                {
                    documentIndex.MarkIndexValid(false);
                    documentIndex.Close();
                }
			}

			Response.Redirect("default.aspx", true);
		}
	}
}
