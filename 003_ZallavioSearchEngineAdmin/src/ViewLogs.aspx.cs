namespace Zallavio.SearchEngine.Admin
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.IO;

	/// <summary>
	/// Summary description for ViewLogs.
	/// </summary>
	public class ViewLogs : AdminWebPage
	{
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.TextBox LogViewTextBox;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.HyperLink Hyperlink2;
		protected System.Web.UI.WebControls.Button DeleteBT;
	    protected System.Web.UI.WebControls.Label deleteLabel;
		protected System.Web.UI.WebControls.PlaceHolder LogListPlaceHolder; //contains file links


		private void Page_Load(object sender, System.EventArgs e)
		{
            Setup();
			EnsureList();
			
			// Delete is enabled only once a file has been chosen in this session.
			DeleteBT.Enabled = (currentFile.Length > 0);

		}

		//make sure the list contains all the log files, and the file currently displayed by the log box is enabled for deletion
		private void EnsureList(){

			//remove current link list
			LogListPlaceHolder.Controls.Clear();

		
			//make a new listing
			string[] files = System.IO.Directory.GetFiles(this.Configuration.IndexDirectory);
			
			LogListPlaceHolder.Controls.Add(new System.Web.UI.LiteralControl("<br>"));

			foreach (string file in files){
				// Only files whose extension is exactly lowercase "txt" are listed.
				if ((file.LastIndexOf('.') > -1) && file.Substring(file.LastIndexOf('.')+1) == "txt"){
					LogListPlaceHolder.Controls.Add(new System.Web.UI.LiteralControl("<br>"));
					LinkButton linkB = new LinkButton();
					string fileName;
					if (file.LastIndexOf('\\') > -1)
						fileName = file.Substring(file.LastIndexOf('\\') + 1);		//remove directory part
					else
						fileName = file;

					linkB.Text = fileName;
					linkB.Enabled = true;
					// Links are rebuilt on every load so their click events can fire on postback.
					linkB.Command +=new CommandEventHandler(linkB_Command);
					LogListPlaceHolder.Controls.Add(linkB);
				}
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
			this.DeleteBT.Click += new System.EventHandler(this.DeleteBT_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		//keep track of the file currently being displayed on the page
		private string currentFile {
			get {						
				// Starts as an empty string so callers never get null.
				if (Session["ViewLogs_currentFile"] == null)
					currentFile = "";

				return Session["ViewLogs_currentFile"].ToString();  
			}
			set {
				Session["ViewLogs_currentFile"] = value; 
			}
		}

		//this is called when a link button is clicked
		private void linkB_Command(object sender, CommandEventArgs e){
			foreach(System.Web.UI.Control c in LogListPlaceHolder.Controls)
				if (c is LinkButton)
					((LinkButton)c).Enabled = true;

			LinkButton link = (LinkButton)sender;
			// The link text is the file name alone, combined with the index directory to read or
			// delete.
			currentFile = link.Text;
			link.Enabled = false;

			//display the log for the file for the input link
			using (StreamReader file = new StreamReader(Path.Combine(this.Configuration.IndexDirectory, currentFile))){
				LogViewTextBox.Text = file.ReadToEnd();
			}

			DeleteBT.Enabled = true;

		}
		
		//deletes the file in the current page that is shown in the log viewer
		private void DeleteBT_Click(object sender, System.EventArgs e)
		{
		    try{
				// If no file was chosen, the path is the directory itself and the delete fails
				// into the message below.
				System.IO.File.Delete(Path.Combine(this.Configuration.IndexDirectory, currentFile));
			}
			catch (Exception ex){
				deleteLabel.Text = "Sorry, couldn't delete because: " + ex.Message;
			}
            Setup();
			// The list is rebuilt so the deleted file's link disappears.
			EnsureList();
		}
	}
}
