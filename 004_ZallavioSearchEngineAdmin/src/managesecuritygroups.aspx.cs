/*
 * Admin page that lists security groups and lets an operator add, rename or delete them. On the
 * first request Page_Load reads the groups, sorts them and builds display strings of name and
 * root. It keeps those strings in session state together with the data access object. Each button
 * handler restores both from the session, updates the store, adjusts the list and rebinds LBUri.
 * Edit and remove refuse the 'default' group, which is listed without a root.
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
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Utils;


namespace Zallavio.SearchEngine.Admin
{
	public class ManageSecurityGroups : AdminWebPage
	{
	
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.PlaceHolder Help1PH;
		protected System.Web.UI.WebControls.Label LSecurity;
		protected System.Web.UI.WebControls.TextBox TBSecurityName;
		protected System.Web.UI.WebControls.PlaceHolder Help2PH;
		protected System.Web.UI.WebControls.Label LRoot;
		protected System.Web.UI.WebControls.TextBox TBSecurityRoot;
		protected System.Web.UI.WebControls.Button BAddSecurity;
		protected System.Web.UI.WebControls.Button BEditSecurity;
		protected System.Web.UI.WebControls.Button BRemoveSecurity;
		protected System.Web.UI.WebControls.Label LMessage;
		protected System.Web.UI.WebControls.ListBox LBUri;
		/// <summary>
		/// Set up on every request with this page's configuration and the security category type,
		/// before the postback check.
		/// </summary>
		protected Zallavio.SearchEngine.Admin.CategoryAutoSet CategoryAutoSet1;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Setup comes from AdminWebPage and runs before Configuration and DataAccess are used
			// further down.
			Setup();

			Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp hp = new Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp();
			hp.HelpText = "The name of a security group.  Documents can be assigned to multiple security groups.";
			
			Help1PH.Controls.Add(hp);

			Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp hp2 = new Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp();

			hp2.HelpText = "When a document is added to the index it is automatically assigned to a security group with the longest matching <i>root</i>.  <br>Eg. if group1 has a root 'http://host/d1/d2' and group2 has a root 'http://host/d1' and a document is added with URL 'http://host/d1/d2/index.html' then it will be assigned to group1. If a document with URL 'http://host/d1/1.html' is added, it will be assigned to group2. "; 
			
			Help2PH.Controls.Add(hp2);

			CategoryAutoSet1.Configuration = Configuration;
			CategoryAutoSet1.Type = Zallavio.SearchEngine.Admin.CategoryAutoSet.CategoryType.Security;	
			
			// The list is read from the store only on the first request. Postback handlers take it
			// from the session, because securityGroupNameRoot is a new empty list on each page
			// instance.
			if (!this.IsPostBack)
			{
				Session["dataAccess"] = DataAccess;
				
				DataAccess.Open();
				SecurityGroupRecordList lcs = DataAccess.GetSecurityGroups();
				
				// SecurityGroupRecordList supplies its own Sort; later adds and edits re-sort the
				// display strings with the default string order.
				lcs.Sort();

				
				foreach(SecurityGroupRecord lc in lcs)
				{
					if(lc.Name!="default")
					{
						securityGroupNameRoot.Add(lc.Name + " -> " + lc.Root);
					}
					else
					{
						securityGroupNameRoot.Add(lc.Name);
					}
				}

				Session["securityGroupNameRoot"] = securityGroupNameRoot;
				LBUri.DataSource = securityGroupNameRoot;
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
		/// Display strings listed in the same order as the LBUri items, so a list box index can be
		/// used directly to remove an entry here.
		/// </summary>
		private ArrayList securityGroupNameRoot = new ArrayList();
		
		
		/// <summary>
		/// Adds a group only if the name box is not empty and no stored group has exactly that
		/// name, using a case-sensitive comparison. The new display string is appended and the list
		/// re-sorted. Both boxes are cleared afterwards either way.
		/// </summary>
		protected void BAddSecurity_Click(object sender, System.EventArgs e)
		{

			dataAccess = (XmlDataAccess)Session["dataAccess"];
			securityGroupNameRoot = (ArrayList)Session["securityGroupNameRoot"];

			LMessage.Text = "";

			if(TBSecurityName.Text != "")
			{
				DataAccess.Open();
				bool isInDB;
				SecurityGroupRecordList lcs = dataAccess.GetSecurityGroups();

				isInDB = false;
				// Checks every record without stopping early; isInDB becomes true if any name
				// matches.
				foreach(SecurityGroupRecord lc in lcs)
				{
					if(lc.Name == TBSecurityName.Text)
					{
						isInDB = true;
					}
				}

				if(!isInDB)
				{						
					SecurityGroupRecord scr = SecurityGroupRecord.CreateSecurityGroupRecord(TBSecurityName.Text,TBSecurityRoot.Text);
				
					dataAccess.AddSecurityGroup(scr);

					securityGroupNameRoot.Add(TBSecurityName.Text + " -> " + TBSecurityRoot.Text);
					securityGroupNameRoot.Sort();
					LBUri.DataSource = securityGroupNameRoot;
					LBUri.DataBind();

				}
				else
				{
					LMessage.Text = "The new security group already exists in the database, and has not been added.";
				}

				dataAccess.Close();
				TBSecurityName.Text = "";
				TBSecurityRoot.Text = "";
                DataAccess.Close();
			}
		
		}

		/// <summary>
		/// Gathers every selected group as a name-to-index pair, flags 'default' instead of
		/// including it, and passes the pairs to RemoveSelectedSecurityGroups. The list is saved
		/// back and rebound afterwards in all cases.
		/// </summary>
		protected void BRemoveSecurity_Click(object sender, System.EventArgs e)
		{
			int i;
			String name;
			ListItem tempItem;
			System.Collections.Hashtable locAndIndexesToBeRemoved = new System.Collections.Hashtable();
			bool removedDefault = false;
			LMessage.Text = "";

			dataAccess = (XmlDataAccess)Session["dataAccess"];
			securityGroupNameRoot = (ArrayList)Session["securityGroupNameRoot"];

			DataAccess.Open();
			if(LBUri.SelectedItem != null)
			{

				// SelectedIndex gives the first selected item, so only later items need their
				// Selected flag checked.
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

				// For six items with the first selection at 2, i takes the values 3, 4 and 5, and
				// the loop ends when i equals Count-1.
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

				RemoveSelectedSecurityGroups(locAndIndexesToBeRemoved);
				if(removedDefault)
				{
					LMessage.Text += "The 'Default' location can't be removed";
				}

			}
			else
			{
				LMessage.Text = "Please, select a location first.";
			}

			Session["securityGroupNameRoot"] = securityGroupNameRoot;

			dataAccess.Close();
			LBUri.DataSource = securityGroupNameRoot;
			LBUri.DataBind();

			TBSecurityName.Text = "";
			TBSecurityRoot.Text = "";
		}

		/// <summary>
		/// Removes a group from the document index only if the index says no document uses it. Used
		/// groups are collected for one message. The list positions of removed groups are then
		/// deleted from securityGroupNameRoot.
		/// </summary>
		private void RemoveSelectedSecurityGroups(System.Collections.Hashtable locAndIndexesToBeRemoved)
		{
			System.Text.StringBuilder errorString = new System.Text.StringBuilder();
			System.Collections.ArrayList actualRemovedLocations = new System.Collections.ArrayList();
			DocumentIndex di  = new DocumentIndex(Configuration);
	        
			try{
                DataAccess.Open();
            
                foreach(string loc in locAndIndexesToBeRemoved.Keys )
				{	
					if(!di.IsSecurityGroupUsed(loc))
					{
						di.RemoveSecurityGroup(loc,false);
						actualRemovedLocations.Add(locAndIndexesToBeRemoved[loc]);
					}
					else
					{
						errorString.Append(loc);
						errorString.Append(",");
					}				
				}
				// Sorting the positions lets the reverse loop delete the highest first. For
				// example, positions 0 and 2 in [a,b,c] delete c and then a, so position 0 is
				// still a when its turn comes.
				actualRemovedLocations.Sort();

				//go from the highest index to the lowest, so that the lower indexes remain
				//the same as before
				for(int i=actualRemovedLocations.Count-1;i>=0;i--)
				{
					securityGroupNameRoot.RemoveAt(Convert.ToInt32(actualRemovedLocations[i]));
				}

				// Every name was appended with a trailing comma, so the Substring cuts the final
				// one: 'g1,g2,' becomes 'g1,g2'.
				if(errorString.Length>0)
				{
					LMessage.Text+= "The security group(s): '" + errorString.ToString().Substring(0,errorString.Length-1) + "' can only be removed after documents assigned to them are reassigned.";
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
		/// Renames and re-roots the selected group from the two boxes. It needs a selection other
		/// than 'default' and a non-empty name. When the store accepts the update, the old display
		/// string is swapped for the new one and the list re-sorted. Whenever something was
		/// selected, the boxes and the selection are cleared.
		/// </summary>
		protected void BEditSecurity_Click(object sender, System.EventArgs e)
		{
			LMessage.Text = "";
			string selValue = "";
			
			bool isInDB = false;

			if(LBUri.SelectedItem != null)
			{
				if(LBUri.SelectedItem.Value != "default" && TBSecurityName.Text != "")
				{
					selValue = LBUri.SelectedItem.Value;
					
					dataAccess = (XmlDataAccess)Session["dataAccess"];
					securityGroupNameRoot = (ArrayList)Session["securityGroupNameRoot"];

					DataAccess.Open();

					// The stored record is found by the name taken from the selected item and then
					// overwritten with the typed name and root.
					SecurityGroupRecord scr = DataAccess.GetSecurityGroupRecord(GetCategoryNameFromValue(selValue));

					scr.Name = TBSecurityName.Text;
					scr.Root = TBSecurityRoot.Text;

					// On false the list is left as it was and a name clash message is shown.
					isInDB = DataAccess.UpdateSecurityGroup(scr);
					if(isInDB)
					{
						int toBeRemoved = -1;
						// Finds the position of the selected display string; if it occurred more
						// than once, the last occurrence is the one replaced.
						for(int j = 0; j < securityGroupNameRoot.Count; j ++)
						{
							if(securityGroupNameRoot[j].ToString() == selValue)
							{
								toBeRemoved = j;
							}
						}

						if(toBeRemoved > -1)
						{
							securityGroupNameRoot.RemoveAt(toBeRemoved);
							securityGroupNameRoot.Add(TBSecurityName.Text + " -> " + TBSecurityRoot.Text);
						}
						securityGroupNameRoot.Sort();
						Session["securityGroupNameRoot"] = securityGroupNameRoot;
						LBUri.DataSource = securityGroupNameRoot;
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
				TBSecurityName.Text = "";
				TBSecurityRoot.Text = "";
				LBUri.SelectedIndex = -1;

			}
			else
			{
				LMessage.Text = "Select a location category you wish to edit first please.";
			}

		}

		



	}
}
