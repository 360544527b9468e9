/*
 * Lists the .txt files of the configured index directory as link buttons, shows a clicked file's
 * text in LogViewTextBox and deletes the chosen file on request. The chosen name is kept in
 * Session through currentFile, so it persists between clicks. Page_Load rebuilds the buttons on
 * every request because dynamically added LinkButtons must exist again on postback for their
 * Command events to fire.
 */
namespace Zallavio.SearchEngine.Admin{
	using System;
	using System.IO;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;


	/// <summary>
	/// Summary description for ViewLogs.
	/// </summary>
	public class ViewLogs : AdminWebPage
	{
		protected System.Web.UI.WebControls.HyperLink Hyperlink2;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		
		protected System.Web.UI.WebControls.TextBox LogViewTextBox;
		protected System.Web.UI.WebControls.Button DeleteBT;
		protected System.Web.UI.WebControls.Label deleteLabel;	
		protected System.Web.UI.WebControls.PlaceHolder LogListPlaceHolder;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			Setup();
			EnsureList();
			DeleteBT.Enabled = currentFile.Length>0;
		}

		private void EnsureList(){
			LogListPlaceHolder.Controls.Clear();
			string[] files = Directory.GetFiles(this.Configuration.IndexDirectory);
			LogListPlaceHolder.Controls.Add(new LiteralControl("<br>"));
			LinkButton linkB;
			string file;
			foreach(string logFile in files){
				// Only names whose text after the last dot is exactly "txt" are listed, so
				// "run.log.txt" appears but "run.TXT" does not.
				if (logFile.IndexOf('.') > -1){
					if (logFile.Substring(logFile.LastIndexOf('.')+1) == "txt"){
						LogListPlaceHolder.Controls.Add(new LiteralControl("<br>"));
						linkB = new LinkButton();
						// The link text is the part after the last backslash; a click joins it
						// back onto the index directory.
						if (logFile.LastIndexOf('\\')>-1){
							file = logFile.Substring(logFile.LastIndexOf('\\')+1);
						}else{
							file = logFile;
						}
						linkB.Text = file;
						linkB.Enabled = true;
						linkB.Command +=new CommandEventHandler(linkB_Command);
						LogListPlaceHolder.Controls.Add(linkB);
					}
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}
		#endregion

		private string currentFile{
			get{
				// The getter stores an empty string first, so callers always get a string, which
				// stays empty until a file is clicked.
				if (Session["ViewLogs_currentFile"] == null){
					currentFile = "";
				}
				return Session["ViewLogs_currentFile"].ToString();
			}
			set{
				Session["ViewLogs_currentFile"]=value;
			}
		}

		private void linkB_Command(object sender, CommandEventArgs e){
			//re-enable other buttons
			foreach(Control c in LogListPlaceHolder.Controls){
				if (c is LinkButton){
					(c as LinkButton).Enabled = true;
				}
			}
			LinkButton ClickedButton = (LinkButton)sender;
			currentFile = ClickedButton.Text;
			ClickedButton.Enabled = false;
			StreamReader sr = new StreamReader(Path.Combine(this.Configuration.IndexDirectory,currentFile));
			try{
				LogViewTextBox.Text = sr.ReadToEnd();
			}finally{
				sr.Dispose();
			}
			DeleteBT.Enabled = true;
		}
		protected void DeleteBT_Click(object sender, System.EventArgs e){
			try {File.Delete(Path.Combine(this.Configuration.IndexDirectory,currentFile));}
			catch (Exception ex){deleteLabel.Text = "Sorry, couldn't delete because: "+ex.Message;}
			// The list is rebuilt so a deleted file's button disappears; a failed delete leaves
			// the file listed and shows the exception message.
			Setup();
			EnsureList();
		}
	}
}
