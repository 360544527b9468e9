/*
 * Lists, adds, edits and removes location categories, each made of a name and a URL root, in a
 * list box. Entries are shown as "name -> root", except the "default" entry, which shows its name
 * only. GetCategoryNameFromValue turns a shown entry back into the name that the data-access calls
 * take. As in the content page, the first request stores the data-access object and the shown list
 * in Session, and each button handler reads them back, updates the database and the list, and
 * rebinds the list box. Removal passes the chosen names and their list positions to
 * RemoveSelectedLocations, which deletes the unused ones and drops their entries from the list.
 */
namespace Zallavio.SearchEngine.Admin
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Text;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public class ManageLocationCategories : AdminWebPage
	{
    protected System.Web.UI.WebControls.TextBox TBLocationName;
    protected System.Web.UI.WebControls.TextBox TBLocationRoot;
    protected System.Web.UI.WebControls.Button BAddLocation;
    protected System.Web.UI.WebControls.Button BRemoveLocation;
		/// <summary>
		/// Display strings bound to LBUri, in the same order as the list box, so a list-box index
		/// is also an index into this list; RemoveSelectedLocations relies on that.
		/// </summary>
		private System.Collections.ArrayList locationNameRoot = new System.Collections.ArrayList();
    protected System.Web.UI.WebControls.ListBox LBUri;
    protected System.Web.UI.WebControls.Label LLocation;
    protected System.Web.UI.WebControls.Label LRoot;
    protected System.Web.UI.WebControls.Button BEditLocation;
		protected System.Web.UI.WebControls.Label LMessage;
    protected System.Web.UI.WebControls.HyperLink HyperLink1;
    protected System.Web.UI.WebControls.PlaceHolder Help1PH;
    protected System.Web.UI.WebControls.PlaceHolder Help2PH;
    protected Zallavio.SearchEngine.Admin.CategoryAutoSet CategoryAutoSet1;

    private void Page_Load(object sender, System.EventArgs e)
    {
      this.Setup();

      // Both help popups are built on every request, because controls added at run time are not
      // kept between requests.
      Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp pLocation =
          new Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp();
      pLocation.HelpText = "The name of a location category.  Documents can be assigned to one location.";
      Help1PH.Controls.Add(pLocation);

      Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp pRoot =
          new Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp();
      pRoot.HelpText = "When a document is added to the index it is automatically assigned to "+
        "a location category with the longest matching <i>root</i>.  "+
        "<br>Eg. if location1 has a root 'http://host/d1/d2' and location2 "+
        "has a root 'http://host/d1' and a document is added with URL "+
        "'http://host/d1/d2/index.html' then it will be assigned to location1. "+
        "If a document with URL 'http://host/d1/1.html' is added, it will be assigned to location2. ";
      Help2PH.Controls.Add(pRoot);

      CategoryAutoSet1.Configuration = this.Configuration;
      CategoryAutoSet1.Type = CategoryAutoSet.CategoryType.Location;

      if (!IsPostBack) 
			{
				Session["dataAccess"] = DataAccess;
				DataAccess.Open();
				System.Collections.ArrayList lc = this.DataAccess.GetLocationCategories();
        // LocationSorter orders by name joined with root, then "default" is kept bare while every
        // other entry gets the " -> root" suffix.
        lc.Sort(new LocationSorter());
        foreach(Zallavio.SearchEngine.DataAccess.LocationCategoryRecord c in lc)
				{		
					if (c.Name != "default")
						locationNameRoot.Add( c.Name + " -> " +  c.Root );
					else 
						locationNameRoot.Add(c.Name);
				}
				Session["locationNameRoot"] = locationNameRoot;
				LBUri.DataSource = locationNameRoot;
				LBUri.DataBind();
        DataAccess.Close();
			}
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
      this.BAddLocation.Click += new System.EventHandler(this.BAddLocation_Click);
      this.BEditLocation.Click += new System.EventHandler(this.BEditLocation_Click);
      this.BRemoveLocation.Click += new System.EventHandler(this.BRemoveLocation_Click);
      this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

    /// <summary>
    /// Adds a location only when its name is not found among the records freshly read from the
    /// database; the root is stored as typed, even when empty.
    /// </summary>
    private void BAddLocation_Click(object sender, System.EventArgs e)
    {			
      dataAccess = (Zallavio.SearchEngine.DataAccess.IDataAccess)Session["dataAccess"];
			locationNameRoot = (ArrayList) Session["locationNameRoot"];
			LMessage.Text = "";
      if (TBLocationName.Text != "")
      {
				this.DataAccess.Open();
				System.Collections.ArrayList lc = dataAccess.GetLocationCategories();
				bool locationExists = false;
				foreach (Zallavio.SearchEngine.DataAccess.LocationCategoryRecord c in lc)
				{
					// The name comparison is exact and case-sensitive; roots are not compared, so
					// two locations may share a root.
					if (c.Name == TBLocationName.Text)
						locationExists = true;
				}
				if (!locationExists)
				{
          Zallavio.SearchEngine.DataAccess.LocationCategoryRecord newLocation = Zallavio.SearchEngine.DataAccess.LocationCategoryRecord.CreateLocationCategoryRecord(TBLocationName.Text, TBLocationRoot.Text);
					dataAccess.AddLocation(newLocation);
					locationNameRoot.Add (TBLocationName.Text + " -> " +  TBLocationRoot.Text);
					locationNameRoot.Sort();
					LBUri.DataSource = locationNameRoot;
					LBUri.DataBind();
				}
				else LMessage.Text = "The new location already exists in the database, and has not been added.";
				dataAccess.Close();
				TBLocationName.Text = "";
				TBLocationRoot.Text = "";
				this.DataAccess.Close();
      }	   
    }

    /// <summary>
    /// Gathers every selected entry except "default" into a table of name to list index, then hands
    /// it to RemoveSelectedLocations.
    /// </summary>
    private void BRemoveLocation_Click(object sender, System.EventArgs e)
    {      
      int indexIterator;
      string locAndRootValue ;
      ListItem selectedListItem ;
      Hashtable locAndIndexesToBeRemoved = new Hashtable();
      bool canNotBeRemoved = false;
      dataAccess = (Zallavio.SearchEngine.DataAccess.IDataAccess)Session["dataAccess"];
      locationNameRoot = (ArrayList) Session["locationNameRoot"];
      LMessage.Text = "";
      this.DataAccess.Open();
      if (LBUri.SelectedItem != null)
      {
				indexIterator = LBUri.SelectedIndex;
				locAndRootValue = GetCategoryNameFromValue(LBUri.SelectedItem.Value);
        if (locAndRootValue != "default") 
          locAndIndexesToBeRemoved.Add(locAndRootValue, indexIterator);
        else canNotBeRemoved = true;
				//ugly do while but seems to be the best solution cause any others makes problems with the last element
				do
				{
					indexIterator = indexIterator + 1;
					if (indexIterator < LBUri.Items.Count)
					{
						selectedListItem = LBUri.Items[indexIterator];
						locAndRootValue = GetCategoryNameFromValue(selectedListItem.Value);
						if (selectedListItem.Selected)
						{
							if (locAndRootValue != "default")
								locAndIndexesToBeRemoved.Add(locAndRootValue, indexIterator);
							else canNotBeRemoved = true;
						}
					}
				} while (indexIterator < LBUri.Items.Count - 1);
				// The list positions stored here come from LBUri, which was bound to
				// locationNameRoot, so they point at the matching display strings.
				RemoveSelectedLocations(locAndIndexesToBeRemoved);
				if (canNotBeRemoved) LMessage.Text += "The 'Default' location can't be removed";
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
    /// Deletes each queued location that IsLocationUsed reports as unused and removes its display
    /// string from locationNameRoot; names still in use are listed in LMessage.
    /// </summary>
    private void RemoveSelectedLocations(System.Collections.Hashtable locAndIndexesToBeRemoved)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			System.Collections.ArrayList indexes = new System.Collections.ArrayList();
			this.DataAccess.Open();
			foreach (string sKey in locAndIndexesToBeRemoved.Keys)
			{					
				if (!dataAccess.IsLocationUsed(sKey))
				{
					dataAccess.RemoveLocation(sKey);
					indexes.Add(locAndIndexesToBeRemoved[sKey]);
				}
				else 
				{
					builder.Append(sKey);
					builder.Append(",");
				}
			}
			// Positions are removed from highest to lowest, so earlier removals do not shift the
			// ones still waiting. Example: positions 1 and 3 are removed as 3, then 1.
			indexes.Sort();
			for (int i = indexes.Count - 1; i >= 0; i--)
			{
				locationNameRoot.RemoveAt(Convert.ToInt32(indexes[i]));
			}
			// The trailing comma is cut off, so "a,b," is shown as "a,b".
			if (builder.Length > 0) LMessage.Text += "The locations category(s): '" + builder.ToString().Substring(0, builder.Length-1) + "' can only be removed after documents assigned to them are reassigned.";
			this.DataAccess.Close();
		}

    private string GetCategoryNameFromValue(string itemValue)
		{
			if (itemValue.IndexOf(" ->") > -1)
			{
				return itemValue.Substring ( 0, itemValue.IndexOf(" ->") );
			}
			else return itemValue;
		}

    /// <summary>
    /// Response.Redirect sends the browser to default.aspx and ends the current response.
    /// </summary>
    private void BGoBack_Click(object sender, System.EventArgs e)
    {
      Response.Redirect("default.aspx");
    }

    /// <summary>
    /// Replaces the selected location's name and root with the text box values; an empty name
    /// leaves it unchanged without a message.
    /// </summary>
    private void BEditLocation_Click(object sender, System.EventArgs e)
    {
      LMessage.Text="";
      ListItem editLocation;
      String locationValue = "";
      bool updateSuccessful = false;
      if (LBUri.SelectedItem != null)
      {
        if (LBUri.SelectedItem.Value != "default" && TBLocationName.Text != "")
        {
          editLocation = LBUri.SelectedItem;
          locationValue = LBUri.SelectedItem.Value;
					dataAccess = (Zallavio.SearchEngine.DataAccess.IDataAccess)Session["dataAccess"];
					locationNameRoot = (ArrayList) Session["locationNameRoot"];


					this.DataAccess.Open();
					// The record is looked up by the name part of the shown entry, because entries
					// hold "name -> root".
					Zallavio.SearchEngine.DataAccess.LocationCategoryRecord lc = this.DataAccess.GetLocationCategoryRecord(GetCategoryNameFromValue(locationValue));

					lc.Name = TBLocationName.Text;
					lc.Root = TBLocationRoot.Text;
					// A false result keeps the old entry and shows the duplicate-name message.
					updateSuccessful = this.DataAccess.UpdateLocationCategory(lc);
					if (updateSuccessful)
					{
						int index = -1;
						for (int i = 0; i < locationNameRoot.Count; i++)
						{
							// The old entry is matched on its full "name -> root" string before
							// being replaced by the new one.
							if (locationNameRoot[i].ToString() == locationValue) index = i;
						}
            if (index > -1)
            {
              locationNameRoot.RemoveAt(index);
              locationNameRoot.Add(TBLocationName.Text + " -> " +  TBLocationRoot.Text);

            }
            locationNameRoot.Sort();
						Session["locationNameRoot"] = locationNameRoot;
						LBUri.DataSource = locationNameRoot;
						LBUri.DataBind();
					}
					else
						LMessage.Text = "The edited location name is already in the database, therefore it wasn't saved";

					this.DataAccess.Close();
        }
        else if (LBUri.SelectedItem.Value == "default")
        {
          LMessage.Text = "The 'Default' location can't be edited"; 
        }
        TBLocationName.Text = "";
        TBLocationRoot.Text = "";
        // Clearing the selection stops the edited entry from staying selected on the next
        // postback.
        LBUri.SelectedIndex = -1;
      }
      else
        LMessage.Text = "Select a location category you wish to edit first please.";
    }
  }

  /// <summary>
  /// Orders LocationCategoryRecord objects by Name followed directly by Root, so locations with the
  /// same name are ordered by root.
  /// </summary>
  internal class LocationSorter : IComparer
  {
    public int Compare(object x, object y)
    {
      Zallavio.SearchEngine.DataAccess.LocationCategoryRecord first = (Zallavio.SearchEngine.DataAccess.LocationCategoryRecord)x;
      Zallavio.SearchEngine.DataAccess.LocationCategoryRecord second = (Zallavio.SearchEngine.DataAccess.LocationCategoryRecord)y;
      return (first.Name + first.Root).CompareTo(second.Name + second.Root);
    }
  }
}
