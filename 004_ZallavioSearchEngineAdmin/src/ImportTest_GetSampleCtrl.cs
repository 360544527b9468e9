/*
 * Fetches a small sample of documents from one indexable source and shows them in a grid. The
 * hosting page fills the public source fields and Configuration, then runs DoProcess on a
 * background thread. DoProcess builds a source record, asks a DocumentIndex for up to 10 sample
 * documents written into a session DataSet, and reports errors in the error label. Label text
 * crosses requests through the session via StoreControlViewState and RestoreControlViewState, and
 * Page_Load binds the grid from the session DataSet on each request.
 */
namespace Zallavio.SearchEngine.Admin
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;

	using System.Web.SessionState;

	using Zallavio.SearchEngine;
	using Zallavio.SearchEngine.Index.IndexableSources;
	using Zallavio.SearchEngine.Index;
	using Zallavio.SearchEngine.DataAccess;
	using System.Collections;
	using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;


	/// <summary>
	///		Summary description for ImportTest_GetSampleCtrl.
	/// </summary>
	public class ImportTest_GetSampleCtrl : System.Web.UI.UserControl, AsyncableUserControl
	{
		public SourceType testType;
		public string location;
		public string query;
		public string uniqueField;
		public string resultURL;
		public Hashtable extensionData;
		/// <summary>
		/// The Configuration getter falls back to a fresh Configuration when the page never set
		/// one.
		/// </summary>
		private Configuration _configuration=null;
		protected System.Web.UI.WebControls.Button StartTestButton;
		protected System.Web.UI.WebControls.DataGrid DataGrid1;
		protected System.Web.UI.WebControls.Label ErrorMessageLabel;
		protected System.Web.UI.WebControls.Label MessageLabel;
			
		public Configuration Configuration
		{
			get
			{
				if(_configuration==null)
				{
					_configuration=new Configuration();
				}
				return _configuration;
			}
			set
			{
				_configuration=value;
			}
		}

		/// <summary>
		/// Raised for each reader exception the document index reports while sampling.
		/// </summary>
		public event EventHandler ImportExceptionOccurred;

		/// <summary>
		/// Kept in the session under "TestDataSet" so rows written by the background thread are
		/// visible to later reloads; the getter recreates an empty set whenever the entry is null.
		/// </summary>
		private System.Data.DataSet TestSet
		{
			get{
				if(Session["TestDataSet"]==null)
				{
					Session["TestDataSet"]=new System.Data.DataSet();
				}
				return (System.Data.DataSet)Session["TestDataSet"];
			}
			set
			{
				Session["TestDataSet"]=value;
			}
		}

		public ImportTest_GetSampleCtrl()
		{
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// TestSet is never null here because the getter creates it; the grid binds only when
			// the first table has at least one row.
			if (this.TestSet != null && this.TestSet.Tables.Count>0 && TestSet.Tables[0].Rows.Count>0)
			{
				this.DataGrid1.DataSource=this.TestSet.Tables[0];
				this.DataGrid1.DataBind();
			}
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


		public void Disable()
		{
		}

		public void Enable()
		{
		}

		#region IAsyncableUserControl Members

		public void OnProcessStart()
		{
		}

		public void OnProcessEnd()
		{
		}
		
		public void OnError(string message)
		{
			ErrorMessageLabel.Text = message;
		}
		
		public void RestoreControlViewState()
		{
			// Throws if either key was never stored, so a StoreControlViewState must have run
			// earlier in the same session.
			MessageLabel.Text = Session["Test_MessageLabel.Text"].ToString();
			ErrorMessageLabel.Text = Session["Test_ErrorMessageLabel.Text"].ToString();
		}

		public void StoreControlViewState()
		{
			Session["Test_MessageLabel.Text"]=MessageLabel.Text;
			Session["Test_ErrorMessageLabel.Text"] = ErrorMessageLabel.Text;
		}

		public string Progress
		{
			set
			{
			}
		}


		public void DoProcess(RunnableProcesses proc)
		{
			DocumentIndex ir = null;

			try
			{
                // Reuses an open DocumentIndex cached in the session, otherwise creates and caches
                // a new one; the finally block closes it, so the next run creates another.
                ir = Session["DocumentIndex"] as DocumentIndex;
                if(ir==null||ir.IsClosed){
                    ir = new DocumentIndex(Configuration);
                    Session["DocumentIndex"] = ir;
                }
                IndexableSourceRecord record = IndexableSourceRecordFactory.CreateRecord(testType, location, query, uniqueField, resultURL);
                record.SetExtensionData(extensionData);
				ir.ReaderExceptionOccurred += new Zallavio.SearchEngine.Index.ReaderExceptionOccurredEventHandler(this.dsDisco_ExceptionOccurred);
                // 10 caps the sample size; rows go into the session DataSet that Page_Load binds
                // on the next reload.
                ir.GetImportSample(record, TestSet, 10, null);
			}
			catch(Exception e)
			{					
				string webserviceError="";
				// When the inner exception is a WebException, its message is appended on a new
				// HTML line; both messages are HTML-encoded because the label renders them as
				// markup.
				if(e.InnerException!=null && e.InnerException is System.Net.WebException)
					webserviceError="<br />"+HttpUtility.HtmlEncode(e.InnerException.Message);
				OnError("Exception: "+HttpUtility.HtmlEncode(e.Message)+webserviceError);
			}
			finally
			{
                if (ir != null)
                {
                    ir.Close();
                }
                ir = null;
				// Set whether sampling succeeded or failed.
				this.MessageLabel.Text="Finished.  ";
			}
		}

		#endregion

		/// <summary>
		/// Re-raises the index's reader exceptions as ImportExceptionOccurred, with this control as
		/// the sender.
		/// </summary>
		private void dsDisco_ExceptionOccurred(object sender, Zallavio.SearchEngine.Documents.ReaderExceptionOccurredEventArgs e)
		{
			if (this.ImportExceptionOccurred != null)
			{
				this.ImportExceptionOccurred(this,e);
			}
		}

	}
}
