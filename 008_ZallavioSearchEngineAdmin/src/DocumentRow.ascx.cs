/*
 * A user control that shows one indexed document as an editable row. The DocRec setter fills the
 * link, last indexed date, don't-index box and the location, content and security selections from
 * a Document, and the getter builds a new Document back from those controls. The option lists come
 * from the LocationNames, ContentNames and SecurityGroupNames setters, while the records they map
 * to are looked up by name in session lists.
 */
namespace Zallavio.SearchEngine.Admin {
    using System;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Zallavio.SearchEngine.Documents;
    using Zallavio.SearchEngine.DataAccess;
    using System.Collections;
    using Zallavio.SearchEngine.Web;

    /// <summary>
    /// Summary description for DocumentRow.
    /// </summary>
    public class DocumentRow : System.Web.UI.UserControl {

        protected HyperLink HLuri;
        protected Label LBlastDateIndexed;
        protected CheckBox CBdontIndex;
        protected ContentListBox LBcontent;
        protected ListBox DDlocations;
        protected SecurityListBox LBsecurity;
        protected CheckBox CBquickSet;
        protected CheckBox CBremoveUndo;

        /// <summary>
        /// Cached in session. The first access builds it from the app setting, or from
        /// ~/IndexDirectory when the setting is absent or empty, and needs a non-null Page. Later
        /// accesses reuse the cached value and refresh its resolver with the current Page once per
        /// control instance, tracked by haveUpdatedResolver.
        /// </summary>
        protected FlexiFilePath IndexDirectory
        {
            get
            {
                if (this.Session["IndexDirectory"] == null)
                {
                    string defaultDirValue = "~/IndexDirectory";
                    if (ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"] != null && ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"].Length > 0)
                        defaultDirValue = ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"];

                    if (this.Page == null)
                        throw new InvalidOperationException("Can't obtain index directory as Page is null.");
                    FlexiFilePath defaultDir = new FlexiFilePath(defaultDirValue, this.Page);
                    this.Session["IndexDirectory"] = defaultDir;
                }
                else if (this.haveUpdatedResolver == false)
                {
                    ((FlexiFilePath)this.Session["IndexDirectory"]).UpdateResolver(Page);
                    this.haveUpdatedResolver = true;
                }
                return (FlexiFilePath)this.Session["IndexDirectory"];
            }
            set
            {
                this.Session["IndexDirectory"] = value;
            }
        }

        bool haveUpdatedResolver=false;

        private Configuration _configuration;

        public bool isMarkedForDeletion {
			get { return CBremoveUndo.Checked;}
		}

		/// <summary>
		/// These setters only assign DataSource and call no DataBind, so the items appear only
		/// after the control is data-bound.
		/// </summary>
		public  ArrayList LocationNames {
			set {
				DDlocations.DataSource = value;
			}
		}

        public ArrayList ContentNames
        {
            set
            {
                LBcontent.DataSource = value;
            }
        }

        public ArrayList SecurityGroupNames
        {
            set
            {
                LBsecurity.DataSource = value;
            }
        }

		/// <summary>
		/// Builds a fresh Document on each get using _configuration, so it should be read after
		/// Page_Load has run. The date is parsed back from the label, and the setter writes only
		/// the short date, so the time of day is lost.
		/// </summary>
		public Document DocRec { 
			get {
				Document docRec=new Document(HLuri.NavigateUrl, _configuration);
				docRec.LastDateIndexed = Convert.ToDateTime(LBlastDateIndexed.Text);
                docRec.DontIndex =CBdontIndex.Checked;
				// The session must hold locationRecords, contentRecords and securityRecords. Each
				// selection is matched to a record by name, and if no location name matches,
				// LocationCategory is not assigned here.
				ArrayList locationRecords = (ArrayList)Session["locationRecords"];
				foreach (LocationCategoryRecord rec in locationRecords) {
					if (DDlocations.SelectedValue == rec.Name){
						docRec.LocationCategory = rec;
                    }
				}

                ArrayList contentRecords = (ArrayList)Session["contentRecords"];
                foreach (ContentCategoryRecord rec in contentRecords)
                {
                    // Every selected content item whose value equals a record name adds that
                    // record, so several selections give several categories.
                    foreach (ListItem item in this.LBcontent.Items){
                        if (item.Selected && item.Value == rec.Name){
                            docRec.ContentCategories.Add(rec);
                        }
                    }
                }

                Zallavio.SearchEngine.Utils.SecurityGroupRecordList securityRecords = (Zallavio.SearchEngine.Utils.SecurityGroupRecordList)Session["securityRecords"];
                foreach (SecurityGroupRecord rec in securityRecords)
                {
                    foreach (ListItem item in this.LBsecurity.Items)
                    {
                        if (item.Selected && item.Value == rec.Name)
                        {
                            ((ArrayList)docRec.SecurityGroups).Add(rec);
                        }
                    }
                }
                        
				return docRec;
			}
			set {
				Document docRec = value;
				HLuri.Target="pageViewer";
				HLuri.NavigateUrl = docRec.Uri.AbsoluteUri;
				HLuri.Text = docRec.Uri.AbsoluteUri;
				int removeTo=0;
				if((removeTo = HLuri.Text.IndexOf(Session["directory"].ToString())) > -1){ //directory variable is set in ManageURIList
					HLuri.Text = "..." + HLuri.Text.Remove(0, removeTo+Session["directory"].ToString().Length);
				}else if ((removeTo = HLuri.Text.IndexOf("/")) > -1){
					HLuri.Text = "..." + HLuri.Text.Substring(HLuri.Text.LastIndexOf("/"));
				}
				LBlastDateIndexed.Text = docRec.LastDateIndexed.ToShortDateString();
                CBdontIndex.Checked= docRec.DontIndex;
				DDlocations.SelectedValue = docRec.LocationCategory.Name;
                // The content and security list boxes take the Document itself and set their own
                // selections.
                this.LBcontent.DocRec = docRec;
                this.LBsecurity.DocRec = docRec;
			}
		}

		/// <summary>
		/// Reads a fresh Configuration from the session's index directory on every load, and
		/// DocRec's getter uses it when building Documents.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e) {
			this._configuration = new Configuration();
            ConfigurationManager configurationManager = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
            configurationManager.RetrieveConfiguration(_configuration);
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
