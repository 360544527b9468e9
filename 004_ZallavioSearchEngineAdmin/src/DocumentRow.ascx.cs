/*
 * Shows and edits one indexed document as a row: a link to its URI, the last indexed date, a
 * do-not-index flag, a location, content categories and security groups. List contents come in
 * through the write-only LocationNames, ContentNames and SecurityGroupNames properties. Assigning
 * DocRec fills the controls and selects values in them. Reading DocRec builds a new Document from
 * the controls, matching the selected names against the location, content and security records the
 * page keeps in Session. Page_Load loads the configuration from the index directory held in
 * Session, and every Document the getter creates is built with that configuration.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Documents;
using Zallavio.SearchEngine.Web;
using Zallavio.SearchEngine.Utils;

namespace Zallavio.SearchEngine.Admin
{
	public class DocumentRow : System.Web.UI.UserControl
	{		
		protected System.Web.UI.WebControls.HyperLink HLuri;
		protected System.Web.UI.WebControls.Label LBlastDateIndexed;
		protected System.Web.UI.WebControls.CheckBox CBdontIndex;
		protected ContentListBox LBcontent;
		protected System.Web.UI.WebControls.ListBox DDlocations;
		protected SecurityListBox LBsecurity;
		protected System.Web.UI.WebControls.CheckBox CBquickSet;
		protected System.Web.UI.WebControls.CheckBox CBremoveUndo;

        /// <summary>
        /// Creates the index directory path on first use in a session: it takes the admin
        /// default-directory app setting when that is non-empty and ~/IndexDirectory otherwise,
        /// resolved against the current Page. Later reads reuse the Session object, refreshing its
        /// resolver once per control instance.
        /// </summary>
        protected FlexiFilePath IndexDirectory
        {
            get
            {
                if (Session["IndexDirectory"] == null)
                {
                    string indexDirectory = "~/IndexDirectory";
                    if (ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"] != null
                        && ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"].Length > 0)
                    {
                        indexDirectory = ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"];
                    }
                    // Resolving the path needs a Page, so the first read in a session throws if
                    // the control is not on a page.
                    if (Page == null)
                    {
                        throw new InvalidOperationException("Can't obtain index directory as Page is null.");
                    }
                    FlexiFilePath dir = new FlexiFilePath(indexDirectory, Page);
                    Session["IndexDirectory"] = dir;

                }
                else if (!haveUpdatedResolver)
                {
                    //Need to update resolver incase we are now viewing inside an iframe
                    (Session["IndexDirectory"] as FlexiFilePath).UpdateResolver(Page);
                    haveUpdatedResolver = true;
                }
                return Session["IndexDirectory"] as FlexiFilePath;
            }
            set
            {
                Session["IndexDirectory"] = value;
            }
        }

        /// <summary>
        /// Starts false for each new control instance, so UpdateResolver runs at most once per
        /// instance.
        /// </summary>
        bool haveUpdatedResolver = false;

        /// <summary>
        /// True when the remove/undo checkbox is ticked.
        /// </summary>
        public bool isMarkedForDeletion
        {
            get
            {
                return CBremoveUndo.Checked;
            }
        }

        Configuration _configuration;

		/// <summary>
		/// DocRec's getter passes _configuration to each Document it builds, so it depends on this
		/// having run first.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
            _configuration = new Configuration();
			string path = IndexDirectory.AbsoluteFilePath;
            ConfigurationManager ConfigurationManager = new ConfigurationManager(path);
			ConfigurationManager.RetrieveConfiguration(_configuration);
		}

        /// <summary>
        /// Each of these write-only properties only stores the given list as the data source of its
        /// list control.
        /// </summary>
        public System.Collections.ArrayList LocationNames
        {
            set
            {
                DDlocations.DataSource = value;
            }
        }

		public System.Collections.ArrayList ContentNames
		{
			set
			{
				LBcontent.DataSource = value;
			}
		}

        public System.Collections.ArrayList SecurityGroupNames
		{
			set
			{
				LBsecurity.DataSource = value;
			}
		}


        /// <summary>
        /// Gets a  document record with information entered in fields.
        /// </summary>
		public Document DocRec
		{
			get
			{ 
				// The URI comes from NavigateUrl, which the setter sets to the full absolute URI,
				// not from the shortened display text.
				Document rec = new Document(HLuri.NavigateUrl, _configuration);
								
				// The exact date travels through ViewState because the label shows only the short
				// date; the unboxing cast throws if the setter never stored a value.
				rec.LastDateIndexed = (DateTime)ViewState["LastDateIndexed"];
				rec.DontIndex = CBdontIndex.Checked;				
				
                //locations
				ArrayList tempLocations = (ArrayList)Session["locationRecords"];
				// The Session record whose name equals the selected location is used; if several
				// match, the last one wins, and if none match LocationCategory is not assigned
				// here.
				foreach(LocationCategoryRecord locationRecord in tempLocations)
				{
					if(DDlocations.SelectedValue == locationRecord.Name)
					{
						rec.LocationCategory = locationRecord;
					}
				}

                //content
                ArrayList tempContent =  (ArrayList)Session["contentRecords"];
                // Each selected content item adds the record with the same name; the nested loops
                // add a record once for every selected item whose value matches it.
                foreach (ContentCategoryRecord contentRecord in tempContent) {
                    foreach (System.Web.UI.WebControls.ListItem item in LBcontent.Items) {
                        if (item.Selected && item.Value == contentRecord.Name) {
                            rec.ContentCategories.Add(contentRecord);
                        }
                    }
                }

                //security																	
                SecurityGroupRecordList tempSecurity = (SecurityGroupRecordList)Session["securityRecords"];
                // Security groups are matched the same way as content categories, by name against
                // the selected items.
                foreach(SecurityGroupRecord securityRecord in tempSecurity)
                {
                    foreach (System.Web.UI.WebControls.ListItem item in LBsecurity.Items)
                    {
                        if (item.Selected && item.Value == securityRecord.Name)
                        {
                            rec.SecurityGroups.Add(securityRecord);
                        }
                    }
                }
                return rec;
			}

			set
			{
				Document rec = value;					
                // The link opens in the frame named pageViewer.
                HLuri.Target = "pageViewer";
                HLuri.NavigateUrl = rec.Uri.AbsoluteUri; HLuri.Text = rec.Uri.AbsoluteUri;
				int start = 0;
				if( (start = HLuri.Text.IndexOf(Session["directory"].ToString() ) ) > -1 )
					HLuri.Text = "..." + HLuri.Text.Remove(0, start + Session["directory"].ToString().Length);
				else if(HLuri.Text.IndexOf("/") > -1)
					HLuri.Text = "..." + HLuri.Text.Substring(HLuri.Text.LastIndexOf("/") );
				
				LBlastDateIndexed.Text = rec.LastDateIndexed.ToShortDateString();
				// Kept in ViewState so the getter can rebuild the exact DateTime on postback.
				ViewState["LastDateIndexed"] = rec.LastDateIndexed;
				CBdontIndex.Checked = rec.DontIndex;
				
                // The record's location category is required here, and its name selects the list
                // entry.
                DDlocations.SelectedValue = rec.LocationCategory.Name;

                // The content and security list boxes receive the whole record.
                LBcontent.DocRec = rec;

                LBsecurity.DocRec = rec;
			}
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
