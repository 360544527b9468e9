/*
 * Drives the admin panel that re-imports or deletes sources already recorded in the search index.
 * Each load reads the configuration from the session's index directory and fetches the existing
 * source records. On the first request it also fills the list box with an 'All' entry followed by
 * each record's text. Update and delete clicks only raise events; the host later calls DoProcess,
 * which reads the record kept in Session["SelectedSource"] and runs the work through a
 * DocumentImporter. Enable/Disable and OnProcessStart/OnProcessEnd switch the buttons for each
 * phase, and StoreControlViewState/RestoreControlViewState carry label text, selection and button
 * states through the session between requests.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Zallavio.SearchEngine.Web;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.Documents;

namespace Zallavio.SearchEngine.Admin
{
	public class Import_ExistingSourcesCtrl : System.Web.UI.UserControl,AsyncableUserControl
	{
		/// <summary>
		/// StartUpdate, CancelUpdate and StartDelete are raised with null event args,
		/// SourceSelected gets an empty EventArgs, and ImportExceptionOccurred passes on the
		/// importer's ReaderExceptionOccurredEventArgs.
		/// </summary>
		public event EventHandler StartUpdate;
        public event EventHandler CancelUpdate;
        public event EventHandler StartDelete;
        public event EventHandler SourceSelected;
        public event EventHandler ImportExceptionOccurred;

        protected Label title;
        protected Label MessageLabel;
        protected Label numberOfRecords;
        protected Button UpdateBT;
        protected Button DeleteBT;
        protected Button stopBT;
        protected Label ErrorMessageLabel;
        protected ListBox SourcesLB;

        private Configuration _configuration = null;

        /// <summary>
        /// Created on first access and filled by Page_Load from the index directory's
        /// configuration; every DocumentImporter here is built from this instance, so anything that
        /// runs before Page_Load sees it before RetrieveConfiguration has filled it.
        /// </summary>
        internal Configuration Configuration
        {
            get 
            {
                if (_configuration == null)
                    _configuration = new Configuration();
                return _configuration; 
            }
        }
        /// <summary>
        /// Replaced on every load with the importer's current records; the list-box lookup searches
        /// this list, so a record that has disappeared since the list was filled can no longer be
        /// resolved.
        /// </summary>
        ArrayList existingSources = new ArrayList();
        
        public ArrayList ExistingSources
        {
            get { return existingSources; }
            set { existingSources = value; }
        }
        /// <summary>
        /// Write-only: the value is shown after a fixed prefix, e.g. setting "42" displays "Items
        /// imported: 42".
        /// </summary>
        public string Progress
        {
            set {MessageLabel.Text = "Items imported: " + value; }
        }

        /// <summary>
        /// Provides access to current session's IndexDirectory, and maintains the 
        /// FlexiFilePath resolver to point to the current page.
        /// </summary>
        protected FlexiFilePath IndexDirectory
        {
            get 
            {
                // The first access in a session builds the path from the app setting, falling back
                // to ~/IndexDirectory when the setting is missing or empty. Later accesses reuse
                // the stored object and only point its resolver at the current page, because the
                // session outlives the page it was created with.
                if (Session["IndexDirectory"] == null)
                {
                    string dir = "~/IndexDirectory";
                    if (System.Configuration.ConfigurationSettings.AppSettings["zallavio-search-admin-default-directory"] != null && System.Configuration.ConfigurationSettings.AppSettings["zallavio-search-admin-default-directory"].Length > 0)
                        dir = System.Configuration.ConfigurationSettings.AppSettings["zallavio-search-admin-default-directory"];
                    FlexiFilePath ffp = new FlexiFilePath(dir, this.Page);
                    Session["IndexDirectory"] = ffp;
                }
                else
                    (Session["IndexDirectory"] as FlexiFilePath).UpdateResolver(this.Page);

                return (Session["IndexDirectory"] as FlexiFilePath); 
            }
            set
            {
                Session["IndexDirectory"] = value;
            }
        }
		  
		private void Page_Load(object sender, System.EventArgs e)
		{
            // Runs on every request, postbacks included, so ExistingSources is current before any
            // event handler or DoProcess looks records up.
            ConfigurationManager configManager = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
            configManager.RetrieveConfiguration(Configuration);

            DocumentImporter reIndexer = new DocumentImporter(Configuration);
            
            ExistingSources = reIndexer.GetIndexableSourceRecords();

            // Each of these sets the client-side blockUnload flag before the postback starts.
            UpdateBT.Attributes["onClick"] = "blockUnload=true;";
            DeleteBT.Attributes["onClick"] = "blockUnload=true;";
            stopBT.Attributes["onClick"] = "blockUnload=true;";
            SourcesLB.Attributes["onchange"] = "blockUnload=true;";
    
            // The list is filled only on the first request, so a source added later appears only
            // after a non-postback load.
            if (!IsPostBack)
            {
                FillSourceList();
            }
		}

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
            this.SourcesLB.SelectedIndexChanged += new System.EventHandler(this.SourcesLB_SelectedIndexChanged);
            this.UpdateBT.Click += new System.EventHandler(this.UpdateBT_Click);
            this.stopBT.Click += new System.EventHandler(this.stopBT_Click);
            this.DeleteBT.Click += new System.EventHandler(this.DeleteBT_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }

        private void SourcesLB_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The selection is resolved back to a record through its ToString text. Re-selecting
            // by that same text ties list item values to record.ToString(). An entry whose source
            // is no longer loaded resolves to null and leaves nothing selected.
            Session["SelectedSource"] = GetIndexableSourceRecordFromSelectedItem(SourcesLB.SelectedItem);
            if (Session["SelectedSource"] != null)
            {
                SourcesLB.SelectedValue = Session["SelectedSource"].ToString();
                UpdateNumberRecords();
            }

            if (SourceSelected != null)
                SourceSelected(this, new System.EventArgs());
        }

        public Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord SelectedSource
        {
            get { return Session["SelectedSource"] as Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord; }
        }
        /// <summary>
        /// Asks a fresh importer for the document count of the session's selected record; its
        /// caller checks that the record is non-null first.
        /// </summary>
        private void UpdateNumberRecords()
        {
            DocumentImporter reIndexer = new DocumentImporter(Configuration);
            int numberOfDocuments = reIndexer.GetNumberOfDocumentsFromIndexableSource((Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord)Session["SelectedSource"]);
            numberOfRecords.Text = "Number of records: " + numberOfDocuments.ToString();
        }
        private void UpdateBT_Click(object sender, System.EventArgs e)
        {
            if (StartUpdate != null)
                StartUpdate(this, null);
        }

        private void DeleteBT_Click(object sender, System.EventArgs e)
        {
            if (StartDelete != null)
                StartDelete(this, null);
        }

        /// <summary>
        /// Raises CancelUpdate first, then cancels the import whose importer DoUpdate stored in the
        /// session; when no import is running that slot is null and only the event fires.
        /// </summary>
        private void stopBT_Click(object sender, System.EventArgs e)
        {
            if (CancelUpdate != null)
                CancelUpdate(this, null);

            if (Session["DocumentImporter"] != null)
            {
                (Session["DocumentImporter"] as DocumentImporter).Cancel();
            }
        }

        /// <summary>
        /// Disable switches everything off, including the stop button, and clears both messages;
        /// Enable also leaves stop off because nothing is running yet.
        /// </summary>
        public void Disable()
        {
            DeleteBT.Enabled=false;
            UpdateBT.Enabled=false;
            stopBT.Enabled = false;
            MessageLabel.Text="";
            SourcesLB.Enabled=false;
            ErrorMessageLabel.Text = "";
        }

        public void Enable()
        {
            DeleteBT.Enabled = true;
            UpdateBT.Enabled = true;
            stopBT.Enabled = false;
            SourcesLB.Enabled = true;
        }

        /// <summary>
        /// While a process runs, the stop button is the only active control; OnProcessEnd restores
        /// the idle layout but keeps the messages so the result stays visible.
        /// </summary>
        public void OnProcessStart()
        {
            UpdateBT.Enabled=false;
            DeleteBT.Enabled=false;
            stopBT.Enabled = true;
            SourcesLB.Enabled=false;            
            ErrorMessageLabel.Text = "";
        }

        public void OnProcessEnd()
        {
            UpdateBT.Enabled=true;
            DeleteBT.Enabled=true;
            stopBT.Enabled = false;
            SourcesLB.Enabled=true;
        }

        public void OnError(string mesg)
        {
            ErrorMessageLabel.Text = mesg;      
        }
        /// <summary>
        /// Copies the control state into session keys so a later request can put it back.
        /// RestoreControlViewState reads these same keys and casts the button flags to bool, so
        /// this method has to have run in the session first.
        /// </summary>
        public void StoreControlViewState()
        {
            Session["Existing_MessageLabel.Text"] = MessageLabel.Text;
            Session["Existing_ErrorMessageLabel.Text"] = ErrorMessageLabel.Text;
            // The selection is stored as the resolved record rather than the list text, so
            // DoProcess can use it directly.
            Session["SelectedSource"] = GetIndexableSourceRecordFromSelectedItem(SourcesLB.SelectedItem);
            Session["DeleteButton.Enabled"] = DeleteBT.Enabled;
            Session["UpdateButton.Enabled"] = UpdateBT.Enabled;
            Session["stopBT.Enabled"] = stopBT.Enabled;
            Session["Existing_SourcesLB.Enabled"] = SourcesLB.Enabled;
        }

        public void RestoreControlViewState()
        {
           
            MessageLabel.Text = Session["Existing_MessageLabel.Text"].ToString();
            ErrorMessageLabel.Text = Session["Existing_ErrorMessageLabel.Text"].ToString();
            // Re-selects by the record's trimmed text, which has to match one of the item values
            // that FillSourceList added.
            if (Session["SelectedSource"] != null)
                SourcesLB.SelectedValue = ((Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord)Session["SelectedSource"]).ToString().Trim();
            DeleteBT.Enabled = ((bool)Session["DeleteButton.Enabled"]);
            UpdateBT.Enabled = ((bool)Session["UpdateButton.Enabled"]);
            SourcesLB.Enabled = ((bool)Session["Existing_SourcesLB.Enabled"]);
            stopBT.Enabled = ((bool)Session["stopBT.Enabled"]);
        }


        /// <summary>
        /// Maps a list item back to its record. A null item stays null, and the 'All' entry yields
        /// a new placeholder record of source type None. Any other value is compared with each
        /// record's ToString in ExistingSources, and the first match wins; when nothing matches the
        /// result is null.
        /// </summary>
        public Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord GetIndexableSourceRecordFromSelectedItem(ListItem selected)
        {
            Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord selectedRecord = null;
            if (selected != null)
            {
                if (selected.Value != "All")
                {
                    foreach (Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord r in ExistingSources)
                    {
                        if (r.ToString() == selected.Value)
                        {
                            selectedRecord = r;
                            break;
                        }
                    }
                }
                else
                {
                    selectedRecord = IndexableSourceRecordFactory.CreateRecord(IndexableSources.SourceType.None, "All", "", "", "");
                }
            }
            return selectedRecord;
        }

        /// <summary>
        /// Only Delete and Update are acted on; any other RunnableProcesses value does nothing.
        /// </summary>
        public void DoProcess(RunnableProcesses proc)
        {
            if (proc == RunnableProcesses.Delete)
            {
                DoDelete();
            }
            else if (proc == RunnableProcesses.Update)
            {
                DoUpdate();
            }
        }



        /// <summary>
        /// Requires a record in Session["SelectedSource"]; without one, only an error message is
        /// shown.
        /// </summary>
        private void DoDelete()
        {
            if (Session["SelectedSource"] == null)
            {
                OnError("Please select a source from the list");
            }
            else
            {
                ArrayList deleted = new ArrayList();
                ArrayList allSources = new ArrayList();
                DocumentImporter disco = null;

                string currentlyDeletingSource = "";
                string errorMessage = "";

                MessageLabel.Text = "Deleting records...";
                try
                {
                    disco = new DocumentImporter(Configuration);

                    // The importer is opened once and closed in the finally block, whether or not
                    // a removal throws.
                    disco.Open();

                    // For 'All', the source list is fetched again from the importer rather than
                    // taken from ExistingSources, and each source is removed in turn.
                    // currentlyDeletingSource tracks the location being removed so the error
                    // message can name it.
                    if (Session["SelectedSource"].ToString().Trim() == "All")
                    {

                        allSources = disco.GetIndexableSourceRecords();

                        foreach (Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord sourceToBeDeleted in allSources)
                        {
                            currentlyDeletingSource = sourceToBeDeleted.Location;
                            disco.RemoveSource(sourceToBeDeleted);
                            deleted.Add(allSources);
                        }
                    }
                    else
                    {
                        disco.RemoveSource((Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord)Session["SelectedSource"]);
                        deleted.Add((Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord)Session["SelectedSource"]);
                    }
                }
                catch (Exception ex)
                {
                    
                    if (((Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord)Session["SelectedSource"]).Location != "All")
                    {
                        errorMessage = "Exception deleting indexable source: " + ((Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord)Session["SelectedSource"]).Location
                            + ". (Message:" + ex.Message + ").";
                    }
                    else
                    {
                        // An empty currentlyDeletingSource means the failure came before the first
                        // removal, for example while opening the importer or fetching the list, so
                        // no location is named.
                        if(currentlyDeletingSource != "")
                            errorMessage = "Exception deleting indexable source: " + currentlyDeletingSource
                                + ". (Message: " + ex.Message + ").";
                        else
                            errorMessage = "Exception deleting indexable sources. (Message: " + ex.Message + ").";
                    }
                    OnError(errorMessage);
                    // Clearing the selection after a failure makes the next DoProcess call report
                    // that no source is selected until one is chosen again.
                    Session["SelectedSource"] = null;
                }
                finally
                {
                    if (disco != null)
                        disco.Close();

                    // This message is set even after a failure; the error text goes to the
                    // separate error label.
                    MessageLabel.Text = "Finished deleting.";
                }
            }
        }

        /// <summary>
        /// Like DoDelete, this needs a selected record. Unlike DoDelete, it clears the progress,
        /// selection and importer session entries on every exit path, including the no-selection
        /// case.
        /// </summary>
        private void DoUpdate()
        {
            if (Session["SelectedSource"] == null)
            {
                OnError("Please select a source from the list");
            }
            else
            {
                int numProcessed = 0;
                DocumentImporter importer = null;

                try
                {
                    importer = new DocumentImporter(Configuration);

                    importer.Open();

                    // Reader exceptions raised by the importer are forwarded to the host as
                    // ImportExceptionOccurred.
                    importer.ReaderExceptionOccurred += dsDisco_ReaderExceptionOccurred;                    
                    

                    // Stored so that stopBT_Click, running on another request, can reach this
                    // importer and cancel it; the slot is cleared again at the end of this method.
                    Session["DocumentImporter"] = importer;

                    MessageLabel.Text = "Updating...";

                    if (Session["SelectedSource"].ToString().Trim() == "All")
                    {
                        
                        ArrayList allSources = new ArrayList();
                        allSources = importer.GetIndexableSourceRecords();

                        // After each source's Import, the importer's ItemsImported is added to the
                        // running total.
                        foreach (Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord currentlyProcessingSource in allSources)
                        {
                            importer.Import(currentlyProcessingSource);
                            numProcessed = numProcessed + importer.ItemsImported;                            
                        }
                    }
                    else
                    {
                        importer.Import((Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord)Session["SelectedSource"]);
                        numProcessed = importer.ItemsImported;
                    }
                }
                catch (Exception ex)
                {
                    OnError("Exception: " + ex.Message);                    
                }
                finally
                {
                    if (importer != null)
                    {
                        importer.Close();
                    }
                    importer = null;
                    // numProcessed still holds whatever was counted before an exception, so a
                    // failed run reports a partial total.
                    MessageLabel.Text = "Finished updating.  " + numProcessed + " items imported.";
                }
            }

            Session["Progress"] = null;
            Session["SelectedSource"] = null;
            Session["DocumentImporter"] = null;
        }

        /// <summary>
        /// The 'All' entry comes first, followed by one item per existing source, with its ToString
        /// text used as both text and value. GetIndexableSourceRecordFromSelectedItem relies on
        /// that same text to find the record again.
        /// </summary>
        private void FillSourceList()
        {
            SourcesLB.Items.Clear();
            Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord allsource =
                IndexableSourceRecordFactory.CreateRecord(Zallavio.SearchEngine.Index.IndexableSources.SourceType.None,"All", "", "", "");
            SourcesLB.Items.Add("All");

            foreach (Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord r in this.existingSources)
            {
                SourcesLB.Items.Add(r.ToString());
            }
        }
        /// <summary>
        /// Relays the importer's exception args unchanged to the host's ImportExceptionOccurred
        /// handlers.
        /// </summary>
        private void dsDisco_ReaderExceptionOccurred(object sender, Zallavio.SearchEngine.Documents.ReaderExceptionOccurredEventArgs e)
        {
            if (ImportExceptionOccurred != null)
                ImportExceptionOccurred(this, e);
        }
      
	}
}
