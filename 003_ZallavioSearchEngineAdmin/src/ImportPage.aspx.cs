using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Runtime.Remoting.Messaging;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.Index;


namespace Zallavio.SearchEngine.Admin
{
    /// <summary>
    /// Runs import, delete and update on a background delegate and polls by reloading the page
    /// until it ends. The state, the active control and the progress live in session across
    /// reloads.
    /// </summary>
    public class ImportPage : AdminWebPage
    {
        protected Zallavio.SearchEngine.Admin.OperationLogViewer OperationLogViewer1;
        protected Zallavio.SearchEngine.Admin.Import_AddSourceCtrl ImportDB_AddSourceCtrl1;
        protected Zallavio.SearchEngine.Admin.Import_ExistingSourcesCtrl ImportDB_ExistingSourcesCtrl1;

        /// <summary>
        /// Milliseconds between reloads, passed to setTimeout.
        /// </summary>
        private int refreshPeriod = 2000;


        /// <summary> Gets the control corresponding to the current state /// </summary>
        private AsyncableUserControl activeControl
        {
            get
            {
                // The active control is stored as a string key so it survives reloads; any other
                // value gives null.
                if (((string)Session["activeControl"]) == "addsource")
                    return this.ImportDB_AddSourceCtrl1; //add control
                else if (((string)Session["activeControl"]) == "existingsources")
                    return this.ImportDB_ExistingSourcesCtrl1; //delete control
                else return null;
            }
            set
            {
                if (value == this.ImportDB_AddSourceCtrl1)
                    Session["activeControl"] = "addsource"; //add control
                else if (value == this.ImportDB_ExistingSourcesCtrl1)
                    Session["activeControl"] = "existingsources"; //delete control
                else Session["activeControl"] = null;
            }
        }

        /// <summary> Gets the not-active control /// </summary>
        private AsyncableUserControl inactiveControl
        {
            get
            {
                // Returns the add-source control whenever it is not the active one, including when
                // none is active.
                if (((string)Session["activeControl"]) != "addsource")
                    return this.ImportDB_AddSourceCtrl1; //add control
                else if (((string)Session["activeControl"]) != "existingsources")
                    return this.ImportDB_ExistingSourcesCtrl1; //delete control
                else return null;
            }
        }

        /// <summary> Defines the gets and set for when the state of the page is changed /// </summary>
        private PageStateHolder.PageStates State
        {
            get
            {
                // Created lazily as InitialLoad; the setter always replaces the holder.
                if (Session["PageState"] == null) Session["PageState"] = new PageStateHolder(PageStateHolder.PageStates.InitialLoad);
                return ((PageStateHolder)Session["PageState"]).State;
            }
            set
            {
                Session["PageState"] = new PageStateHolder(value);
            }
        }

        #region Page events
        private void Page_Load(object sender, System.EventArgs e)
        {
            Setup();

            // Event subscriptions do not persist between requests, so they are attached on every
            // load before postback events fire.
            this.ImportDB_AddSourceCtrl1.StartImport += new EventHandler(ImportDB_AddSourceCtrl1_StartImport);
            this.ImportDB_AddSourceCtrl1.CancelImport += new EventHandler(ImportDB_AddSourceCtrl1_CancelImport);
            this.ImportDB_AddSourceCtrl1.ImportExceptionOccurred += new EventHandler(this.OperationLogViewer1.ImportExceptionOccurred);

            this.ImportDB_ExistingSourcesCtrl1.StartDelete += new EventHandler(ImportDB_ExistingSourcesCtrl1_StartDelete);
            this.ImportDB_ExistingSourcesCtrl1.StartUpdate += new EventHandler(ImportDB_ExistingSourcesCtrl1_StartUpdate);
            this.ImportDB_ExistingSourcesCtrl1.CancelUpdate += new EventHandler(ImportDB_ExistingSourcesCtrl1_CancelUpdate);
            this.ImportDB_ExistingSourcesCtrl1.SourceSelected += new EventHandler(ImportDB_ExistingSourcesCtrl1_SourceSelected);
            this.ImportDB_ExistingSourcesCtrl1.ImportExceptionOccurred += new EventHandler(this.OperationLogViewer1.ImportExceptionOccurred);

            // The reloads are GET requests. ReloadRunning reloads again each time. After
            // EndProcess sets ReloadFinishing, one load calls OnProcessEnd and sets
            // ReloadFinished. The final load shows the log and re-enables the inactive control,
            // with no further reload.
            if (!IsPostBack)
            {
                this.OperationLogViewer1.Visible = false;
                if (this.State == PageStateHolder.PageStates.ReloadRunning)
                {   // page has just been reloaded, restore control state and continue control process
                    // If the active control is lost from session, the page returns to InitialLoad
                    // after one more reload.
                    if (this.activeControl == null)
                    {
                        this.State = PageStateHolder.PageStates.InitialLoad;
                        this.DelayReload();
                    }
                    else
                    {
                        this.activeControl.RestoreControlViewState();
                        this.inactiveControl.RestoreControlViewState();
                        this.DelayReload();
                    }
                }
                else if (this.State == PageStateHolder.PageStates.ReloadFinishing)
                {   // page has just been reloaded & a process has just been completed
                    if (this.activeControl != null)
                    {   // restore control state
                        this.activeControl.RestoreControlViewState();
                        this.inactiveControl.RestoreControlViewState();
                        this.activeControl.OnProcessEnd();
                    }
                    this.State = PageStateHolder.PageStates.ReloadFinished;
                    this.DelayReload(); //reload again
                }
                else if (this.State == PageStateHolder.PageStates.ReloadFinished)
                {   // page has been reloaded after completion of process
                    if (this.activeControl != null)
                    {   // restore control state, notifying controls the process is complete
                        this.activeControl.RestoreControlViewState();
                        this.inactiveControl.RestoreControlViewState();
                        this.inactiveControl.Enable();
                    }
                    this.OperationLogViewer1.Visible = (this.OperationLogViewer1.Log.Length > 0);
                    this.OperationLogViewer1.ResetAfterRender(); // blank control so as not to store text
                }

                //update progress if necessary
                if (Session["DocumentImporter"] != null && !this.Page.IsPostBack && this.State != PageStateHolder.PageStates.InitialLoad && !(this.State == PageStateHolder.PageStates.ReloadFinishing))
                    this.activeControl.Progress = ((DocumentImporter)Session["DocumentImporter"]).ItemsImported.ToString();
                else
                    if(Session["Progress"] != null)
                        this.activeControl.Progress = Session["Progress"].ToString();
            }
        }

        #endregion Page events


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
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion


        private void DelayReload()
        {	// register a javascript delayed reload operation
            // The "repost" key means a second registration in the same request adds no second
            // script. importCancelled lets client script stop the reload, and location.replace
            // reloads without form data or a history entry.
            this.Page.RegisterStartupScript("repost", "<script>"
                + "var importCancelled=false;"
                + @"setTimeout('reloadPage()', " + this.refreshPeriod + "); "
                + "function reloadPage(){blockUnload=true;if(!importCancelled)location.replace('ImportPage.aspx');}" //hacked to not send resubmit info, destroying status page
                + "</script>");
        }

        /// <summary>
        /// The state is set before the process starts, so a process that ends quickly cannot have
        /// its ReloadFinishing overwritten by ReloadRunning.
        /// </summary>
        private void StartProcess(RunnableProcesses proc)
        {
            // UI feedback
            this.OperationLogViewer1.Log = ""; // clear log view
            this.activeControl.OnProcessStart();
            // The other control stays disabled until the ReloadFinished load enables it.
            this.inactiveControl.Disable();

            // change state
            this.State = PageStateHolder.PageStates.ReloadRunning;

            // process the data import in IAsync thread
            StartAsync(proc);

            // delay for reload
            this.DelayReload();

            //Store control info
            this.activeControl.StoreControlViewState();
            this.inactiveControl.StoreControlViewState();
        }

        /// <summary>
        /// Runs on the callback thread, not in a request; its effects reach the user through
        /// session and the stored control state on the next reload.
        /// </summary>
        private void EndProcess()
        {	// notify controls of process end and perform necessary UI update
            this.activeControl.OnProcessEnd();

            // change state
            this.State = PageStateHolder.PageStates.ReloadFinishing;

            //Store control info
            this.activeControl.StoreControlViewState();
            this.inactiveControl.StoreControlViewState();

            // re-enable operation buttons on the reloaded page
            DelayReload();
        }

        private delegate void StartDelegate(RunnableProcesses proc);
        private System.IAsyncResult StartAsync(RunnableProcesses proc)
        {	// create the delegate from the active control
            // The delegate is bound to the control that is active when the process starts.
            StartDelegate startDelegate = new StartDelegate(this.activeControl.DoProcess);

            // begin the process
            IAsyncResult result = startDelegate.BeginInvoke(proc, new AsyncCallback(MyCallback), null);
            return result;
        }
        private void MyCallback(IAsyncResult ar)
        {	// recover thread context for the delegate invoke
            AsyncResult async = (AsyncResult)ar;
            StartDelegate dlgt = (StartDelegate)async.AsyncDelegate;

            // end - exceptions on the thread are flagged
            dlgt.EndInvoke(ar);

            EndProcess();
        }

        #region Event handlers
        private void ImportDB_AddSourceCtrl1_StartImport(object sender, EventArgs e)
        {
            // StartProcess and StartAsync read activeControl, so it has to be set first.
            this.activeControl = this.ImportDB_AddSourceCtrl1;
            StartProcess(RunnableProcesses.Import);
        }
        private void ImportDB_AddSourceCtrl1_CancelImport(object sender, System.EventArgs e)
        {
            this.activeControl = this.ImportDB_AddSourceCtrl1;
            // Cancelling starts no process; it only schedules the reload.
            DelayReload();
        }

        private void ImportDB_ExistingSourcesCtrl1_StartDelete(object sender, EventArgs e)
        {
            this.activeControl = this.ImportDB_ExistingSourcesCtrl1;
            StartProcess(RunnableProcesses.Delete);
        }
        private void ImportDB_ExistingSourcesCtrl1_StartUpdate(object sender, EventArgs e)
        {
            this.activeControl = this.ImportDB_ExistingSourcesCtrl1;
            StartProcess(RunnableProcesses.Update);
        }
        private void ImportDB_ExistingSourcesCtrl1_CancelUpdate(object sender, System.EventArgs e)
        {
            this.activeControl = this.ImportDB_ExistingSourcesCtrl1;
            DelayReload();
        }
        private void ImportDB_ExistingSourcesCtrl1_SourceSelected(object sender, EventArgs e)
        {
            // Copies the selected existing source into the add-source control.
            this.ImportDB_AddSourceCtrl1.SetSelectedSource(this.ImportDB_ExistingSourcesCtrl1.SelectedSource);
        }

        #endregion Event handlers
    }



    /// <summary>
    /// Class describing the ImportPage state
    /// </summary>
    internal class PageStateHolder
    {
        /// <summary>
        /// Listed in the order of a run's lifecycle.
        /// </summary>
        public enum PageStates { InitialLoad, ReloadRunning, ReloadFinishing, ReloadFinished }
        public PageStates State;
        public PageStateHolder(PageStates state)
        {
            this.State = state;
        }
    }
}
