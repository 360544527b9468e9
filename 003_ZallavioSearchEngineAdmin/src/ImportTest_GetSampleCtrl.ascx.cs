/*
 * Runs a sample import for one indexable source and shows the resulting rows in a grid. The host
 * sets the source fields and Configuration, then calls DoProcess, which fills the session-held
 * DataSet, writes status text to the labels and passes reader exceptions on through
 * ImportExceptionOccurred. Label text is carried between requests in session:
 * StoreControlViewState writes it and RestoreControlViewState reads it back, so a store must
 * happen before a restore.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.Documents;
using Zallavio.SearchEngine.Index.IndexableSources;
using System.Collections;

namespace Zallavio.SearchEngine.Admin
{
	public class ImportTest_GetSampleCtrl : System.Web.UI.UserControl, AsyncableUserControl
	{
		public SourceType testType;
		public String location;
		public String query;
		public String uniqueField;
		public String resultURL;
		public Hashtable extensionData = null;
		private Configuration _configuration;
		/// <summary>
		/// The getter creates a default Configuration when none was set, so DoProcess never hands
		/// the importer a null.
		/// </summary>
		internal Configuration Configuration
		{
			get
			{
				if(_configuration==null)
					_configuration=new Configuration();
				return _configuration;
			}
			set
			{
				_configuration=value;
			}
		}

		protected System.Web.UI.WebControls.DataGrid DataGrid1;
		protected System.Web.UI.WebControls.Button StartTestButton;
		
		protected System.Web.UI.WebControls.Label ErrorMessageLabel;
		protected System.Web.UI.WebControls.Label MessageLabel;
		

		public event EventHandler ImportExceptionOccurred;

		/// <summary>
		/// Kept in session under "TestDataSet" so rows filled during one request can be bound on a
		/// later one; the getter creates an empty DataSet when the key is missing, so it never
		/// returns null.
		/// </summary>
		private DataSet TestSet
		{
			get{ if (Session["TestDataSet"]==null) Session["TestDataSet"] = new DataSet();return Session["TestDataSet"] as DataSet;}
			set{Session["TestDataSet"] = value;}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			if (TestSet!=null && TestSet.Tables.Count>0 && TestSet.Tables[0].Rows.Count>0)
			{
				// Binds only when the first table has rows, so an empty sample leaves the grid
				// unbound.
				DataGrid1.DataSource=TestSet.Tables[0];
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion

		public void Disable()
		{
		}

		public void Enable()
		{
		}

		public void OnProcessStart()
		{
		}

		public void OnProcessEnd()
		{
		}

		
		public void OnError(String message)
		{
			ErrorMessageLabel.Text = message;
		}

		public void RestoreControlViewState()
		{
			// ToString on a missing session entry throws, so StoreControlViewState must have run
			// earlier in this session.
			MessageLabel.Text = this.Session["Test_MessageLabel.Text"].ToString();
			ErrorMessageLabel.Text = this.Session["Test_ErrorMessageLabel.Text"].ToString();
		}

		public void StoreControlViewState()
		{
			this.Session["Test_MessageLabel.Text"] = MessageLabel.Text;
			this.Session["Test_ErrorMessageLabel.Text"] = ErrorMessageLabel.Text;
		}

		public String Progress
		{
			set
			{
			}
		}

		public void DoProcess(RunnableProcesses proc)
		{
			DocumentImporter importer = null;
			
			try
			{
				importer = new DocumentImporter(Configuration);
				
				// The record is built from the public fields set by the host before DoProcess
				// runs.
				IndexableSourceRecord record = IndexableSourceRecordFactory.CreateRecord(testType, location, query, uniqueField, resultURL);
				record.SetExtensionData(extensionData);
				importer.ReaderExceptionOccurred += new ReaderExceptionOccurredEventHandler(dsDisco_ExceptionOccurred);
				importer.Open();
				importer.GetImportSample(record, TestSet, 10, (LinkBasedImportSampler.InvokeMethod)null);
			}
			catch(Exception e1)
			{
				// The message is HTML-encoded before it goes into the label.
				OnError("Exception: "+HttpUtility.HtmlEncode(e1.Message));
			}
			finally
			{
				int itemsImported = 0;
				if(importer!=null)
				{
					itemsImported = importer.ItemsImported;
					importer.Close();
				}
				
				importer = null;
				// Runs after success or failure alike, so the message label always ends as
				// "Finished.".
				MessageLabel.Text = "Finished.  ";
			}
		}

		private void dsDisco_ExceptionOccurred(object sender, ReaderExceptionOccurredEventArgs e)
		{
			// Passes the reader's own event arguments on; with no subscriber the exception is
			// dropped.
			if(ImportExceptionOccurred!=null)
				ImportExceptionOccurred(this,e);
		}
	}
}
