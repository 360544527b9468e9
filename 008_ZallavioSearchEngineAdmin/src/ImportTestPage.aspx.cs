/*
 * Runs an import sample test in the background and watches for its end by reloading itself on a
 * timer. A first visit carrying a type parameter loads the configuration, copies the source
 * settings from the request into the sample control and starts its DoProcess through a delegate.
 * Progress is kept in session as a PageStateHolder state moving from InitialLoad to ReloadRunning,
 * ReloadFinishing, ReloadFinished and back to InitialLoad, and each reload restores the control's
 * label texts from session. The delegate's callback moves the state to ReloadFinishing when the
 * work returns.
 */
namespace Zallavio.SearchEngine.Admin
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;

	public class ImportTestPage : AdminWebPage
	{

        protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected OperationLogViewer OperationLogViewer1;
		protected ImportTest_GetSampleCtrl ImportTest_GetSampleCtrl1;

		/// <summary>
		/// Milliseconds between automatic reloads, written into the setTimeout call of DelayReload.
		/// </summary>
		private int refreshPeriod=1000;
		/// <summary>
		/// Kept in session as the marker "getsample" because page instances do not survive between
		/// requests; setting any other control clears the marker.
		/// </summary>
		private AsyncableUserControl activeControl 
		{ 
			get
			{
				if ((string)Session["importtest_activeControl"]=="getsample")
					return ImportTest_GetSampleCtrl1;
				
				return null;
			}
			set
			{
				if (value==ImportTest_GetSampleCtrl1)
					Session["importtest_activeControl"]="getsample";
				else
					Session["importtest_activeControl"]=null;

			}

		}

		/// <summary>
		/// The complement of activeControl: with one control, exactly one of the two properties
		/// returns it and the other returns null.
		/// </summary>
		private AsyncableUserControl inactiveControl
		{
			get
			{
				if ((string)Session["importtest_activeControl"]!="getsample")
					return ImportTest_GetSampleCtrl1;

				return null;
			}
		}
		
		/// <summary>
		/// Stored under the class name plus "PageState"; the first read creates an InitialLoad
		/// holder, and the setter replaces the holder instead of changing it.
		/// </summary>
		private PageStateHolder.PageStates State 
		{
			get
			{
				if(Session[this.GetType().Name+"PageState"]==null)
					Session[this.GetType().Name+"PageState"]=new PageStateHolder(PageStateHolder.PageStates.InitialLoad);
				return ((PageStateHolder)Session[this.GetType().Name+"PageState"]).State;
			}
			set
			{
				Session[this.GetType().Name+"PageState"]=new PageStateHolder(value);
			}
		}
		

		protected void Page_Load(object sender, System.EventArgs e)
		{
			
			Setup();

			// The timed reloads are plain GET requests through location.replace, so they always
			// take this non-postback path.
			if(!IsPostBack)
			{
				OperationLogViewer1.Visible=false;

				// While the background work runs, each reload only restores the labels and
				// schedules the next reload.
				if(State==PageStateHolder.PageStates.ReloadRunning)
				{
					if (activeControl!=null) activeControl.RestoreControlViewState();
					if (inactiveControl!=null) inactiveControl.RestoreControlViewState();

					DelayReload();

					return;
				}

				// Runs once after the callback has ended the work: OnProcessEnd is called again on
				// a request thread and one more reload is scheduled to show the final state.
				if(State==PageStateHolder.PageStates.ReloadFinishing)
				{
					if (activeControl!=null) activeControl.RestoreControlViewState();
					if (inactiveControl!=null) inactiveControl.RestoreControlViewState();

					activeControl.OnProcessEnd();
					State = PageStateHolder.PageStates.ReloadFinished;
					DelayReload();

					return;
				}

				// Last step of the cycle: re-enables the other control and resets to InitialLoad
				// without scheduling another reload, so polling stops.
				if(State==PageStateHolder.PageStates.ReloadFinished)
				{
					if (activeControl!=null) activeControl.RestoreControlViewState();
					if (inactiveControl!=null) inactiveControl.RestoreControlViewState();

					if (inactiveControl!=null)  inactiveControl.Enable();		
					State = PageStateHolder.PageStates.InitialLoad;

					return;
				}

				// Clearing TestDataSet makes the sample control's TestSet getter create an empty
				// DataSet for this run.
				if(State==PageStateHolder.PageStates.InitialLoad && Page.Request.Params["type"]!=null) //as with a cancel
				{
                    Session["TestDataSet"]=null;
					
					Configuration configuration = new Configuration();
                    ConfigurationManager man = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
                    man.RetrieveConfiguration(configuration);
					ImportTest_GetSampleCtrl1.Configuration = configuration;
					// The source settings come from the query string or form; the parse throws if
					// "type" is not a known type name.
					ImportTest_GetSampleCtrl1.testType = (Zallavio.SearchEngine.Index.IndexableSources.SourceType)Enum.Parse(typeof(Zallavio.SearchEngine.Index.IndexableSources.SourceType),Page.Request.Params["type"],true);
					ImportTest_GetSampleCtrl1.location = Page.Request.Params["location"];
					ImportTest_GetSampleCtrl1.query = Page.Request.Params["query"];
					ImportTest_GetSampleCtrl1.uniqueField = Page.Request.Params["uniqueField"];
					ImportTest_GetSampleCtrl1.resultURL = Page.Request.Params["resultURL"];
					ImportTest_GetSampleCtrl1.extensionData = Zallavio.SearchEngine.Web.ConfigurationEditor.Web.MoreOptionsControl.GetData(Page.Request.Params["moreOptionsID"],Page);

					ImportTest_GetSampleCtrl1_StartImport(null,null);
				}
			}
		}
		

		
        #region Async Methods

        /// <summary>
        /// After refreshPeriod milliseconds the page replaces itself, adding no history entry,
        /// unless client script has set importCancelled to true.
        /// </summary>
        private void DelayReload()
        {
			ScriptRegisterWrapper.RegisterStartupScript(Page, "repost","<script>var importCancelled=false;setTimeout('reloadPage()', "+refreshPeriod+"); function reloadPage(){blockUnload=true;if(!importCancelled)location.replace('ImportTestPage.aspx');}</script>");
        }
        
        /// <summary>
        /// State and labels are stored before the work starts so that the first reload already sees
        /// ReloadRunning and finds the session keys RestoreControlViewState reads.
        /// </summary>
        private void StartProcess() 
        {
            activeControl.OnProcessStart();
			if (inactiveControl!=null) inactiveControl.Disable();
			State=PageStateHolder.PageStates.ReloadRunning;
			activeControl.StoreControlViewState();
			if (inactiveControl!=null) inactiveControl.StoreControlViewState();
			StartAsync();
			DelayReload();
        }

        private void EndProcess()
        {
            activeControl.OnProcessEnd();
			State=PageStateHolder.PageStates.ReloadFinishing;
			activeControl.StoreControlViewState();
			if (inactiveControl!=null) inactiveControl.StoreControlViewState();
			DelayReload();
        }

        private delegate void StartDelegate(RunnableProcesses proc);
        /// <summary>
        /// BeginInvoke runs DoProcess on a thread-pool thread with RunnableProcesses.Import and
        /// calls MyCallback when it returns.
        /// </summary>
        private IAsyncResult StartAsync()
        {
            StartDelegate staDel = new StartDelegate(activeControl.DoProcess);    
			return staDel.BeginInvoke(RunnableProcesses.Import, new AsyncCallback(MyCallback), null);
		} 

		/// <summary>
		/// EndInvoke completes the call and rethrows anything DoProcess threw; EndProcess then runs
		/// on the worker thread and writes the session state the next reload reads.
		/// </summary>
		private void MyCallback(IAsyncResult ar)
		{
			System.Runtime.Remoting.Messaging.AsyncResult result  = (System.Runtime.Remoting.Messaging.AsyncResult) ar;
			StartDelegate del = (StartDelegate)result.AsyncDelegate;  
			del.EndInvoke(ar);		
            EndProcess();
		}
        #endregion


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

		/// <summary>
		/// The active marker must be set first, since StartProcess and StartAsync read the control
		/// back through activeControl.
		/// </summary>
		private void ImportTest_GetSampleCtrl1_StartImport(object sender, System.EventArgs e)
		{
			activeControl = ImportTest_GetSampleCtrl1;
			StartProcess();
		}
	}
}
