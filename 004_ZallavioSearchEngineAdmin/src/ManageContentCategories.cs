/*
 * Lists, adds, renames and removes content categories. The first GET loads category records from
 * DataAccess, sorts them by name, and keeps both the data access object and the name list in the
 * session. Each button handler reads them back from the session, updates the store, edits the
 * cached name list and rebinds the list box from it. Removal goes through a DocumentIndex and
 * refuses categories that documents still use. "default" can be neither removed nor edited.
 * CategoryAutoSet1 is configured on every load, with its button enabled only when an event handler
 * assembly path is set.
 */
namespace Zallavio.SearchEngine.Admin
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;

	using System.Web.SessionState;

	using Zallavio.SearchEngine;
	using Zallavio.SearchEngine.Index;
	using Zallavio.SearchEngine.DataAccess;
using System.Collections;
using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;

	/// <summary>
	///		Summary description for ManageContentCategories.
	/// </summary>
	public class ManageContentCategories : AdminWebPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.TextBox TBNewCategory;
		protected System.Web.UI.WebControls.ListBox LBContentCategories;
		protected System.Web.UI.WebControls.Button BAddCategory;
		protected System.Web.UI.WebControls.Button BRemoveCategory;
		protected System.Web.UI.WebControls.Button BEditCategory;
		protected System.Web.UI.WebControls.Label LMessage;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.PlaceHolder HelpPH;
		protected CategoryAutoSet CategoryAutoSet1;
		/// <summary>
		/// Fresh on each request; the copy under Session["contentNames"] is what the handlers edit
		/// across postbacks.
		/// </summary>
		ArrayList contentNames=new ArrayList();
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
            this.Setup();

			HelpPopUp hp=new HelpPopUp();
			hp.HelpText="The name of a content category.  Documents can be assigned to multiple content categories, and users can search within content categories.";
			this.HelpPH.Controls.Add(hp);
            CategoryAutoSet1.Configuration=this.Configuration;
            CategoryAutoSet1.Type=CategoryAutoSet.CategoryType.Content;
            CategoryAutoSet1.ButtonEnabled=(this.Configuration.EventHandlerAssemblyPath!=null && this.Configuration.EventHandlerAssemblyPath.Length>0);
            
            if (!this.IsPostBack)
			{
				// The session copy lets the click handlers on later postbacks reuse this object,
				// which they cast to XmlDataAccess.
				this.Session["dataAccess"]=this.DataAccess;
				this.DataAccess.Open();
				ArrayList conts=dataAccess.GetContentCategories();
				// Sorted by record Name through ContentSorter before the names are copied out.
				conts.Sort(new ContentSorter());
				foreach(ContentCategoryRecord cat in conts)
				{
					contentNames.Add(cat.Name);
				}
				Session["contentNames"]=contentNames;
				LBContentCategories.DataSource=contentNames;
				LBContentCategories.DataBind();
				this.DataAccess.Close();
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}

		protected void BAddCategory_Click(object sender, System.EventArgs e)
		{
			bool dup=false;
			LMessage.Text="";
			dataAccess=(XmlDataAccess)Session["dataAccess"];

			if (TBNewCategory.Text != "")
			{
				// The duplicate check is an exact, case-sensitive match against the cached names,
				// not a database lookup.
				contentNames=(ArrayList)Session["contentNames"];
				foreach(string catName in contentNames)
				{
					if (catName==TBNewCategory.Text)
						dup=true;
				}
				dataAccess.Open();
				if (!dup)
				{
					dataAccess.AddContent(ContentCategoryRecord.CreateContentCategoryRecord(TBNewCategory.Text));
					contentNames.Add(TBNewCategory.Text);
					// The list is re-sorted after adding, so the new name takes its place in
					// alphabetical order.
					contentNames.Sort();
					Session["contentNames"]=contentNames;
					LBContentCategories.DataSource=contentNames;
					LBContentCategories.DataBind();
				}
				else
				{
					LMessage.Text="The new category duplicates one already saved in the database, and has not been added.";
				}
				dataAccess.Close();
				// The text box is cleared whether the name was added or rejected; empty input does
				// nothing.
				TBNewCategory.Text="";
			}
		}

		protected void BRemoveCategory_Click(object sender, System.EventArgs e)
		{
            // Set when the selection includes "default", which is reported instead of removed.
            bool defaultWell=false;
            DocumentIndex im = new DocumentIndex(this.Configuration);
            try
            {
                LMessage.Text = "";
                ArrayList deleted = new ArrayList();
                System.Text.StringBuilder undeletable = new System.Text.StringBuilder();

                dataAccess = (XmlDataAccess)Session["dataAccess"];

                contentNames = (ArrayList)Session["contentNames"];

                if (LBContentCategories.SelectedItem != null)
                {
                    dataAccess.Open();

                    // SelectedIndex is the first selected item, and the loop scans the items after
                    // it for more selections; for example, with items 1 and 3 selected it starts
                    // at 1 and then checks 2 and 3.
                    int i = LBContentCategories.SelectedIndex;
                    ListItem it = LBContentCategories.SelectedItem;
                    if (it.Value != "default")
                        deleted.Add(it);
                    else
                        defaultWell = true;
                    while (i < LBContentCategories.Items.Count - 1)
                    {
                        i++;
                        it = LBContentCategories.Items[i];
                        if (it.Selected)
                        {
                            if (it.Value != "default")
                                deleted.Add(it);
                            else
                                defaultWell = true;
                        }
                    }

                    if (defaultWell)
                    {
                        LMessage.Text += "The 'Default' category can't be removed. ";
                    }

                    foreach (ListItem content in deleted)
                    {
                        // Only categories that no document uses are removed; the rest are
                        // collected for the message.
                        if (!im.IsContentUsed(content.Value))
                        {
                            im.RemoveContent(content.Value, false);
                            int priorIndex = -1;
                            // Finds the position of the last matching name in the cached list so
                            // it can be removed there.
                            for (int j = 0; j < contentNames.Count; j++)
                            {
                                if ((string)contentNames[j] == content.Value)
                                    priorIndex = j;
                            }
                            contentNames.RemoveAt(priorIndex);
                        }
                        else
                        {
                            undeletable.Append(content.Value);
                            undeletable.Append(",");
                        }
                    }
                    if (undeletable.Length > 0)
                    {
                        // Substring drops the trailing comma, turning "news,blog," into
                        // "news,blog".
                        LMessage.Text += "The content categories: " + undeletable.ToString().Substring(0, undeletable.Length - 1) + " can only be removed after removing the documents assigned to them (from the Manage Indexed Documents page).";
                    }

                    dataAccess.Close();
                }
                else
                {
                    LMessage.Text += "First select a category please.";
                }
                // Rebinding from the cached list happens whether or not anything was selected or
                // removed.
                Session["contentNames"] = contentNames;
                this.LBContentCategories.DataSource = contentNames;
                LBContentCategories.DataBind();
                TBNewCategory.Text = "";
            }
            finally {
                // The finally block closes both stores even if removal throws.
                dataAccess.Close();
                im.Close();
            }
		}


		protected void BEditCategory_Click(object sender, System.EventArgs e)
		{
			LMessage.Text="";
			if (LBContentCategories.SelectedItem != null)
			{
				string category=LBContentCategories.SelectedItem.Value;
				dataAccess=(XmlDataAccess)Session["dataAccess"];
				contentNames=(ArrayList)Session["contentNames"];
				bool updated=false;
				// A rename needs a non-default selection and a non-empty new name; any other case
				// only rebinds the list.
				if (category != "default" && TBNewCategory.Text != "")
				{
					dataAccess.Open();
					ContentCategoryRecord cat=dataAccess.GetContentCategoryRecord(category);
					cat.Name=TBNewCategory.Text;
					// A false result is reported to the user as a name clash with an existing
					// category.
					updated=dataAccess.UpdateContentCategory(cat);
					dataAccess.Close();
					if (updated)
					{
						int priorIndex=-1;
						for (int j=0; j<contentNames.Count;j++)
						{
							if (contentNames[j].ToString()==category)
								priorIndex=j;
						}
						// Swaps the old name for the new one in the cache, and the sort below
						// moves it into order.
						if(priorIndex>-1)
						{
							contentNames.RemoveAt(priorIndex);
							contentNames.Add(TBNewCategory.Text);
						}
						contentNames.Sort();
						Session["contentNames"]=contentNames;
					}
					else
					{
						LMessage.Text="The edited category name is already in the database, therefore it wasn't saved";
					}
					dataAccess.Close();
				}
				else if (category == "default")
				{
					LMessage.Text="The 'Default' category can't be edited";
				}
				LBContentCategories.DataSource=contentNames;
				LBContentCategories.DataBind();
				TBNewCategory.Text="";
			}
			else
			{
				LMessage.Text="Select a content category you wish to edit first please.";
			}
		}

		private void BGoBack_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("default.aspx");
		}

		
		/// <summary>
		/// Used by the initial load to order records by Name; it casts both arguments, so every
		/// element must be a ContentCategoryRecord.
		/// </summary>
		class ContentSorter : IComparer
		{
			
			public int Compare(object a, object b)
			{
				return (((Zallavio.SearchEngine.DataAccess.ContentCategoryRecord)a).Name).CompareTo(((Zallavio.SearchEngine.DataAccess.ContentCategoryRecord)b).Name);
			}

		}
	}
}
