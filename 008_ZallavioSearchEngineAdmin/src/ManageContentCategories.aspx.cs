/*
 * Admin page for listing, adding, renaming and removing content categories. The first load reads
 * the categories, sorts their names, and stores both the data access object and the name list in
 * session. Each button handler takes them back from session, opens the store, applies its change,
 * updates and re-sorts the list, and rebinds the list box. The 'default' category is never removed
 * or renamed, and removal goes through DocumentIndex so that a category still assigned to
 * documents is kept.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.DataAccess;

namespace Zallavio.SearchEngine.Admin {
	public class ManageContentCategories : AdminWebPage {
		protected System.Web.UI.WebControls.TextBox TBNewCategory;
		protected System.Web.UI.WebControls.ListBox LBContentCategories;
		protected System.Web.UI.WebControls.Button BAddCategory;
		protected System.Web.UI.WebControls.Button BRemoveCategory;
		protected System.Web.UI.WebControls.Button BEditCategory;
		protected System.Web.UI.WebControls.Label LMessage;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.Label Label1;
		/// <summary>
		/// Rebuilt empty on each request; the handlers replace it with the session copy, which is
		/// the list kept between postbacks.
		/// </summary>
		private System.Collections.ArrayList contentNames=new System.Collections.ArrayList();
		protected System.Web.UI.WebControls.PlaceHolder HelpPH;
		protected Zallavio.SearchEngine.Admin.CategoryAutoSet CategoryAutoSet1;

		protected void Page_Load(object sender, System.EventArgs e) {		
			Setup();

			HelpPopUp help = new HelpPopUp();
			help.HelpText = "The name of a content category.  Documents can be assigned to multiple content categories, and users can search within content categories.";
			HelpPH.Controls.Add(help);
			
			CategoryAutoSet1.Configuration = this.Configuration;
			CategoryAutoSet1.Type = CategoryAutoSet.CategoryType.Content;
			// Enabled only for a non-null, non-empty event handler assembly path.
			CategoryAutoSet1.ButtonEnabled = this.Configuration.EventHandlerAssemblyPath != null && this.Configuration.EventHandlerAssemblyPath.Length > 0;

			// Runs only on the first request; postbacks work from the session objects stored here.
			if (!IsPostBack){
				Session["dataAccess"]=DataAccess;
				DataAccess.Open();
				
				ArrayList contents = dataAccess.GetContentCategories();
				// ContentSorter orders the records by Name, matching the plain string Sort used
				// after later additions and renames.
				contents.Sort(new ContentSorter());
				foreach (ContentCategoryRecord contentCategory in contents){
					contentNames.Add(contentCategory.Name);
				}
				
				Session["contentNames"]=contentNames;	

				LBContentCategories.DataSource=contentNames;
				LBContentCategories.DataBind();
				DataAccess.Close();
			}
		}

		/// <summary>
		/// Comparer to sort Content names.
		/// </summary>
		private class ContentSorter : IComparer  {
			/// <summary>
			/// Both arguments must be ContentCategoryRecord, or the casts throw during Sort.
			/// </summary>
			public int Compare(object a , object b) {
				return ((ContentCategoryRecord)a).Name.CompareTo(((ContentCategoryRecord) b).Name);
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e) {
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
		private void InitializeComponent() {    
		}
		#endregion

		/// <summary>
		/// Adds the category typed in the text box and saves it.
		/// </summary>
		protected void BAddCategory_Click(object sender, System.EventArgs e) {
			// An empty text box leaves the store, the list and the message unchanged.
			bool dupeName=false;
			LMessage.Text="";
			dataAccess = (XmlDataAccess)Session["dataAccess"];
			//add the text box's category and save
			if (TBNewCategory.Text != ""){
				contentNames= (ArrayList)Session["contentNames"];

				// Exact, case-sensitive match against the session list, so 'News' and 'news' count
				// as different names.
				foreach(string name in contentNames){
					if (name == TBNewCategory.Text){
						dupeName=true;
					}
				}
				dataAccess.Open();
				if (!dupeName){
					dataAccess.AddContent(ContentCategoryRecord.CreateContentCategoryRecord(TBNewCategory.Text));
					contentNames.Add(TBNewCategory.Text);
					// Re-sorted so the list stays alphabetical after the new name is appended.
					contentNames.Sort();
					Session["contentNames"]=contentNames;
					LBContentCategories.DataSource=contentNames;
					LBContentCategories.DataBind();
				}
				else LMessage.Text = "The new category duplicates one already saved in the database, and has not been added.";
				dataAccess.Close();	
				TBNewCategory.Text="";
			}
		}
		
		/// <summary>
		/// Removes the selected categories, but only if they are not assigned to any documents.
		/// </summary>
		protected void BRemoveCategory_Click(object sender, System.EventArgs e) {			
			// Created before the try so that the finally block can close it whatever happens.
			DocumentIndex index = new DocumentIndex(Configuration);
			try{
				//setup
				LMessage.Text="";
				ArrayList itemsToRemove = new ArrayList();
				System.Text.StringBuilder usedOnes = new System.Text.StringBuilder();
				int i;
				ListItem item;
				bool defaultWasSelected=false;
				dataAccess=(XmlDataAccess) Session["dataAccess"];
				contentNames = (ArrayList)Session["contentNames"];

				// SelectedItem and SelectedIndex give the first selected row; the loop below walks
				// the rows after it to collect the rest of a multi-selection.
				if (LBContentCategories.SelectedItem!=null){
					dataAccess.Open();

					//add selected items to itemsToRemove
					i=LBContentCategories.SelectedIndex;
					item = LBContentCategories.SelectedItem;
					
					// 'default' is never queued for removal; it only sets the flag for the notice.
					if (item.Value != "default" ) {
						itemsToRemove.Add(item);		
					} else {
						defaultWasSelected=true;
					}
					
					while(true){
						i++;
						if (i > LBContentCategories.Items.Count-1 ) break;
						item = LBContentCategories.Items[i];
						if (item.Selected){
							if (item.Value!="default"){
								itemsToRemove.Add(item);
							}else{
								defaultWasSelected=true;
							}
						}
					} 
					
					//check to see if 'Default' was selected
					if (defaultWasSelected) LMessage.Text = "The 'Default' category can't be removed. ";

					//do thhe removing
					foreach (ListItem itemToRemove in itemsToRemove){
						
						// Only categories that no indexed document uses are removed, from the
						// index and from the session list; the others are collected for the
						// message.
						if (!index.IsContentUsed(itemToRemove.Value)){
							//remove content from database
							index.RemoveContent(itemToRemove.Value,false);
				
							//remove item from the ArrayList containing all Content names.
							int nameIndex = -1;
							// The name must be present in the session list, because RemoveAt needs
							// a non-negative index.
							for (int j=0; j<contentNames.Count; j++){
								if ((string)contentNames[j]==itemToRemove.Value) nameIndex = j;
							}
							contentNames.RemoveAt(nameIndex);
						}
						else{
							//attach to the message letting user know that some contents couldn't be removed.
							usedOnes.Append(itemToRemove.Value);usedOnes.Append(",");
						}
				
					}//end foreach (ListItem itemToRemove in itemsToRemove)
					
					// Substring drops the trailing comma, so 'A,B,' becomes 'A,B'; += appends it
					// after any 'Default' notice.
					if (usedOnes.Length>0)
						LMessage.Text+="The content categories: " + usedOnes.ToString().Substring(0,usedOnes.Length-1) + " can only be removed after removing the documents assigned to them (from the Manage Indexed Documents page).";
			
					dataAccess.Close();	
				}else{
					LMessage.Text="First select a category please.";
				}//end if item != null
				
				
				// Rebinding runs even when nothing was selected, so the list always shows the
				// session copy.
				Session["contentNames"]=contentNames;
				LBContentCategories.DataSource=contentNames;
				LBContentCategories.DataBind();
				TBNewCategory.Text="";
			} finally {
				// Closes in every case, including after the explicit Close above.
				dataAccess.Close();
				index.Close();
			}
		}

		/// <summary>
		/// Renames the selected category to the name in the text box.
		/// </summary>
		protected void BEditCategory_Click(object sender, System.EventArgs e) {			
			LMessage.Text="";
			if (LBContentCategories.SelectedItem!=null){
				string str = LBContentCategories.SelectedItem.Value;
				dataAccess= (XmlDataAccess) Session["dataAccess"];
				contentNames= (ArrayList)Session["contentNames"];
				bool updated = false;
				// Renames only when the row is not 'default' and text was typed. Empty text on
				// another row does nothing except rebind and clear the box.
				if (str != "default" && TBNewCategory.Text != ""){
					
					dataAccess.Open();
					ContentCategoryRecord ccr = dataAccess.GetContentCategoryRecord(str);

					ccr.Name = TBNewCategory.Text;
					// A false result means the store refused the update; the message below reports
					// this as a name already in use.
					updated = dataAccess.UpdateContentCategory(ccr);

					dataAccess.Close();	
					
					if (updated){
						int index = -1;
						for (int i=0; i<contentNames.Count; i++){
							// Replaces the old name with the new one and re-sorts; if the old name
							// is not found, nothing is added.
							if (contentNames[i].ToString()==str) index = i;
						}
						if (index > -1){
							contentNames.RemoveAt(index);
							contentNames.Add(TBNewCategory.Text);
						}
						contentNames.Sort();
						Session["contentNames"]=contentNames;
					}else{
						LMessage.Text = "The edited category name is already in the database, therefore it wasn't saved" ;
					}	
					dataAccess.Close();	

				}else if (str == "default"){
					LMessage.Text = "The 'Default' category can't be edited";
				}

				// Rebinds on every path that has a selection, so a refused update still redraws
				// the current list.
				LBContentCategories.DataSource=contentNames;
				LBContentCategories.DataBind();
				TBNewCategory.Text="";
					
			}else{
				LMessage.Text = "Select a content category you wish to edit first please.";
			}
		}
		
		private void BGoBack_Click(object sender, System.EventArgs e) {
			Response.Redirect("default.aspx");
		}
	}
}
