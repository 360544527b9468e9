/*
 * Runs a sample import test on a background thread and keeps the browser polling until it
 * finishes. A first GET with a "type" parameter reads the stored configuration and the source
 * parameters into the sample control, then starts the test. StartProcess sets the session state to
 * ReloadRunning, saves the controls' label text, launches DoProcess through a delegate's
 * BeginInvoke, and emits a script that reloads the page after refreshPeriod. Each reload restores
 * the saved labels. Once the callback's EndProcess sets ReloadFinishing, later reloads move the
 * state to ReloadFinished and then back to InitialLoad. This state lives in the session, so each
 * session runs one test at a time.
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
	using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
	using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;
	using Zallavio.SearchEngine.Documents;

	/// <summary>
	///		Summary description for ImportTestPage.
	/// </summary>
	public class ImportTestPage : AdminWebPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected OperationLogViewer OperationLogViewer1;
        protected ImportTest_GetSampleCtrl ImportTest_GetSampleCtrl1;

		/// <summary>
		/// Milliseconds passed to setTimeout in DelayReload, so the page reloads about once a
		/// second while a test runs.
		/// </summary>
		private int refreshPeriod=1000; //time between page refreshes

        /// <summary>
        /// Stores which control owns the running process as a session string, because each reload
        /// builds new control instances; only "getsample" maps back to a control, and any other
        /// value reads as null.
        /// </summary>
        private AsyncableUserControl activeControl
        {
            get
            {
                if (Session["importtest_activeControl"] as string == "getsample")
                    return ImportTest_GetSampleCtrl1;
                return null;
            }
            set
            {
                if (value == ImportTest_GetSampleCtrl1)
                    Session["importtest_activeControl"] = "getsample";
                else
                    Session["importtest_activeControl"] = null;
            }
        }

        /// <summary>
        /// Returns the sample control when it is not the active one and null while it is, so with
        /// this single control exactly one of activeControl and inactiveControl is non-null.
        /// </summary>
        private AsyncableUserControl inactiveControl
        {
            get
            {
                    if (Session["importtest_activeControl"] as string != "getsample")
                        return ImportTest_GetSampleCtrl1;
                    return null; 
            }
        }

        /// <summary>
        /// The key combines the runtime type name with "PageState", so pages using the same pattern
        /// keep separate states; the first read stores and returns InitialLoad.
        /// </summary>
        private PageStateHolder.PageStates State {
			get {
				if(Session[this.GetType().Name+"PageState"]==null)
					Session[this.GetType().Name+"PageState"]=new PageStateHolder(PageStateHolder.PageStates.InitialLoad);
				return ((PageStateHolder)Session[this.GetType().Name+"PageState"]).State;
			}
			set{
				Session[this.GetType().Name+"PageState"]=new PageStateHolder(value);
			}
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
            this.Setup();

			// Postbacks skip this state machine; only the first request and the GETs issued by the
			// reload script advance it.
			if (!IsPostBack)
			{
				OperationLogViewer1.Visible=false;
				// While running, the page only restores labels and schedules another reload; only
				// the background callback moves the state on.
				if(this.State==PageStateHolder.PageStates.ReloadRunning)
				{
					if (activeControl != null)
						activeControl.RestoreControlViewState();
					if (inactiveControl != null)
						inactiveControl.RestoreControlViewState();
					DelayReload();
				}
				else if(this.State==PageStateHolder.PageStates.ReloadFinishing)
				{					
					if (activeControl != null)
						activeControl.RestoreControlViewState();
					if (inactiveControl != null)
						inactiveControl.RestoreControlViewState();
					// The end hook runs here on a request thread after the callback's EndProcess,
					// and one more reload then shows the finished result.
					this.activeControl.OnProcessEnd();
					State=PageStateHolder.PageStates.ReloadFinished;
					DelayReload();
				}
				else if(this.State==PageStateHolder.PageStates.ReloadFinished)
				{
					if (activeControl != null)
						activeControl.RestoreControlViewState();
					if (inactiveControl != null)
						inactiveControl.RestoreControlViewState();
					if (inactiveControl != null)
                        inactiveControl.Enable();
					// Returning to InitialLoad lets the next request carrying a "type" parameter
					// start a new test.
					State=PageStateHolder.PageStates.InitialLoad;
				}
				else
				{
					if(this.State==PageStateHolder.PageStates.InitialLoad && Page.Request.Params["type"] != null)
					{
						// Dropping the previous DataSet makes the control's TestSet getter create
						// an empty one, so old sample rows do not show.
						Session["TestDataSet"]=null;

                        Configuration config = new Configuration();
                        ConfigurationManager cm = new ConfigurationManager(Zallavio.SearchEngine.Admin.IndexDirectory.AbsoluteFilePath);
                        cm.RetrieveConfiguration(config);
                        this.ImportTest_GetSampleCtrl1.Configuration = config;
                        // Parsing ignores case, so "type" can name a SourceType member in any
                        // letter case; a value that matches no member throws here.
                        this.ImportTest_GetSampleCtrl1.testType = (Zallavio.SearchEngine.Index.IndexableSources.SourceType)Enum.Parse(typeof(Zallavio.SearchEngine.Index.IndexableSources.SourceType), Page.Request.Params["type"], true);
                        this.ImportTest_GetSampleCtrl1.location = this.Page.Request.Params["location"];
                        this.ImportTest_GetSampleCtrl1.query = this.Page.Request.Params["query"];
                        this.ImportTest_GetSampleCtrl1.uniqueField = this.Page.Request.Params["uniqueField"];
                        this.ImportTest_GetSampleCtrl1.resultURL = this.Page.Request.Params["resultURL"];
                        // moreOptionsID selects the extra-options hashtable that the
                        // Import_MoreOptions popup saved through MoreOptionsControl.SetData.
                        this.ImportTest_GetSampleCtrl1.extensionData = MoreOptionsControl.GetData(this.Page.Request.Params["moreOptionsID"], this.Page);

						// Called directly with null arguments, since the handler uses neither.
						ImportTest_GetSampleCtrl1_StartImport(null,null);
					}


				}
			}
        }


		/// <summary>
		/// Reloads this page after the refresh period.
		/// </summary>
		private void DelayReload()
		{
			// location.replace reloads without adding a history entry, so repeated polling does
			// not fill the back list; client code can stop the reload by setting importCancelled
			// to true.
			ScriptRegisterWrapper.RegisterStartupScript(this.Page,
				"repost","<script>var importCancelled=false;" +
				"setTimeout('reloadPage()', " + this.refreshPeriod +"); " +
				"function reloadPage(){blockUnload=true;if(!importCancelled)location.replace('ImportTestPage.aspx');}</script>");
		}

		protected override void OnInit(EventArgs e)
		{
            InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{    
		}

		/// <summary>
		/// Matches DoProcess's signature so it can run on a thread-pool thread through BeginInvoke.
		/// </summary>
		private delegate void StartDelegate(RunnableProcesses proc);


		/// <summary>
		/// Called whenever this page is to start a process.
		/// </summary>
		private void StartProcess()
		{
            this.activeControl.OnProcessStart();
            if (inactiveControl != null)
                inactiveControl.Disable();

			// The state is set and the labels are stored before the process starts, so the first
			// reload restores the text as it was at start.
			this.State=PageStateHolder.PageStates.ReloadRunning;
            this.activeControl.StoreControlViewState();
            if (inactiveControl != null)
                inactiveControl.StoreControlViewState();

            StartAsync();

			this.DelayReload();
		}

		/// <summary>
		/// Called whenever this page is to end a process
		/// </summary>
		private void EndProcess()
		{
			// Runs on the background thread from MyCallback; storing the labels here captures what
			// DoProcess wrote, such as "Finished.", for the next reload to restore.
			this.activeControl.OnProcessEnd();
			this.State=PageStateHolder.PageStates.ReloadFinishing;
			this.activeControl.StoreControlViewState();
            if (inactiveControl != null)
                inactiveControl.StoreControlViewState();
            this.DelayReload();
		}

		/// <summary>
		/// Begins the active control's process asynchronously
		/// </summary>
		IAsyncResult StartAsync()
		{
			StartDelegate del = new StartDelegate(activeControl.DoProcess);

			// MyCallback receives the result when DoProcess returns; the returned IAsyncResult is
			// not used by the caller.
			return del.BeginInvoke(RunnableProcesses.Import, new AsyncCallback(MyCallback), null);
		}

		// Called when async process is completed
		void MyCallback(IAsyncResult ar)
		{
			// A delegate's BeginInvoke hands back a remoting AsyncResult, whose AsyncDelegate is
			// the same delegate, so EndInvoke can be paired with it; EndInvoke rethrows any
			// exception DoProcess let escape.
			System.Runtime.Remoting.Messaging.AsyncResult asyncResult = (System.Runtime.Remoting.Messaging.AsyncResult)ar;
			StartDelegate del = (StartDelegate) asyncResult.AsyncDelegate;

			del.EndInvoke(ar);

			this.EndProcess();
		}

		private void ImportTest_GetSampleCtrl1_StartImport(object sender, EventArgs e)
		{
            // Must be set before StartProcess, which reads the active control back from the
            // session.
            activeControl = ImportTest_GetSampleCtrl1;
			StartProcess();
		}
	}
}
