using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Index;

namespace Zallavio.SearchEngine.Admin {
	/// <summary>
	/// Lists, adds, renames and removes location categories. Each list entry shows a category name
	/// with its root, and the list is kept in session between postbacks.
	/// </summary>
	public class ManageLocationCategories : AdminWebPage {
		protected System.Web.UI.WebControls.TextBox TBLocationName;
		protected System.Web.UI.WebControls.TextBox TBLocationRoot;
		protected System.Web.UI.WebControls.Button BAddLocation;
		protected System.Web.UI.WebControls.Button BRemoveLocation;
		protected System.Web.UI.WebControls.ListBox LBUri;
		protected System.Web.UI.WebControls.Label LLocation;
		protected System.Web.UI.WebControls.Label LRoot;
		protected System.Web.UI.WebControls.Button BEditLocation;
		protected System.Web.UI.WebControls.Label LMessage;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		private ArrayList locationNameRoot=new ArrayList();
		protected System.Web.UI.WebControls.PlaceHolder Help1PH;
		protected System.Web.UI.WebControls.PlaceHolder Help2PH;
		protected Zallavio.SearchEngine.Admin.CategoryAutoSet CategoryAutoSet1;
			
		protected void Page_Load(object sender, System.EventArgs e) {			
			Setup();

			HelpPopUp help = new HelpPopUp();
			help.HelpText = "The name of a location category.  Documents can be assigned to one location.";
			Help1PH.Controls.Add(help);
			
			HelpPopUp help2 = new HelpPopUp();
			help2.HelpText = "When a document is added to the index it is automatically assigned to a location category with the longest matching <i>root</i>.  <br>Eg. if location1 has a root 'http://host/d1/d2' and location2 has a root 'http://host/d1' and a document is added with URL 'http://host/d1/d2/index.html' then it will be assigned to location1. If a document with URL 'http://host/d1/1.html' is added, it will be assigned to location2. ";
			Help2PH.Controls.Add(help2);
			
			CategoryAutoSet1.Configuration = this.Configuration;
			CategoryAutoSet1.Type = CategoryAutoSet.CategoryType.Location;	

			if (!IsPostBack){
				Session["dataAccess"]=DataAccess;
				DataAccess.Open();

				ArrayList locations = this.DataAccess.GetLocationCategories();
				locations.Sort(new LocationSorter());
				foreach (LocationCategoryRecord loc in locations){
					// Entries read 'name -> root', except 'default', which shows as its bare name.
					// That is why handlers compare the whole value with 'default' and strip roots
					// with GetCategoryNameFromValue.
					if (loc.Name != "default"){
						locationNameRoot.Add(loc.Name + " -> " + loc.Root);
					}else{
						locationNameRoot.Add(loc.Name);
					}
				}
				
				// The field is recreated per request, so this session copy is the list the
				// handlers edit.
				Session["locationNameRoot"]=locationNameRoot;
				
				LBUri.DataSource=locationNameRoot;
				LBUri.DataBind();
				DataAccess.Close();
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
		/// Adds a new location category (assuming it is not a duplicate).
		/// </summary>
		protected void BAddLocation_Click(object sender, System.EventArgs e) {
			
			dataAccess = (XmlDataAccess)Session["dataAccess"];
			locationNameRoot= (ArrayList)Session["locationNameRoot"];
			LMessage.Text="";
			
			if (TBLocationName.Text != ""){
				DataAccess.Open();

				//has a location with this name been added already?
				bool dupe;
				// Checks names against the data store, not the session list. Only names are
				// compared, so the same root under another name is allowed.
				ArrayList locationCatNames = dataAccess.GetLocationCategories();
				dupe=false;
				foreach (LocationCategoryRecord l in locationCatNames){
					if (l.Name == TBLocationName.Text){
						dupe = true;
					}
				}
					
				//if not a dupe then proceed 
				if (!dupe){
					LocationCategoryRecord loc = LocationCategoryRecord.CreateLocationCategoryRecord(TBLocationName.Text,TBLocationRoot.Text);
					dataAccess.AddLocation(loc);
					// Uses the same display form Page_Load builds, so later edits and removals can
					// match it.
					locationNameRoot.Add(TBLocationName.Text + " -> " + TBLocationRoot.Text);
					locationNameRoot.Sort();
					LBUri.DataSource=locationNameRoot;
					LBUri.DataBind();
				}
				else LMessage.Text = "The new location already exists in the database, and has not been added.";
				
				dataAccess.Close();		
				TBLocationName.Text="";
				TBLocationRoot.Text="";
				DataAccess.Close();
			}
		}

		/// <summary>
		/// Selected location categories can be removeda s long as they are not assigned to documents,
		/// if they are assigned, then the user is required to reassign the document to a different location category before 
		/// attempting to remove that category.
		/// </summary>
		protected void BRemoveLocation_Click(object sender, System.EventArgs e) {
			int i;
			string str;
			ListItem item;

			// Maps each category name to its row index in LBUri.
			System.Collections.Hashtable locAndIndexesToBeRemoved = new Hashtable();
			bool defaultWasSelected=false;
			

			LMessage.Text="";

			dataAccess= (XmlDataAccess) Session["dataAccess"];
			locationNameRoot = (ArrayList)Session["locationNameRoot"];
			
			DataAccess.Open();

			if (LBUri.SelectedItem!=null){
				//get first index and its value
				i=LBUri.SelectedIndex;
				// SelectedIndex is the first selected row, and the loop walks the rows after it.
				// If that row is the last one, i reaches Items.Count and the loop stops at once.
				str=GetCategoryNameFromValue(LBUri.SelectedItem.Value);
				
				if (str != "default"){
					locAndIndexesToBeRemoved.Add(str,i);
				}else{
					defaultWasSelected=true;
				}

				//find the other selected locations and add then to this hashtable
				//(indexes of selected locations are used to remove from lists after check for ability to remove done)
				do{
					i++;
					if (i >= LBUri.Items.Count){
						break;
					}
					item = LBUri.Items[i];
					str= GetCategoryNameFromValue(item.Value);
					if (item.Selected){
						if ( str != "default"){
							locAndIndexesToBeRemoved.Add(str,i);
						}else{
							defaultWasSelected=true;
						}
					}
				} while(i<LBUri.Items.Count-1);
								
				// Row indexes go along so removed rows can be taken out of locationNameRoot
				// afterwards.
				RemoveSelectedLocations(locAndIndexesToBeRemoved);
				
				// Appended, so it follows any message set by RemoveSelectedLocations.
				if (defaultWasSelected) LMessage.Text += "The 'Default' location can't be removed";

			}else{
				LMessage.Text = "Please, select a location first.";
			}
			
			Session["locationNameRoot"] = locationNameRoot;
			dataAccess.Close();		

			LBUri.DataSource=locationNameRoot;
			LBUri.DataBind();
			TBLocationName.Text="";
			TBLocationRoot.Text="";
		}

		/// <summary>
		/// Removes the selected locations only if they are not used by an indexed document.
		/// </summary>
		/// <param name="locAndIndexesToBeRemoved"></param>
		private void RemoveSelectedLocations(Hashtable locAndIndexesToBeRemoved) {
			System.Text.StringBuilder usedOnes = new System.Text.StringBuilder();
			ArrayList rowIndexesToBeRemoved = new ArrayList();
			DocumentIndex index = new DocumentIndex(this.Configuration);
			
			try{
				this.DataAccess.Open();
				
				foreach (string locName in locAndIndexesToBeRemoved.Keys){
					//check to see if it a location category is assigned to documents
					if (!index.IsLocationUsed(locName)){ //Remove it
						index.RemoveLocation(locName, false);
						rowIndexesToBeRemoved.Add(locAndIndexesToBeRemoved[locName]);
					}else{ //Let user know
						usedOnes.Append(locName);usedOnes.Append(",");
					}
				}
				
				//remove locations with those indexes from the locationNameRoot
				rowIndexesToBeRemoved.Sort();
				// Hashtable order is arbitrary, so indexes are sorted and removed from highest to
				// lowest. Removing row 1 before row 3 would shift row 3 to 2 and remove the wrong
				// entry.
				for (int c=rowIndexesToBeRemoved.Count-1; c>=0; c--){
					// Row indexes equal list positions because LBUri is always bound straight from
					// locationNameRoot.
					locationNameRoot.RemoveAt(Convert.ToInt32(rowIndexesToBeRemoved[c]));
				}	

				//let user know she needs to update or delete documents in these location categories.
				if (usedOnes.Length>0) LMessage.Text+="The location category(s): '" + usedOnes.ToString().Substring(0,usedOnes.Length-1) + "' can only be removed after documents assigned to them are reassigned.";
			} finally{
				this.DataAccess.Close();
				index.Close();
			}				
		}

		/// <summary>
		/// Removes the root of the location selected in the select list.
		/// </summary>
		/// <param name="itemValue">Value of the Selected location from LBUri</param>
		/// <returns>string containing the name of the location category only</returns>
		private string GetCategoryNameFromValue(string itemValue) {
			if (itemValue.IndexOf(" ->") > -1) {
				return itemValue.Substring(0,itemValue.IndexOf(" ->"));
			}
			
			return itemValue;
		}

		private void BGoBack_Click(object sender, System.EventArgs e) {
			Response.Redirect("default.aspx");
		}

		/// <summary>
		/// Edits a selected location and saves the change in the xml file.
		/// </summary>
		protected void BEditLocation_Click(object sender, System.EventArgs e) {
			LMessage.Text="";
			if (LBUri.SelectedItem!=null){
				if (LBUri.SelectedItem.Value!="default" && TBLocationName.Text != ""){
					string str;
					str = LBUri.SelectedItem.Value;
									
					dataAccess= (XmlDataAccess) Session["dataAccess"];
					locationNameRoot = (ArrayList)Session["locationNameRoot"];
					bool updated = false;
					DataAccess.Open();

					// The record is looked up by bare name, but the list entry is matched below by
					// the full 'name -> root' value.
					LocationCategoryRecord lcr = DataAccess.GetLocationCategoryRecord(GetCategoryNameFromValue(str));
					
					lcr.Name = TBLocationName.Text;
					lcr.Root = TBLocationRoot.Text;
					// A false result is reported as a name clash; the list and session change only
					// on success.
					updated = DataAccess.UpdateLocationCategory(lcr);
					if (updated){
						int index = -1;
						for (int i=0; i<locationNameRoot.Count; i++){
							if (locationNameRoot[i].ToString() == str) index = i;
						}
						if (index > -1){
							locationNameRoot.RemoveAt(index);
							locationNameRoot.Add( TBLocationName.Text + " -> " + TBLocationRoot.Text );
						}
						locationNameRoot.Sort();
						Session["locationNameRoot"] = locationNameRoot;
						LBUri.DataSource=locationNameRoot;
						LBUri.DataBind();
					} else {
						LMessage.Text = "The edited location name is already in the database, therefore it wasn't saved" ;
					}
					DataAccess.Close();		
				}else if (LBUri.SelectedItem.Value=="default"){
					LMessage.Text = "The 'Default' location can't be edited";
				}
				
				TBLocationName.Text="";
				TBLocationRoot.Text="";
				// Clears the selection so the next click has to pick a row again.
				LBUri.SelectedIndex=-1;
			}else{
				LMessage.Text = "Select a location category you wish to edit first please.";
			}
		}
	}
}
