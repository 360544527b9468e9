/*
 * User control that holds an index directory path in a text box. The user can pick a saved path
 * from a drop-down, which copies its value into the box in the browser, or add the current path to
 * an IndexDirectoryPathStore. The Change button raises ChangeIndexDirectory to the host page,
 * which can read IndexDirectoryPath.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.Web;

namespace Zallavio.SearchEngine.Admin
{
	public class IndexDirectoryChooser : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.TextBox indexDirectoryTB;
		protected System.Web.UI.WebControls.Button changeIndDirBT;
		protected System.Web.UI.WebControls.Label IndexDirWarningLabel;
		protected System.Web.UI.WebControls.DropDownList SavedIndexDirectoryPaths;
		protected System.Web.UI.WebControls.Label WorkingWithLabel;
		protected System.Web.UI.WebControls.Button AddBT;

		public string IndexDirectoryPath
		{
			get
			{
				return indexDirectoryTB.Text;
			}
			set
			{
                
				indexDirectoryTB.Text = value;
			}
		}

		public event EventHandler ChangeIndexDirectory;

		public string Warning
		{
			set
			{
				IndexDirWarningLabel.Text = value;
			}
		}

        private IndexDirectoryPathStore pathStore;

        private void Page_Load(object sender, System.EventArgs e)
        {
            // The store is recreated on every request because AddBT_Click runs after Load on a
            // postback and needs it.
            pathStore = new IndexDirectoryPathStore(Page);

            // The list is bound only on the first request; postbacks do not rebind it here, but
            // AddBT_Click rebinds it after a save.
            if (!IsPostBack)
                ProcessPathStore();

            SavedIndexDirectoryPaths.Attributes.Add("onchange", "document.getElementById('" + indexDirectoryTB.ClientID + "').value=this.options[selectedIndex].value;");

		}

        private void ProcessPathStore()
        {
            ArrayList paths = new ArrayList(this.pathStore.GetPaths());
            // A blank first entry lets the list show no selection; changeIndDirBT_Click returns to
            // it by selecting index 0.
            paths.Insert(0, " " );

            if (pathStore.CanStore)
            {
                SavedIndexDirectoryPaths.Visible = true;
                AddBT.Visible = true;
                SavedIndexDirectoryPaths.DataSource = paths;
                SavedIndexDirectoryPaths.DataBind();

            }
        }

		private void changeIndDirBT_Click(object sender, System.EventArgs e)
		{
			// Raises the event only when a handler is attached, then resets the drop-down to the
			// blank entry.
			if(ChangeIndexDirectory != null)
				ChangeIndexDirectory(this, EventArgs.Empty);
			SavedIndexDirectoryPaths.SelectedIndex = 0;
		}

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
            
			this.changeIndDirBT.Click += new System.EventHandler(this.changeIndDirBT_Click);
            this.AddBT.Click += new System.EventHandler(this.AddBT_Click);
		    this.Load += new System.EventHandler(this.Page_Load);
		}

        private void AddBT_Click(object sender, System.EventArgs e)
        {
            if (pathStore.CanStore)
            {
                pathStore.AddPath(IndexDirectoryPath);
                ProcessPathStore();
            }
        }


	}
}
