/*
 * Lets the user pick an index directory path, either typed into a text box or chosen from saved
 * paths. When the IndexDirectoryPathStore can store paths, a drop-down lists them after a blank
 * first entry, and client script copies the selection into the text box. Add saves the text box
 * value and rebinds the list. The change button raises ChangeIndexDirectory for the host page,
 * which reads IndexDirectoryPath and may set Warning.
 */
namespace Zallavio.SearchEngine.Admin
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;

	using System.Web.SessionState;

	using Zallavio.SearchEngine;

	/// <summary>
	///		Summary description for IndexDirectoryChooser.
	/// </summary>
	public class IndexDirectoryChooser : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.TextBox indexDirectoryTB;
		protected System.Web.UI.WebControls.Button changeIndDirBT;
		protected System.Web.UI.WebControls.Label IndexDirWarningLabel;

		public event EventHandler ChangeIndexDirectory;

		private IndexDirectoryPathStore pathStore;
		protected System.Web.UI.WebControls.DropDownList SavedIndexDirectoryPaths;
		protected System.Web.UI.WebControls.Label WorkingWithLabel;
		protected System.Web.UI.WebControls.Button AddBT;
		protected System.Web.UI.WebControls.Label SavedPathsLabel;

		public string IndexDirectoryPath
		{
			get
			{
				return indexDirectoryTB.Text;
			}
			set
			{
				indexDirectoryTB.Text=value;
			}
		}
		
		public string Warning
		{
			set{
				IndexDirWarningLabel.Text=value;
			}
		}


		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Created on every request, including postbacks, because AddBT_Click also needs it.
			this.pathStore=new IndexDirectoryPathStore(this.Page);
			if(!IsPostBack)
			{
				this.ProcessPathStore();
			}
			// Copies the selected option's value into the text box on the client, so choosing a
			// saved path needs no postback.
			this.SavedIndexDirectoryPaths.Attributes.Add("onchange","document.getElementById('"+this.indexDirectoryTB.ClientID+"').value=this.options[selectedIndex].value;");
		}

		private void ProcessPathStore()
		{
			System.Collections.ArrayList paths=new System.Collections.ArrayList(pathStore.GetPaths());
			// The blank entry at index 0 lets the list show no choice, and it is the entry
			// changeIndDirBT_Click resets to.
			paths.Insert(0," ");
			// When the store cannot save paths, the list, its label and the Add button keep the
			// visibility set in markup and no paths are bound.
			if(pathStore.CanStore)
			{
				this.SavedIndexDirectoryPaths.Visible=true;
				this.SavedPathsLabel.Visible=true;
				this.AddBT.Visible=true;
				SavedIndexDirectoryPaths.DataSource=paths;
				SavedIndexDirectoryPaths.DataBind();
			}
		}

		protected void changeIndDirBT_Click(object sender, System.EventArgs e)
		{
			if(this.ChangeIndexDirectory!=null)
			{
				this.ChangeIndexDirectory(this,System.EventArgs.Empty);
			}
			// After a change the list resets to the blank entry, so the list no longer shows a
			// path other than the one just applied.
			if(SavedIndexDirectoryPaths.Visible)
				this.SavedIndexDirectoryPaths.SelectedIndex=0;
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

		protected void AddBT_Click(object sender, System.EventArgs e)
		{
			if(this.pathStore.CanStore)
			{
				// Saves the current text box value, then rebinds so the new path appears in the
				// list.
				pathStore.AddPath(this.IndexDirectoryPath);
				this.ProcessPathStore();
			}
		}
}
}
