/*
 * Lists, adds, renames and removes security groups, each shown in LBUri as "name -> root" except
 * "default", which shows its bare name. The first load reads and sorts the groups, binds them, and
 * puts the data-access object and the display list in Session. Every button handler takes both
 * back from Session, changes the store, edits the list in place and rebinds it. Removal picks list
 * entries by ListBox position, so the Session list must keep the bound ListBox's order.
 */
namespace Zallavio.SearchEngine.Admin{
	using System;		
	using System.Collections;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;
	using Zallavio.SearchEngine.Utils;
	using Zallavio.SearchEngine.Index;
	using System.Text;
	/// <summary>
	/// Summary description for ManageSecurityGroups.
	/// </summary>
	public class ManageSecurityGroups : AdminWebPage{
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
		protected CategoryAutoSet CategoryAutoSet1;	
		/// <summary>
		/// Display strings bound to LBUri; a new page instance starts with this empty list, so
		/// handlers replace it with the Session copy before use.
		/// </summary>
		ArrayList securityGroupNameRoot = new ArrayList();
		protected void Page_Load(object sender, System.EventArgs e)
		{
			Setup();
			HelpPopUp hp = new HelpPopUp();
			hp.HelpText = "The name of a security group.  Documents can be assigned to multiple security groups.";
			Help1PH.Controls.Add(hp);

            HelpPopUp hp2 = new HelpPopUp();
            hp2.HelpText = "When a document is added to the index it is automatically assigned to a security group with the longest matching <i>root</i>.  <br>Eg. if group1 has a root 'http://host/d1/d2' and group2 has a root 'http://host/d1' and a document is added with URL 'http://host/d1/d2/index.html' then it will be assigned to group1. If a document with URL 'http://host/d1/1.html' is added, it will be assigned to group2. ";
			Help2PH.Controls.Add(hp2);
			CategoryAutoSet1.Configuration = this.Configuration;
			CategoryAutoSet1.Type = CategoryAutoSet.CategoryType.Security;

			if(!IsPostBack)
			{	
				Session["dataAccess"]=DataAccess;
				DataAccess.Open();
				SecurityGroupRecordList sgrl = DataAccess.GetSecurityGroups();
				sgrl.Sort();
				// load securityGroupNameRoot with SecurityGroup names and roots already existing				
				foreach (Zallavio.SearchEngine.DataAccess.SecurityGroupRecord sg in sgrl){
					if (sg.Name != "default")
                        securityGroupNameRoot.Add(sg.Name+" -> "+sg.Root);
					else
						securityGroupNameRoot.Add(sg.Name);
				}
			
				// Kept in Session because the postback handlers need the list as it was bound, and
				// page fields do not carry over between requests.
				Session["securityGroupNameRoot"]=securityGroupNameRoot;
			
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}
		#endregion
		/// <summary>
		/// function to add new security group to the list
		/// </summary>
		protected void BAddSecurity_Click(object sender, System.EventArgs e)
		{
			// Restores the objects Page_Load stored on the first request, so the handler relies on
			// that request having run in the same session.
			dataAccess = (Zallavio.SearchEngine.DataAccess.XmlDataAccess) Session["dataAccess"];
			securityGroupNameRoot = (ArrayList) Session["securityGroupNameRoot"];
			
			LMessage.Text = "";		
			if (TBSecurityName.Text != "") {	
				// first check that the SecurityGroup doesn't exist in the database
				DataAccess.Open();
				bool exists;
				SecurityGroupRecordList securityGroups = dataAccess.GetSecurityGroups();
				exists = false;
				foreach (Zallavio.SearchEngine.DataAccess.SecurityGroupRecord sgr in securityGroups){
					if (sgr.Name == TBSecurityName.Text){
						exists = true;
					}
				}
				
				if (!exists) {
					Zallavio.SearchEngine.DataAccess.SecurityGroupRecord sRec = 
						Zallavio.SearchEngine.DataAccess.SecurityGroupRecord.CreateSecurityGroupRecord(TBSecurityName.Text,TBSecurityRoot.Text);
					dataAccess.AddSecurityGroup(sRec);
					// The list is re-sorted after the append; an empty root still gives an entry
					// such as "g2 -> ".
					securityGroupNameRoot.Add(TBSecurityName.Text+" -> "+TBSecurityRoot.Text);
					securityGroupNameRoot.Sort();
					LBUri.DataSource = securityGroupNameRoot;					
					LBUri.DataBind();
				}
				else {
					LMessage.Text = "The new security group already exists in the database, and has not been added.";
				}
				dataAccess.Close();	
				TBSecurityName.Text = "";
				TBSecurityRoot.Text = "";
				DataAccess.Close();
			}
		}
		
		/// <summary>
		/// function to remove a security group from the list
		/// </summary>
		protected void BRemoveSecurity_Click(object sender, System.EventArgs e)
		{
			int i;
			string catName;
			ListItem item;
			Hashtable hash = new Hashtable();
			bool hasRemovedDefault = false;
			LMessage.Text = "";
			dataAccess = (Zallavio.SearchEngine.DataAccess.XmlDataAccess) Session["dataAccess"];
			securityGroupNameRoot = (ArrayList) Session["securityGroupNameRoot"];
			
			DataAccess.Open();
			// With several items selected, SelectedItem and SelectedIndex refer to the
			// lowest-indexed one, so the scan below only looks further down the list.
			if (LBUri.SelectedItem!=null){
				
				//first can't remove "default" category
				i=LBUri.SelectedIndex;
				catName = GetCategoryNameFromValue(LBUri.SelectedItem.Value);
				if (catName != "default"){
					// The hash maps each group name to its ListBox position, which later picks the
					// Session list entry to remove; default is never added, only flagged.
					hash.Add(catName,i);
				}else hasRemovedDefault = true;

				// look for items beneath the first one in the list of items to delete
				do{
					// With four items and the first selection at index 1, the loop visits indexes
					// 2 and 3 and then stops; if the first selection is the last item, one pass
					// finds i out of range and ends.
					i++;
					if (i<LBUri.Items.Count){
						item = LBUri.Items[i];
						catName = GetCategoryNameFromValue(item.Value);
						if (item.Selected){
							if (catName != "default"){
								hash.Add(catName,i);
							}else hasRemovedDefault = true;
						}
					}
				}while (i < LBUri.Items.Count-1);
				
				RemoveSelectedSecurityGroups(hash);

				//message to user only if they tried to remove "default"
				if (hasRemovedDefault){
					LMessage.Text += "The 'Default' location can't be removed";
				}
			}else LMessage.Text = "Please, select a location first.";
			Session["securityGroupNameRoot"] = securityGroupNameRoot;
			dataAccess.Close();
			LBUri.DataSource = securityGroupNameRoot;					
			LBUri.DataBind();
			TBSecurityName.Text = "";
			TBSecurityRoot.Text = "";
		}
		
		/// <summary>
		/// Removes each named group only if DocumentIndex reports that no document uses it, and
		/// collects the names it skips for one message; the positions of the removed groups are
		/// then dropped from the Session list.
		/// </summary>
		private void RemoveSelectedSecurityGroups(Hashtable groupsAndIndexesToBeRemoved)
		{
			StringBuilder sb = new StringBuilder();
			ArrayList indexes = new ArrayList();
			DocumentIndex d = new DocumentIndex(this.Configuration);
			try{
				DataAccess.Open();
				//loop thru the serurity group names
				foreach (string name in groupsAndIndexesToBeRemoved.Keys){
					//check if security group is used by a document
					if (!d.IsSecurityGroupUsed(name)) {
						//if not, remove it
						d.RemoveSecurityGroup(name,false);
						indexes.Add(groupsAndIndexesToBeRemoved[name]);
					}else{
						sb.Append(name);
						sb.Append(",");
					}
				}
				
				// Positions are removed from highest to lowest so earlier removals do not shift
				// later ones: with positions 1 and 3, removing 1 first would move the target at 3
				// to 2.
				indexes.Sort();
				for (int i=indexes.Count-1;i>=0;i--){
					securityGroupNameRoot.RemoveAt(Convert.ToInt32(indexes[i]));				
				}
				// Substring drops the trailing comma, so skipped groups "a" and "b" give "a,b".
				if (sb.Length > 0)
					LMessage.Text += "The security group(s): '"+ sb.ToString().Substring(0,sb.Length-1) +"' can only be removed after documents assigned to them are reassigned.";
			}finally{
				DataAccess.Close();
				d.Close();
			}
		}

		private string GetCategoryNameFromValue(string itemValue){
			if (itemValue.IndexOf(" ->") > -1)
				return itemValue.Substring(0,itemValue.IndexOf(" ->"));
			else
				return itemValue;
		}
	
		private void BGoBack_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("default.aspx");
		}

		/// <summary>
		/// Renames and re-roots the selected group: the record is looked up by the name part of the
		/// selected entry, its Name and Root are overwritten from the text boxes, and it is saved
		/// with UpdateSecurityGroup, whose false result is reported as a name clash.
		/// </summary>
		protected void BEditSecurity_Click(object sender, System.EventArgs e)
		{
			LMessage.Text = "";
			string selItemValue ="";
			bool ret = false;
			if (LBUri.SelectedItem!=null){
				// When the new name is empty and the item is not default, neither branch runs, and
				// only the text boxes and selection are cleared, with no message.
				if (LBUri.SelectedItem.Value != "default" && TBSecurityName.Text != ""){
					selItemValue = LBUri.SelectedItem.Value;
					dataAccess = (Zallavio.SearchEngine.DataAccess.XmlDataAccess) Session["dataAccess"];
					securityGroupNameRoot = (ArrayList) Session["securityGroupNameRoot"];
					DataAccess.Open();
					Zallavio.SearchEngine.DataAccess.SecurityGroupRecord sr = DataAccess.GetSecurityGroupRecord(GetCategoryNameFromValue(selItemValue));

                    // set name and root
                    sr.Name = TBSecurityName.Text;
					sr.Root = TBSecurityRoot.Text;

					ret = DataAccess.UpdateSecurityGroup(sr);
					if (ret){
						int replaceIndex=-1;
						// Keeps the last entry equal to the selected value; the replacement is
						// appended, and the list is re-sorted, stored and rebound.
						for (int i=0;i<securityGroupNameRoot.Count;i++){
							if (securityGroupNameRoot[i].ToString() == selItemValue)
								replaceIndex = i;
						}
						
						if (replaceIndex>-1){
						securityGroupNameRoot.RemoveAt(replaceIndex);
						securityGroupNameRoot.Add(TBSecurityName.Text+" -> "+TBSecurityRoot.Text);
						}
						securityGroupNameRoot.Sort();
						Session["securityGroupNameRoot"]=securityGroupNameRoot;
						LBUri.DataSource = securityGroupNameRoot;					
						LBUri.DataBind();
					}else{
						LMessage.Text = "The edited location name is already in the database, therefore it wasn't saved";
					}	
					DataAccess.Close();
				}else if (LBUri.SelectedItem.Value == "default"){
					LMessage.Text = "The 'Default' location can't be edited";
				}
				TBSecurityName.Text = "";
				TBSecurityRoot.Text = "";
				LBUri.SelectedIndex = -1;
			}else{
				LMessage.Text = "Select a location category you wish to edit first please.";
			}
		}

	}
}
