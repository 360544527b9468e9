/*
 * Shows one indexed document as a row of controls and turns that row back into a DocumentRecord.
 * Setting DocRec fills the link, date label, don't-index box, location list and content list box,
 * and keeps the last indexed date in ViewState. Reading DocRec builds a new record from those
 * controls, matching selected names against the lists in Session "locationRecords" and
 * "contentRecords". Session "directory" must be set before DocRec is assigned, and the setter must
 * have run on an earlier request before the getter is read.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using Zallavio.SearchEngine.DataAccess;



namespace Zallavio.SearchEngine.Admin
{
	public class DocumentRow : System.Web.UI.UserControl
	{
		
		#region public accessor properties

		public bool isMarkedForDeletion
		{
			get
			{
				return this.CBremoveUndo.Checked;
			}
		}

		/// <summary>
		/// Only sets the data source; the list is filled when data binding runs.
		/// </summary>
		public ArrayList LocationNames
		{ 
			set
			{
				this.DDlocations.DataSource = value;
			}
		}

		public ArrayList ContentNames
		{ 
			set
			{
				this.LBcontent.DataSource = value;
			}
		}

		public DocumentRecord DocRec
		{
			get
			{
				// The URI comes from NavigateUrl, which holds the full address, not from the
				// shortened link text.
				DocumentRecord retRec = new DocumentRecord(new Uri(this.HLuri.NavigateUrl));
				retRec.LastDateIndexed = (DateTime)ViewState["LastDateIndexed"];
				retRec.DontIndex = this.CBdontIndex.Checked;
				ArrayList lcs = (ArrayList)Session["locationRecords"];
				// If no location name matches the selected value, LocationCategory keeps whatever
				// the new record started with.
				foreach(LocationCategoryRecord lcr in lcs)
				{
					if(this.DDlocations.SelectedValue == lcr.Name)
						retRec.LocationCategory = lcr;
				}

				ArrayList ccs = (ArrayList)Session["contentRecords"];
				// Each selected item adds every content record whose name equals its value.
				foreach(ContentCategoryRecord ccr in ccs)
				{
					foreach(ListItem item in this.LBcontent.Items)
					{
						if(item.Selected)
							if(item.Value == ccr.Name)
							{
								retRec.ContentCategories.Add(ccr);
							}
					}
				}
				return retRec;
			}

			set
			{
				DocumentRecord docRec = value;

                HLuri.Target = "pageViewer";
                HLuri.NavigateUrl = docRec.Uri.AbsoluteUri;
				HLuri.Text = docRec.Uri.AbsoluteUri;
                int pos = 0;
                if ((pos = HLuri.Text.IndexOf(Session["directory"].ToString())) > -1)
                {
                    HLuri.Text = "..." + HLuri.Text.Remove(0, pos + Session["directory"].ToString().Length);
                }
                else
                {
                    if (HLuri.Text.IndexOf("/") > -1)
                    {
                        HLuri.Text = "..." + HLuri.Text.Substring(HLuri.Text.LastIndexOf("/"));
                    }
                }
                LBlastDateIndexed.Text = docRec.LastDateIndexed.ToShortDateString();
                // The label keeps only the short date, so the full value is stored in ViewState
                // for the getter.
                ViewState["LastDateIndexed"] = docRec.LastDateIndexed;
				CBdontIndex.Checked = docRec.DontIndex;
				DDlocations.SelectedValue = docRec.LocationCategory.Name;
				LBcontent.DocRec = docRec;
			}
		}

		#endregion

		
		#region protected UI component declarations

		protected System.Web.UI.WebControls.CheckBox CBdontIndex;
		protected System.Web.UI.WebControls.ListBox DDlocations;
		protected System.Web.UI.WebControls.CheckBox CBremoveUndo;
		protected Zallavio.SearchEngine.Admin.ContentListBox LBcontent;	
		protected System.Web.UI.WebControls.HyperLink HLuri;		
		protected System.Web.UI.WebControls.Label LBlastDateIndexed;

		#endregion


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

		private void Page_Load(object sender, System.EventArgs e)
		{

		}


	}
}
