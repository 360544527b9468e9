/*
 * User control that holds an index directory path in a text box, with an optional drop-down of
 * saved paths from IndexDirectoryPathStore. Picking a saved path copies it into the text box in
 * the browser; the change button raises ChangeIndexDirectory for the hosting page, and the Add
 * button stores the typed path and rebinds the list. The store is recreated on every load, and the
 * drop-down, its label and the Add button are made visible only when the store reports CanStore.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;

namespace Zallavio.SearchEngine.Admin {
	public class IndexDirectoryChooser : System.Web.UI.UserControl {
		protected System.Web.UI.WebControls.TextBox indexDirectoryTB;
		protected System.Web.UI.WebControls.Button changeIndDirBT;
		protected System.Web.UI.WebControls.Label IndexDirWarningLabel;
		protected System.Web.UI.WebControls.DropDownList SavedIndexDirectoryPaths;
		protected System.Web.UI.WebControls.Label WorkingWithLabel;
		protected System.Web.UI.WebControls.Button AddBT;
		protected System.Web.UI.WebControls.Label SavedPathsLabel;

		/// <summary>
		/// Backing delegate for ChangeIndexDirectory; it stays null until a handler subscribes.
		/// </summary>
		private event EventHandler cid;

		public string IndexDirectoryPath {
			get { return this.indexDirectoryTB.Text; }
			set { this.indexDirectoryTB.Text = value; }
		}

		public string Warning {
			set { IndexDirWarningLabel.Text = value; }
		}

		public event EventHandler ChangeIndexDirectory{
			add{ cid += value;}
			remove{ cid -= value;}
		}

		IndexDirectoryPathStore pathStore;
		protected void Page_Load(object sender, System.EventArgs e) {		
			pathStore = new IndexDirectoryPathStore(this.Page);
			if (!IsPostBack){
				ProcessPathStore();
			}
			// Uses the text box's ClientID so the script targets the id actually rendered inside
			// the naming container.
			SavedIndexDirectoryPaths.Attributes.Add("onchange","document.getElementById('" + indexDirectoryTB.ClientID + "').value=this.options[selectedIndex].value;");
		}

		private void ProcessPathStore() {
			ArrayList paths = new ArrayList(pathStore.GetPaths());
            // A blank first entry gives the list a "no choice" state, which changeIndDirBT_Click
            // resets to.
            paths.Insert(0, " ");

			if (pathStore.CanStore){
				SavedIndexDirectoryPaths.Visible = true;
				SavedPathsLabel.Visible = true;
				AddBT.Visible = true;
                SavedIndexDirectoryPaths.DataSource = paths;
				SavedIndexDirectoryPaths.DataBind();				
			}
		}

		protected void changeIndDirBT_Click(object sender, System.EventArgs e) {	
			// Skipped when no handler is attached, because invoking a null delegate throws.
			if (cid != null) cid(this, EventArgs.Empty);
			if (SavedIndexDirectoryPaths.Visible){
				SavedIndexDirectoryPaths.SelectedIndex=0;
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

		protected void AddBT_Click(object sender, System.EventArgs e) {
			if (pathStore.CanStore){
				pathStore.AddPath(IndexDirectoryPath);
				// Rebinding right after AddPath makes the new path appear in the drop-down at
				// once.
				ProcessPathStore();
			}
		}

	}
}
