/*
 * Reads up to ten sample records from a source into a DataSet kept in session and shows them in a
 * grid. The host page sets the public source fields and Configuration, then runs DoProcess on a
 * background thread, which builds a source record, reuses or opens a DocumentIndex held in session
 * and asks it for an import sample into TestSet. Label texts are copied to and from session so
 * they survive the host's polling reloads, and each load binds the grid from the first table of
 * TestSet.
 */
namespace Zallavio.SearchEngine.Admin
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Runtime.Remoting.Messaging;
	using Zallavio.SearchEngine.Index;

	public class ImportTest_GetSampleCtrl : System.Web.UI.UserControl, AsyncableUserControl
	{
		protected System.Web.UI.WebControls.DataGrid DataGrid1;
        protected System.Web.UI.WebControls.Label ErrorMessageLabel;
        protected System.Web.UI.WebControls.Label MessageLabel;
        
        /// <summary>
        /// Source settings set by the host before DoProcess and passed positionally to the record
        /// factory.
        /// </summary>
        public Zallavio.SearchEngine.Index.IndexableSources.SourceType testType;
		public string location;
		public string query;
		public string uniqueField;
		public string resultURL;
		public System.Collections.Hashtable extensionData;

        private Configuration _configuration=null;
		protected System.Web.UI.WebControls.Button StartTestButton;

		/// <summary>
		/// Raised with the reader's event arguments whenever the index reports a reader exception
		/// during DoProcess.
		/// </summary>
		public event System.EventHandler ImportExceptionOccurred;

        /// <summary>
        /// Created on first read if the host never set one.
        /// </summary>
        public Configuration Configuration
        {
            get
            {
                if (_configuration == null) _configuration = new Configuration();
                return _configuration;
            }
            set
            {
                _configuration = value;
            }
        }

        /// <summary>
        /// The getter creates an empty DataSet when the session key is empty, so callers never get
        /// null; the host clears the key to start a fresh sample.
        /// </summary>
        private System.Data.DataSet TestSet
        {
            get
            {
				if(Session["TestDataSet"]==null)
					Session["TestDataSet"]=new System.Data.DataSet();
                return (System.Data.DataSet)Session["TestDataSet"];
            }
            set
            {
                Session["TestDataSet"] = value;
            }
        }

		#region Page Stuff

		public ImportTest_GetSampleCtrl()
		{
			
		}
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
            // Binds only when the first table has at least one row, so an empty or failed sample
            // leaves the grid unbound.
            if (TestSet != null && TestSet.Tables.Count > 0 && TestSet.Tables[0].Rows.Count > 0)
			{
				DataGrid1.DataSource = TestSet.Tables[0];
				DataGrid1.DataBind();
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

		#endregion

		#region AsyncableUserControl implementation

		public void Disable()
		{

		}

		public void Enable()
		{
			
		}
	
		public void OnProcessStart() {}
	
		public void OnProcessEnd() {}
		
		public void OnError(string message)
		{
			 ErrorMessageLabel.Text = message;
		}
    
		/// <summary>
		/// Requires StoreControlViewState to have run earlier in the session; a missing key makes
		/// ToString throw NullReferenceException.
		/// </summary>
		public void RestoreControlViewState()
		{
			this.MessageLabel.Text = Session["Test_MessageLabel.Text"].ToString();
			this.ErrorMessageLabel.Text = Session["Test_ErrorMessageLabel.Text"].ToString();
		}
           
		public void StoreControlViewState()
		{
			Session["Test_MessageLabel.Text"] = MessageLabel.Text;
			Session["Test_ErrorMessageLabel.Text"] = ErrorMessageLabel.Text;
		}

		public string Progress {set{}}

		/// <summary>
		/// An index in session is reused unless it is null or closed; since finally always closes
		/// it, the next run opens a new one.
		/// </summary>
		public void DoProcess(RunnableProcesses proc)
		{
			DocumentIndex index=null;
			try
            {
				index = (DocumentIndex)Session["DocumentIndex"];
				
				if (index == null || index.IsClosed)
				{
					index = new DocumentIndex(Configuration);
					Session["DocumentIndex"] = index;
				}

                Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord record =
                    Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecordFactory.CreateRecord(
                    testType,
                    location, //label for location.
                    query,//label for query
                    uniqueField, //etc
                    resultURL
                    );
                // The extension data comes from the more-options control and may be null if none
                // was stored.
                record.SetExtensionData(extensionData);
                	
				index.ReaderExceptionOccurred += new ReaderExceptionOccurredEventHandler(dsDisco_ExceptionOccurred);
				index.GetImportSample(
                    record,
                    TestSet,
					10, //number of records to take
                    null);
            }
			catch(System.Exception e)
			{
				string extra="";
				// Only a WebException inner message is appended, after a <br />, since the label
				// text is rendered as HTML.
				if(e.InnerException!=null && e.InnerException is System.Net.WebException)
					extra = "<br />" + e.InnerException.Message;
                OnError("Exception: " + e.Message + extra);
			}
			finally
			{
				if(index!=null){
					index.Close();
				}
				index = null;
				// Set whether the sample succeeded or failed, so the finishing reload always shows
				// a completion message.
				MessageLabel.Text = "Finished.  ";
			}
		}

        /// <summary>
        /// Forwards the index's reader exception to ImportExceptionOccurred subscribers with this
        /// control as sender.
        /// </summary>
        private void dsDisco_ExceptionOccurred(object sender, Documents.ReaderExceptionOccurredEventArgs e)
        {
			if(ImportExceptionOccurred!=null)
				ImportExceptionOccurred(this, e);
        }

		#endregion
	}
}
