namespace Zallavio.SearchEngine.Admin
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	///		Summary description for LogViewer.
	/// </summary>
	public class OperationLogViewer : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.TextBox LogViewerTB;

		//Contains the log
		public string Log {
			get {						
				if (Session["LogViewer.Text"] == null)
					Session["LogViewer.Text"] = "";

				return Session["LogViewer.Text"].ToString();  
			}
			set {
				Session["LogViewer.Text"] = value;
			}
		}
		
		//whether the log viewer is shown
		public  override bool Visible {
			get {	
				if (Session["OperationLogViewer.Visible"] == null) 
					Session["OperationLogViewer.Visible"] = false;
				return (bool)Session["OperationLogViewer.Visible"];  
			}
			set {
				Session["OperationLogViewer.Visible"] = value; 
				base.Visible = value;
			}
		}

		//causes the log to be cleared after rendering occurs
		private bool mustReset = false;
		public void ResetAfterRender(){ mustReset = true; }
	
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			LogViewerTB.Text = Log;
		}

		/// <summary>
		/// Clearing runs after rendering, so the current response still shows the log.
		/// </summary>
		protected override void OnUnload(EventArgs e){
			base.OnUnload(e);
			if (mustReset)
				Log = "";
		}

		public void ImportExceptionOccurred(object sender, System.EventArgs e){
			if (e is Zallavio.SearchEngine.Documents.ReaderExceptionOccurredEventArgs){
				RecordException(e as Zallavio.SearchEngine.Documents.ReaderExceptionOccurredEventArgs);
			}
		}
		private System.Collections.ArrayList UriAddedToReaderExceptionList {
			get {			
				if (Session["ReaderExceptionURIs"] == null)
					Session["ReaderExceptionURIs"] = new System.Collections.ArrayList();
        
				// URIs already reported are remembered for the whole session, so a document
				// reports at most one error until the session ends.
				return Session["ReaderExceptionURIs"] as System.Collections.ArrayList;
			}
		}
		
		// Exceptions don't have to be recorded if they only count as one. 
		// (this occurs when a document is not retrievable because its no longer there)
		private void RecordException(Zallavio.SearchEngine.Documents.ReaderExceptionOccurredEventArgs e){
			bool dualExceptionForSameDocument = false;
			foreach (System.Uri uri  in UriAddedToReaderExceptionList){
				if (uri.AbsoluteUri == e.Uri.AbsoluteUri){
					dualExceptionForSameDocument = true;
					break;
				}
			}
			if (!dualExceptionForSameDocument){
				System.Text.StringBuilder logbuilder = new System.Text.StringBuilder(Log);
				string[] response = ExceptionMessage.GetResponseWhenReaderExceptionOccurred(e.WebException);
				ExceptionMessage.FormatMessage(logbuilder, response, e);
				// Log is capped at 50000 characters by cutting off the end, so newer messages are
				// dropped once full.
				if (logbuilder.Length > 50000)
					Log = logbuilder.ToString(0,50000);
				else 
					Log = logbuilder.ToString();

				UriAddedToReaderExceptionList.Add(e.Uri);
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
