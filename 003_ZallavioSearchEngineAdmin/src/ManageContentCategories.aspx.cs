/*
 * Lists, adds, renames and removes content categories through the data-access object, with the
 * sorted names shown in a list box. The first (non-postback) request reads every category from the
 * database and stores the data-access object and the sorted name list in Session under
 * "dataAccess" and "contentNames". Each button handler later reads both back from Session, changes
 * the database and the name list, then stores the list again and rebinds the list box. The
 * handlers depend on that first load having run earlier in the same session. The entry whose value
 * is "default" is never removed or renamed.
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

  public class ManageContentCategories : AdminWebPage
	{
    protected System.Web.UI.WebControls.TextBox TBNewCategory;
    protected System.Web.UI.WebControls.ListBox LBContentCategories;
    protected System.Web.UI.WebControls.Button BAddCategory;
    protected System.Web.UI.WebControls.Button BRemoveCategory;
    protected System.Web.UI.WebControls.Button BEditCategory;
    protected System.Web.UI.WebControls.Label LMessage;

    protected System.Web.UI.WebControls.HyperLink HyperLink1;
    protected System.Web.UI.WebControls.Label Label1;
    protected System.Web.UI.WebControls.PlaceHolder HelpPH;
    protected Zallavio.SearchEngine.Admin.CategoryAutoSet CategoryAutoSet1;
    /// <summary>
    /// Sorted category names bound to the list box; on postbacks it is replaced by the list kept in
    /// Session["contentNames"], so the field, the session entry and the list box hold the same
    /// order.
    /// </summary>
    private System.Collections.ArrayList contentNames = new System.Collections.ArrayList();

    private void Page_Load(object sender, System.EventArgs e)
    {
      this.Setup();
      // The help popup is built on every request, postbacks included, because controls added at
      // run time are not kept between requests.
      Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp pop =
          new Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp();
      pop.HelpText = "The name of a content category.  Documents can be assigned " + 
      "to multiple content categories, and users can search within content categories.";
      HelpPH.Controls.Add(pop);

      CategoryAutoSet1.Configuration = this.Configuration;
      CategoryAutoSet1.Type = CategoryAutoSet.CategoryType.Content;
      // The auto-set button is enabled only when EventHandlerAssemblyPath is neither null nor
      // empty.
      CategoryAutoSet1.ButtonEnabled = ((this.Configuration.EventHandlerAssemblyPath != null) && (this.Configuration.EventHandlerAssemblyPath.Length > 0));

      // Only the first request reads the database; postbacks work from the Session copies stored
      // here.
      if (!IsPostBack) 
			{
				Session["dataAccess"] = DataAccess;				
				DataAccess.Open();
				System.Collections.ArrayList cc = dataAccess.GetContentCategories();
				// Records are sorted by Name before their names are copied, so the list box starts
				// in alphabetical order.
				cc.Sort(new ContentSorter());
        foreach (Zallavio.SearchEngine.DataAccess.ContentCategoryRecord c in cc)
				{
					contentNames.Add(c.Name);
				}
				Session["contentNames"] = contentNames;
				LBContentCategories.DataSource = contentNames;
				LBContentCategories.DataBind();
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
      this.BAddCategory.Click += new System.EventHandler(this.BAddCategory_Click);
      this.BEditCategory.Click += new System.EventHandler(this.BEditCategory_Click);
      this.BRemoveCategory.Click += new System.EventHandler(this.BRemoveCategory_Click);
      this.Load += new System.EventHandler(this.Page_Load);


    }
		#endregion

    /// <summary>
    /// Adds the typed name to the database and the session list unless that exact name is already
    /// in the list; an empty text box does nothing and shows no message.
    /// </summary>
    private void BAddCategory_Click(object sender, System.EventArgs e)
    {
      bool isCategoryAlreadyAdded = false;
			LMessage.Text = "";
			dataAccess = (Zallavio.SearchEngine.DataAccess.IDataAccess)Session["dataAccess"];
      if (TBNewCategory.Text != "")
      {
				contentNames = (ArrayList) Session["contentNames"];
                foreach (string contName in contentNames)
				{
					// Plain string equality, so the check is case-sensitive: with "News" present,
					// "news" is still added.
					if (contName == TBNewCategory.Text) isCategoryAlreadyAdded = true;
				}
				dataAccess.Open();
				if (!isCategoryAlreadyAdded)
				{
					dataAccess.AddContent(Zallavio.SearchEngine.DataAccess.ContentCategoryRecord.CreateContentCategoryRecord(TBNewCategory.Text));
					contentNames.Add (TBNewCategory.Text);
					// Re-sorting after the append keeps the list alphabetical, the same order the
					// first load produced.
					contentNames.Sort();
					Session["contentNames"] = contentNames;
					LBContentCategories.DataSource = contentNames;
					LBContentCategories.DataBind();
				}
				else LMessage.Text = "The new category duplicates one already saved in the database, and has not been added.";
				dataAccess.Close();
				TBNewCategory.Text = "";
      }	    
    }

    /// <summary>
    /// Removes every selected category that is not "default" and that IsContentUsed reports as
    /// unused; the names it refuses are listed in LMessage.
    /// </summary>
    private void BRemoveCategory_Click(object sender, System.EventArgs e)
    {
      int listIndexIterator;
			ListItem selectedListItem ;
			bool canNotBeRemoved = false;
			LMessage.Text = "";
      System.Collections.ArrayList indexToBeRemoved = new System.Collections.ArrayList();

      System.Text.StringBuilder builder = new System.Text.StringBuilder();
      dataAccess = (Zallavio.SearchEngine.DataAccess.IDataAccess)Session["dataAccess"];
      contentNames = (ArrayList) Session["contentNames"];
      if (LBContentCategories.SelectedItem != null)
      {
        dataAccess.Open(); 
        // SelectedIndex is the first selected item, so scanning forward from it finds the rest of
        // a multi-selection. Example: items [a, default, c] with default and c selected: the scan
        // starts at 1 and marks default as not removable, then visits 2 and queues c.
        listIndexIterator = LBContentCategories.SelectedIndex;
        selectedListItem = LBContentCategories.SelectedItem;
        if (selectedListItem.Value != "default") 
					indexToBeRemoved.Add(selectedListItem);
				else canNotBeRemoved = true;

        while ((listIndexIterator < LBContentCategories.Items.Count - 1))
        {
          listIndexIterator = listIndexIterator + 1;
          selectedListItem = LBContentCategories.Items[listIndexIterator];
          if (selectedListItem.Selected == true)
          {
            if (selectedListItem.Value != "default") 
							indexToBeRemoved.Add(selectedListItem);
						else
						{
							canNotBeRemoved = true;
						}
          }
        }
        if (canNotBeRemoved) LMessage.Text = "The 'Default' category can't be removed. ";

        foreach (ListItem removedItem in indexToBeRemoved)
        {
          // A category still assigned to documents stays in the database and in the list, and its
          // name is collected for the message.
          if (!dataAccess.IsContentUsed(removedItem.Value))
					{
						dataAccess.RemoveContent(removedItem.Value);
						int i = -1;
						for (int j = 0; j < contentNames.Count; j++)
						{
							// The ListItem value is the category name, because the list box is
							// bound to plain strings; the last matching position is the one
							// removed.
							if ((string)contentNames[j] == removedItem.Value) i = j;
						}
						contentNames.RemoveAt(i);
					}
					else 
					{
						builder.Append(removedItem.Value);
						builder.Append(",");
					}
        }
        // The trailing comma is cut off, so "a,b," is shown as "a,b".
        if (builder.Length > 0) LMessage.Text += "The content categories: "+ 
          builder.ToString().Substring(0, builder.Length-1) + 
          " can only be removed after removing the documents assigned to them (from the Manage Indexed Documents page).";
				dataAccess.Close();
			}
      else
      {
				LMessage.Text = "First select a category please.";
      }
      dataAccess.Close();
      // The list is stored and rebound on every path, including when nothing was selected or
      // removed.
      Session["contentNames"] = contentNames;
      LBContentCategories.DataSource = contentNames;
      LBContentCategories.DataBind();
      TBNewCategory.Text = "";
    }

    /// <summary>
    /// Renames the selected category to the text in TBNewCategory, then replaces the old name in
    /// the session list and re-sorts it.
    /// </summary>
    private void BEditCategory_Click(object sender, System.EventArgs e)
    {
      LMessage.Text="";
      if (LBContentCategories.SelectedItem != null)
      {
        string contentToEdit = LBContentCategories.SelectedItem.Value;
				dataAccess = (Zallavio.SearchEngine.DataAccess.IDataAccess)Session["dataAccess"];
        contentNames = (ArrayList) Session["contentNames"];
        bool updateSuccessful = false;
        // An empty new name leaves everything unchanged without a message.
        if (contentToEdit != "default" && TBNewCategory.Text != "") 
        {
					dataAccess.Open();
					Zallavio.SearchEngine.DataAccess.ContentCategoryRecord contentRecord = dataAccess.GetContentCategoryRecord(contentToEdit);
					contentRecord.Name = TBNewCategory.Text;
					// A false result leaves the list untouched and shows the duplicate-name
					// message.
					updateSuccessful = dataAccess.UpdateContentCategory(contentRecord);
					dataAccess.Close();

					if (updateSuccessful)
          {
            int index = -1;
            for (int i = 0; i < contentNames.Count; i++)
            {
              // Finds the old name's position; when it is not found (index stays -1) the list is
              // only re-sorted.
              if (contentNames[i].ToString() == contentToEdit) index = i;
            }
            
            if (index > -1) 
            {
              contentNames.RemoveAt(index);
              contentNames.Add(TBNewCategory.Text);
            }
            contentNames.Sort();
            Session["contentNames"] = contentNames;
          }
          else
            LMessage.Text = "The edited category name is already in the database, therefore it wasn't saved";
					dataAccess.Close();
        }
        else if (contentToEdit == "default")
          LMessage.Text = "The 'Default' category can't be edited";
        LBContentCategories.DataSource = contentNames;
        LBContentCategories.DataBind();
        TBNewCategory.Text = "";
      }
      else
        LMessage.Text = "Select a content category you wish to edit first please.";	    		
      
    }

    /// <summary>
    /// Orders ContentCategoryRecord objects by Name using string.CompareTo; the first load relies
    /// on this order.
    /// </summary>
    private class ContentSorter : IComparer
    {

      public int Compare(object x, object y)
      {
        return ((Zallavio.SearchEngine.DataAccess.ContentCategoryRecord)x).Name.CompareTo(((Zallavio.SearchEngine.DataAccess.ContentCategoryRecord)y).Name);
      }
    }

    /// <summary>
    /// Response.Redirect sends the browser to default.aspx and ends the current response.
    /// </summary>
    private void BGoBack_Click(object sender, System.EventArgs e)
    {
      Response.Redirect("default.aspx");
    }
	}
}
