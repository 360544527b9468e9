using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Zallavio.SearchEngine.Admin
{
	/// <summary>
	/// Runs a data source test as a session-held state machine: InitialLoad starts the fetch, then
	/// ReloadRunning, ReloadFinishing and ReloadFinished each advance by one page reload before
	/// returning to InitialLoad.
	/// </summary>
	public class ImportTestPage : Zallavio.SearchEngine.Admin.AdminWebPage
	{
		protected Zallavio.SearchEngine.Admin.OperationLogViewer OperationLogViewer1;
		protected Zallavio.SearchEngine.Admin.ImportTest_GetSampleCtrl ImportTest_GetSampleCtrl1;

		/// <summary>
		/// Delay in milliseconds between reloads, so 1000 gives one reload per second.
		/// </summary>
		private int refreshPeriod = 1000; //in milliseconds
		/// <summary>
		/// These are the actual processes to run 
		/// this assumes that all method will run asynchronously
		/// </summary>
		private AsyncableUserControl activeControl 
		{ 
			get 
			{ 
				// The control is recorded in session as a tag string because control instances are
				// rebuilt on every request; any value other than "getsample" yields null.
				if(Session["importtest_activeControl"] as String == "getsample")
					return ImportTest_GetSampleCtrl1;

				return null;
			}
			set
			{		
				if(value == ImportTest_GetSampleCtrl1)
					Session["importtest_activeControl"] = "getsample";
				else 
					Session["importtest_activeControl"] = null;
			}
		}
		private AsyncableUserControl inactiveControl 
		{ 
			get 
			{ 
				// Returns the sample control only when it is not the active one, so this and
				// activeControl are never both non-null.
				if(Session["importtest_activeControl"] as String != "getsample")
					return ImportTest_GetSampleCtrl1;
				
				return null;
			} 
		}
		
		/// <summary>
		/// Page State refers to a variable that holds information about 
		/// the current status of the current process. it is used to allo
		/// for reloading the page every second until done.
		/// </summary>
		private PageStateHolder.PageStates State
		{
			get
			{
				// The key is prefixed with the page type name; a missing entry counts as
				// InitialLoad.
				if(Session[this.GetType().Name+"PageState"] == null)
					Session[this.GetType().Name+"PageState"] = new PageStateHolder(PageStateHolder.PageStates.InitialLoad);

				return (Session[this.GetType().Name+"PageState"] as PageStateHolder).State;
			}
			set
			{
				Session[this.GetType().Name+"PageState"] = new PageStateHolder(value);
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			Setup();

			// Subscribed on every request because the control instance is new each time.
			ImportTest_GetSampleCtrl1.ImportExceptionOccurred += new EventHandler(OperationLogViewer1.ImportExceptionOccurred);

			if(!IsPostBack)
			{
				OperationLogViewer1.Visible = false;

				// The reload script uses location.replace, so each reload arrives as a GET and
				// comes through this branch.
				if(State == PageStateHolder.PageStates.ReloadRunning)
				{
					if(activeControl != null)
						activeControl.RestoreControlViewState();
					if(inactiveControl != null)
						inactiveControl.RestoreControlViewState();
					
					DelayReload();
				}
				else if(State == PageStateHolder.PageStates.ReloadFinishing)
				{
					if(activeControl != null)
						activeControl.RestoreControlViewState();
					if(inactiveControl != null)
						inactiveControl.RestoreControlViewState();
					
					// The labels are restored to this request's control instance, then one more
					// reload moves to ReloadFinished.
					activeControl.OnProcessEnd();
					State = PageStateHolder.PageStates.ReloadFinished;
					DelayReload();
				}
				else if(State == PageStateHolder.PageStates.ReloadFinished)
				{
					if(activeControl != null)
						activeControl.RestoreControlViewState();
					if(inactiveControl != null)
						inactiveControl.RestoreControlViewState();

					if(inactiveControl != null)
						inactiveControl.Enable(); 
						
					// The log viewer is shown only when reading errors were logged, and the state
					// is reset so the next visit starts a new test.
					OperationLogViewer1.Visible = (OperationLogViewer1.Log.Length > 0);
					OperationLogViewer1.ResetAfterRender();
					State = PageStateHolder.PageStates.InitialLoad;
				}
				else if(State == PageStateHolder.PageStates.InitialLoad && this.Page.Request.Params["type"] != null)
				{
					// Dropping the old sample makes the control's TestSet getter create an empty
					// DataSet.
					Session["TestDataSet"] = null;
				
					Configuration config = new Configuration();
					ConfigurationManager manager = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
					manager.RetrieveConfiguration(config);

					ImportTest_GetSampleCtrl1.Configuration = config;
					// Enum.Parse ignores case here but throws if the type parameter is not a
					// SourceType name.
					ImportTest_GetSampleCtrl1.testType = (Zallavio.SearchEngine.Index.IndexableSources.SourceType)Enum.Parse(typeof(Zallavio.SearchEngine.Index.IndexableSources.SourceType), this.Page.Request.Params["type"], true);
					ImportTest_GetSampleCtrl1.location = this.Page.Request.Params["location"];
					ImportTest_GetSampleCtrl1.query = this.Page.Request.Params["query"];
					ImportTest_GetSampleCtrl1.uniqueField = this.Page.Request.Params["uniqueField"];
					ImportTest_GetSampleCtrl1.resultURL = this.Page.Request.Params["resultURL"];
					ImportTest_GetSampleCtrl1.extensionData = Zallavio.SearchEngine.Web.ConfigurationEditor.Web.MoreOptionsControl.GetData(this.Page.Request.Params["moreOptionsID"],this.Page);

					ImportTest_GetSampleCtrl1_StartImport(null, null);

				}
			}
		}

		//while import is running, reload page to keep updating view
		private void DelayReload()
		{
			// importCancelled starts false, so the reload goes ahead unless other script on the
			// page sets it.
			Page.RegisterStartupScript("repost", @"<script>var importCancelled=false;setTimeout('reloadPage()', "+refreshPeriod.ToString()+"); function reloadPage(){blockUnload=true;if(!importCancelled)location.replace('ImportTestPage.aspx');}</script>");
		}

		private void StartProcess()
		{
			OperationLogViewer1.Log = "";
			activeControl.OnProcessStart();

			if(inactiveControl != null)
			    inactiveControl.Disable();
		
			State = PageStateHolder.PageStates.ReloadRunning;
			activeControl.StoreControlViewState();
			if(inactiveControl != null)
				inactiveControl.StoreControlViewState();

			// DoProcess runs on a thread pool thread while this request returns and the page
			// starts reloading.
			StartAsync();

			DelayReload();
		}

		private void EndProcess()
		{
			activeControl.OnProcessEnd(); 
			State = PageStateHolder.PageStates.ReloadFinishing;
			activeControl.StoreControlViewState();
			
			if(inactiveControl != null)
				inactiveControl.StoreControlViewState();
			
			DelayReload(); 	
		}

		/// <summary>
		/// Each of these run in a delegate callback function. Need to use EndInvoke at end of callback.
		/// Callback is defined for each method. Can put any type of data you want to in the callback at the 
		/// end (for example the webpage)
		/// </summary>
		/// <returns></returns>
		private IAsyncResult StartAsync()
		{
			delegateWrapper d = new delegateWrapper(activeControl.DoProcess);
			IAsyncResult ar = d.BeginInvoke(RunnableProcesses.Import, new AsyncCallback(MyCallback), null);
			return ar;
		}
		
		private delegate void delegateWrapper(RunnableProcesses proc);

		/// <summary>
		/// Runs on the worker thread once DoProcess returns; EndInvoke pairs with BeginInvoke and
		/// rethrows any exception DoProcess let escape.
		/// </summary>
		private void MyCallback(IAsyncResult ar)
		{
			System.Runtime.Remoting.Messaging.AsyncResult asyncResult = (System.Runtime.Remoting.Messaging.AsyncResult)ar;
		    delegateWrapper d = (delegateWrapper)asyncResult.AsyncDelegate;
			d.EndInvoke(ar);
			// Stores ReloadFinishing in session so the next reload takes the finishing branch.
			EndProcess();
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

		private void ImportTest_GetSampleCtrl1_StartImport(object sender, System.EventArgs e)
		{
			activeControl = ImportTest_GetSampleCtrl1; 
			StartProcess();
		}
	}
}
