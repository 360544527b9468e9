/*
 * Admin page that lists location categories and lets an operator add, rename or delete them. On
 * the first request Page_Load reads the categories, turns each into a display string of name and
 * root, and keeps that list in session state together with the data access object. Every button
 * handler restores both from the session, changes the store and the list, and rebinds the list
 * box. GetCategoryNameFromValue recovers a category name from a list box item. Edit and remove
 * refuse the 'default' category, which is shown without a root.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Zallavio.SearchEngine.DataAccess;

namespace Zallavio.SearchEngine.Admin
{
	public class ManageLocationCategories : AdminWebPage
	{
#region Controls
		
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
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
		protected System.Web.UI.WebControls.PlaceHolder Help1PH;
		protected System.Web.UI.WebControls.PlaceHolder Help2PH;
		/// <summary>
		/// Set up on every request, not only the first, with this page's configuration and the
		/// location category type.
		/// </summary>
		protected CategoryAutoSet CategoryAutoSet1;
#endregion

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Setup comes from AdminWebPage and runs before Configuration or DataAccess are used
			// below.
			Setup();

			Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp hp = new Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp();

			hp.HelpText = "The name of a location category.  Documents can be assigned to one location.";
			
			Help1PH.Controls.Add(hp);

			Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp hp2 = new Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp();

			hp2.HelpText = "When a document is added to the index it is automatically assigned to a location category with the longest matching <i>root</i>.  <br>Eg. if location1 has a root 'http://host/d1/d2' and location2 has a root 'http://host/d1' and a document is added with URL 'http://host/d1/d2/index.html' then it will be assigned to location1. If a document with URL 'http://host/d1/1.html' is added, it will be assigned to location2. "; 
			
			Help2PH.Controls.Add(hp2);

			CategoryAutoSet1.Configuration = Configuration;
			CategoryAutoSet1.Type = Zallavio.SearchEngine.Admin.CategoryAutoSet.CategoryType.Location;

			// Only the first request builds the list. On postbacks the handlers take it from the
			// session instead, because this field starts empty on each new page instance.
			if (!this.IsPostBack)
			{
				Session["dataAccess"] = DataAccess;
				
				DataAccess.Open();
				ArrayList lcs = DataAccess.GetLocationCategories();
				
				// LocationSorter sets the first order only; adds and edits re-sort with the
				// default string order.
				lcs.Sort(new LocationSorter());

				
				foreach(LocationCategoryRecord lc in lcs)
				{
					if(lc.Name!="default")
					{
						locationNameRoot.Add(lc.Name + " -> " + lc.Root);
					}
					else
					{
						locationNameRoot.Add(lc.Name);
					}
				}

				Session["locationNameRoot"] = locationNameRoot;
				LBUri.DataSource = locationNameRoot;
				LBUri.DataBind();
				DataAccess.Close();
			}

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
		/// Display strings in the same order as the LBUri items, so an item index is also an index
		/// here.
		/// </summary>
		private ArrayList locationNameRoot = new ArrayList();
		
		
		/// <summary>
		/// Adds a category only when the name box is not empty and no stored category has exactly
		/// that name (case-sensitive). It then appends the display string and re-sorts. Both boxes
		/// are cleared whether or not the category was added.
		/// </summary>
		protected void BAddLocation_Click(object sender, System.EventArgs e)
		{

			dataAccess = (XmlDataAccess)Session["dataAccess"];
			locationNameRoot = (ArrayList)Session["locationNameRoot"];

			LMessage.Text = "";

			if(TBLocationName.Text != "")
			{
				DataAccess.Open();
				bool isInDB;
				System.Collections.ArrayList lcs = dataAccess.GetLocationCategories();

				isInDB = false;
				foreach(Zallavio.SearchEngine.DataAccess.LocationCategoryRecord lc in lcs)
				{
					if(lc.Name == TBLocationName.Text)
					{
						isInDB = true;
					}
				}

				if(!isInDB)
				{						
					LocationCategoryRecord lcr = LocationCategoryRecord.CreateLocationCategoryRecord(TBLocationName.Text,TBLocationRoot.Text);
				
					dataAccess.AddLocation(lcr);

					locationNameRoot.Add(TBLocationName.Text + " -> " + TBLocationRoot.Text);
					locationNameRoot.Sort();
					LBUri.DataSource = locationNameRoot;
					LBUri.DataBind();

				}
				else
				{
					LMessage.Text = "The new location already exists in the database, and has not been added.";
				}

				dataAccess.Close();
				TBLocationName.Text = "";
				TBLocationRoot.Text = "";
                DataAccess.Close();
			}
		
		}

		/// <summary>
		/// Collects every selected item as a name-to-index pair, leaving out 'default', and passes
		/// them to RemoveSelectedLocations. The list is saved to the session and rebound in every
		/// case.
		/// </summary>
		protected void BRemoveLocation_Click(object sender, System.EventArgs e)
		{
			int i;
			String name;
			ListItem tempItem;
			System.Collections.Hashtable locAndIndexesToBeRemoved = new System.Collections.Hashtable();
			bool removedDefault = false;
			LMessage.Text = "";

			dataAccess = (Zallavio.SearchEngine.DataAccess.XmlDataAccess)Session["dataAccess"];
			locationNameRoot = (ArrayList)Session["locationNameRoot"];

			DataAccess.Open();
			if(LBUri.SelectedItem != null)
			{

				// SelectedIndex is the first selected item, so the loop below only walks forward
				// from it and checks each later item's Selected flag.
				i = LBUri.SelectedIndex;
						
				name = GetCategoryNameFromValue(LBUri.SelectedItem.Value);

				if(name != "default")
				{
					locAndIndexesToBeRemoved.Add(name, i);
				}
				else
				{
					removedDefault = true;
				} 

				// With five items and the first selection at 1, i takes the values 2, 3 and 4, and
				// the loop stops once i reaches Count-1.
				do
				{
					i++;
					if(i<LBUri.Items.Count)
					{	
						tempItem = LBUri.Items[i];
						
						name = GetCategoryNameFromValue(tempItem.Value);
						if(tempItem.Selected == true)
						{
							if(name != "default")
							{
								locAndIndexesToBeRemoved.Add(name, i);
							}
							else
							{
								removedDefault = true;
							}
						}
										
					}
				}while(i<LBUri.Items.Count-1);

				RemoveSelectedLocations(locAndIndexesToBeRemoved);
				if(removedDefault)
				{
					LMessage.Text += "The 'Default' location can't be removed";
				}

			}
			else
			{
				LMessage.Text = "Please, select a location first.";
			}

			Session["locationNameRoot"] = locationNameRoot;

			dataAccess.Close();
			LBUri.DataSource = locationNameRoot;
			LBUri.DataBind();

			TBLocationName.Text = "";
			TBLocationRoot.Text = "";
		}

		/// <summary>
		/// Deletes only the categories that the document index reports as unused. The names of used
		/// ones are gathered into one message. The list positions of deleted ones are then removed
		/// from locationNameRoot.
		/// </summary>
		private void RemoveSelectedLocations(System.Collections.Hashtable locAndIndexesToBeRemoved)
		{
			System.Text.StringBuilder errorString = new System.Text.StringBuilder();
			System.Collections.ArrayList actualRemovedLocations = new System.Collections.ArrayList();
			Zallavio.SearchEngine.Index.DocumentIndex di = new Zallavio.SearchEngine.Index.DocumentIndex(this.Configuration);
	        
			try{
                DataAccess.Open();
            
                foreach(string loc in locAndIndexesToBeRemoved.Keys )
				{	
					if(!di.IsLocationUsed(loc))
					{
						di.RemoveLocation(loc,false);
						actualRemovedLocations.Add(locAndIndexesToBeRemoved[loc]);
					}
					else
					{
						errorString.Append(loc);
						errorString.Append(",");
					}				
				}
				// Ascending order lets the reverse loop remove from the highest position down. For
				// example, removing 1 and 3 from [a,b,c,d,e] takes out d first and then b; in the
				// other order d would already have shifted to 2.
				actualRemovedLocations.Sort();

				//go from the highest index to the lowest, so that the lower indexes remain
				//the same as before
				for(int i=actualRemovedLocations.Count-1;i>=0;i--)
				{
					locationNameRoot.RemoveAt(Convert.ToInt32(actualRemovedLocations[i]));
				}

				// Each name was followed by a comma, so Substring drops the last one: 'x,y,'
				// becomes 'x,y'.
				if(errorString.Length>0)
				{
					LMessage.Text+= "The location category(s): '" + errorString.ToString().Substring(0,errorString.Length-1) + "' can only be removed after documents assigned to them are reassigned.";
				}
			}finally{DataAccess.Close();di.Close();}

		}

		private string GetCategoryNameFromValue(string itemValue)
		{
			if(itemValue.IndexOf(" ->") >-1)
			{
				return itemValue.Substring(0,itemValue.IndexOf(" ->"));
			}
			else
			{
				return itemValue;
			}
		}

		private void BGoBack_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("default.aspx");
		}

		/// <summary>
		/// Renames and re-roots the selected category from the two boxes. It needs a selection
		/// other than 'default' and a non-empty name. When the store accepts the change, the old
		/// display string is replaced and the list re-sorted. Whenever an item was selected, the
		/// boxes and the selection are cleared.
		/// </summary>
		protected void BEditLocation_Click(object sender, System.EventArgs e)
		{
			LMessage.Text = "";
			string selValue = "";
			
			bool isInDB = false;

			if(LBUri.SelectedItem != null)
			{
				if(LBUri.SelectedItem.Value != "default" && TBLocationName.Text != "")
				{
					selValue = LBUri.SelectedItem.Value;
					
					dataAccess = (Zallavio.SearchEngine.DataAccess.XmlDataAccess)Session["dataAccess"];
					locationNameRoot = (ArrayList)Session["locationNameRoot"];

					DataAccess.Open();

					// The record is fetched by the selected item's name before its fields are
					// overwritten with the typed values.
					LocationCategoryRecord lcr = DataAccess.GetLocationCategoryRecord(GetCategoryNameFromValue(selValue));

					lcr.Name = TBLocationName.Text;
					lcr.Root = TBLocationRoot.Text;

					// A false result is reported as a name clash, and the list stays as it was.
					isInDB = DataAccess.UpdateLocationCategory(lcr);
					if(isInDB)
					{
						int toBeRemoved = -1;
						// Looks for the entry equal to the selected display string. If more than
						// one matched, the last one would be replaced.
						for(int j = 0; j < locationNameRoot.Count; j ++)
						{
							if(locationNameRoot[j].ToString() == selValue)
							{
								toBeRemoved = j;
							}
						}

						if(toBeRemoved > -1)
						{
							locationNameRoot.RemoveAt(toBeRemoved);
							locationNameRoot.Add(TBLocationName.Text + " -> " + TBLocationRoot.Text);
						}
						locationNameRoot.Sort();
						Session["locationNameRoot"] = locationNameRoot;
						LBUri.DataSource = locationNameRoot;
						LBUri.DataBind();
					}
					else
					{
						LMessage.Text = "The edited location name is already in the database, therefore it wasn't saved";
					}
					DataAccess.Close();
				}
				else if(LBUri.SelectedItem.Value == "default")
				{
					LMessage.Text = "The 'Default' location can't be edited";
				}
				TBLocationName.Text = "";
				TBLocationRoot.Text = "";
				LBUri.SelectedIndex = -1;

			}
			else
			{
				LMessage.Text = "Select a location category you wish to edit first please.";
			}

		}


	}
}
