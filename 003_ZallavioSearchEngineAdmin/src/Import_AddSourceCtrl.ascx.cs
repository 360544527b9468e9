/*
 * Provides an ASP.NET admin user control where a user picks a source type, fills in location,
 * query, unique field, result URL and More Options, and then starts, tests or cancels a document
 * import. The chosen type's attributes decide each box's label, whether it is enabled, its help
 * text and the default result URL. SetSelectedSource, InitDBTypes and the dropdown's change event
 * each rerun sourceTypeDD_SelectedIndexChanged to apply them. The import and cancel clicks only
 * raise events to the host. DoProcess turns the inputs into an IndexableSourceRecord and runs a
 * DocumentImporter, keeping it in Session so that a later cancel request can reach it.
 */
namespace Zallavio.SearchEngine.Admin
{
	using System;
	using Zallavio.SearchEngine;
	using Zallavio.SearchEngine.Documents;
	using Zallavio.SearchEngine.Index.IndexableSources;
	using Zallavio.SearchEngine.BuilderServices;
	using Zallavio.SearchEngine.DataAccess;
	using Zallavio.SearchEngine.Index;
	using Zallavio.SearchEngine.Configuration;
	using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
	using Zallavio.SearchEngine.Web;
	using System.Web.UI;
	using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;

	public class Import_AddSourceCtrl : System.Web.UI.UserControl,AsyncableUserControl
	{
		
		#region Properties
		
		/// <summary>
		/// Created on first read and filled from the index directory's configuration in every
		/// Page_Load; DoProcess hands it to each new DocumentImporter.
		/// </summary>
		private Configuration _configuration;
		internal Configuration Configuration
		{
            get
            {
                if (_configuration == null)
                    _configuration = new Configuration();

                return _configuration;
            }
		}
		#endregion

		#region Handlers

        /// <summary>
        /// ImportButton_Click only raises this event, with null args; nothing in this control calls
        /// DoProcess itself.
        /// </summary>
        public event EventHandler StartImport; 
		
		/// <summary>
		/// Raised before the stored importer, if any, is cancelled.
		/// </summary>
		public event EventHandler CancelImport;

		/// <summary>
		/// Carries each reader exception from the running importer, passing its
		/// ReaderExceptionOccurredEventArgs on as the EventArgs.
		/// </summary>
		public event EventHandler ImportExceptionOccurred;
		#endregion
		

		#region Page UI
		protected System.Web.UI.WebControls.DropDownList sourceTypeDD;
		protected System.Web.UI.WebControls.Label locationLabel;
		protected System.Web.UI.WebControls.TextBox locationTB;
		protected System.Web.UI.WebControls.Label queryLabel;
		protected System.Web.UI.WebControls.TextBox queryTB;
		protected System.Web.UI.WebControls.TextBox uniqueFieldTB;
		protected System.Web.UI.WebControls.TextBox resultURLTB;
		protected System.Web.UI.WebControls.Button ImportButton;
		protected System.Web.UI.WebControls.Button CancelButton;
		protected System.Web.UI.WebControls.Label title;
		protected System.Web.UI.WebControls.Label uniqueFieldLabel;
		protected System.Web.UI.WebControls.Label resultURLLabel;
        protected System.Web.UI.WebControls.Label ErrorMessageLabel;
        protected System.Web.UI.WebControls.PlaceHolder moreOptionsPH;
		/// <summary>
		/// Copied unchanged into the result URL box whenever the selected type has a result URL
		/// field; its three format placeholders are not filled in anywhere in this control.
		/// </summary>
		private string defaultResultURL = "http://localhost/recordViewer.aspx?key={0}&keyField={1}&sourceID={2}";
		
		string sourceTypeHelp = "Choose the type of source that you wish to import documents from.\n"+
				"Website - to crawl a web-site.\n"+
				"FileSystemDocumentStore - to import documents from a virtual directory on this machine.\n" +
				"MSSQL, Oracle, OLE, CustomDataSetProvider - to import data from a database or dataset";

		#region More Options
		/// <summary>
		/// Created with the control and re-added to moreOptionsPH on every load; its Data goes into
		/// each record built by CreateCurrentRecord.
		/// </summary>
		protected MoreOptionsControl moreOptionsBT = new MoreOptionsControl();
		#endregion

		#region Test Import Updating
		protected System.Web.UI.WebControls.PlaceHolder TestImportPH;
		/// <summary>
		/// Built in code, not markup, so Page_Load has to add it to TestImportPH on every request
		/// for it to render.
		/// </summary>
		System.Web.UI.HtmlControls.HtmlInputButton TestImportButton;
		#endregion

		#region Start updating

		protected System.Web.UI.WebControls.Label MessageLabel;
		/// <summary>
		/// Recreated in each Page_Load; their text comes only from SetHelpTexts.
		/// </summary>
		HelpPopUp helpPopUpLocation;
        HelpPopUp helpPopUpQuery;
        HelpPopUp helpPopUpUnique;
        HelpPopUp helpPopUpResultURL;
        HelpPopUp helpPopUpSourceType;
		protected System.Web.UI.WebControls.PlaceHolder helpPopUpLocationPH;
		protected System.Web.UI.WebControls.PlaceHolder helpPopUpQueryPH;
		protected System.Web.UI.WebControls.PlaceHolder helpPopUpUniquePH;
		protected System.Web.UI.WebControls.PlaceHolder helpPopUpResultURLPH;
		protected System.Web.UI.WebControls.PlaceHolder helpPopUpSourceTypePH;
		#endregion

		#endregion

		/// <summary>
		/// Builds a throwaway record from the current inputs and More Options data, so the hash is
		/// whatever that record type keeps of them.
		/// </summary>
		private System.Collections.Hashtable ExtensionDataHash
		{
			get
			{
                //get moreOptionsControl values	
                Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord sr = CreateCurrentRecord();
				return sr.GetExtensionData();
			}
		}

		
        /// <summary>
        /// Shows a count supplied by the caller; this control does not compute progress itself.
        /// </summary>
        public string Progress 
        { 
            set 
            {
	            MessageLabel.Text = "Items imported: " + value;
            }
        }
        
		/// <summary>
		/// A null source resets the form to the first listed type, with empty boxes and More
		/// Options data cleared.
		/// </summary>
		public void SetSelectedSource(IndexableSourceRecord source)
		{
			if(source!= null)
			{
				queryTB.Text = source.Query;
				sourceTypeDD.SelectedValue = source.SourceType.ToString();
				locationTB.Text = source.Location;
				uniqueFieldTB.Text = source.UniqueColumn;
				moreOptionsBT.SetData(source.GetExtensionData());
			}
			else
			{
				queryTB.Text = "";
				sourceTypeDD.SelectedIndex = 0;
				locationTB.Text = "";
				uniqueFieldTB.Text = "";
				moreOptionsBT.SetData(null);
			}

			// Re-runs the type change handler so labels, enabled states, the result URL box, More
			// Options and help texts match the type just set. On the null branch resultURLTB is
			// only refilled here, by that handler; a loaded source's result URL is set after it,
			// because the handler puts the default there.
			sourceTypeDD_SelectedIndexChanged(this,null);
			if(source != null)
				resultURLTB.Text = source.ResultURL;
		}


		/// <summary>
		/// Creating the button here, not in Page_Load, lets Disable, Enable and the state methods
		/// set it at any point after construction.
		/// </summary>
		public Import_AddSourceCtrl()
		{
			TestImportButton = new System.Web.UI.HtmlControls.HtmlInputButton();
			TestImportButton.Value = "Test Import";
		}

		/// <summary>
		/// Cached per session, so the directory chosen once is reused on later requests until the
		/// setter replaces it.
		/// </summary>
		protected FlexiFilePath IndexDirectory
		{
			get
			{

				if(Session["IndexDirectory"] == null)
				{
					string path = "~/IndexDirectory";
					// An app setting that is missing or empty keeps the default app-relative path.
					if((System.Configuration.ConfigurationSettings.AppSettings["zallavio-search-admin-default-directory"] != null) && (System.Configuration.ConfigurationSettings.AppSettings["zallavio-search-admin-default-directory"].Length > 0))
						 path = System.Configuration.ConfigurationSettings.AppSettings["zallavio-search-admin-default-directory"];
					FlexiFilePath f = new FlexiFilePath(path, this.Page);
					Session["IndexDirectory"] = f;
				}
				else
					(Session["IndexDirectory"] as FlexiFilePath).UpdateResolver(this.Page);
				return Session["IndexDirectory"] as FlexiFilePath;
			}
			set
			{
				Session["IndexDirectory"] = value;
			}
		}

		#region Page Lifecycle

		/// <summary>
		/// Configuration is loaded before anything else, so DoProcess and later handlers see the
		/// settings from the current index directory.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			//load config
            ConfigurationManager configManager = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
			configManager.RetrieveConfiguration(Configuration);

			

			CancelButton.Attributes["onclick"]="blockUnload=true";
			ImportButton.Attributes["onclick"]="blockUnload=true";
			sourceTypeDD.Attributes["onchange"]="blockUnload=true;";
			TestImportButton.Attributes["onclick"] = "launchTestImport();";
			TestImportPH.Controls.Add(TestImportButton);

		    // Must run before InitDBTypes, whose type handler calls SetHelpTexts on these popups.
		    FillHelpPopupControls();
			
			//setup More Options
			this.moreOptionsBT.Enabled = true;
			this.moreOptionsBT.Text = "More Options";
            this.moreOptionsBT.TargetPage = "Import_MoreOptions.aspx";
		    this.moreOptionsPH.Controls.Add(moreOptionsBT);

			// The type list is built only on the first request; postbacks reuse the dropdown's
			// existing items.
			if(!IsPostBack)
			{
                InitDBTypes();
			}

		}

		private void FillHelpPopupControls()
		{
			helpPopUpLocation = new HelpPopUp();
            helpPopUpQuery = new HelpPopUp();
            helpPopUpUnique = new HelpPopUp();
			helpPopUpResultURL = new HelpPopUp();
            helpPopUpSourceType = new HelpPopUp();
			helpPopUpLocationPH.Controls.Add(helpPopUpLocation);
			helpPopUpQueryPH.Controls.Add(helpPopUpQuery);
			helpPopUpUniquePH.Controls.Add(helpPopUpUnique);
			helpPopUpResultURLPH.Controls.Add(helpPopUpResultURL);
			helpPopUpSourceTypePH.Controls.Add(helpPopUpSourceType);
		}
		#endregion

		/// <summary>
		/// Lists each SourceType name whose persistence attribute marks it persisted, then restores
		/// the session's last choice and applies that type's field settings.
		/// </summary>
		internal void InitDBTypes()
		{
			sourceTypeDD.Items.Clear();
			string[] names = Enum.GetNames(typeof(SourceType));
			for(int i = 0; i < names.Length; i++)
			{
				string name = names[i];
                bool persisted = true;
                // If reading the attribute throws, persisted stays true, so the type is still
                // listed.
                try
                {
                    persisted = ((IndexableSourceRecordPersistenceAttribute)IndexableSourceRecordPersistenceAttribute.GetAttribute((SourceType)Enum.Parse(typeof(SourceType), name))).IsPersisted;
                    
                }
                catch (Exception)
                { 
                }
                if (persisted)
                    sourceTypeDD.Items.Add(name);
			}

			// The stored value must be one of the names just added for the restore to select it.
			if (Session["sourceTypeDD.SelectedValue"] != null)
				sourceTypeDD.SelectedValue = Session["sourceTypeDD.SelectedValue"].ToString();

			sourceTypeDD_SelectedIndexChanged(this,null);
		}
		
		void SetHelpTexts()
		{
			// Parses the item text case-sensitively; it always matches, because InitDBTypes adds
			// only enum names.
			SourceType type = (SourceType)Enum.Parse(typeof(SourceType),sourceTypeDD.SelectedItem.ToString());

			IndexableSourceFieldHelpAttribute attribute = IndexableSourceFieldHelpAttribute.GetAttribute(type);
			helpPopUpLocation.HelpText = attribute.LocationHelp;
			helpPopUpQuery.HelpText = attribute.QueryHelp;
			helpPopUpUnique.HelpText = attribute.UniqueHelp;
			helpPopUpResultURL.HelpText = attribute.ResultURLHelp;
			// The source type help is the same for all types, unlike the field helps above.
			helpPopUpSourceType.HelpText = sourceTypeHelp;
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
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
			ImportButton.Click += new System.EventHandler(this.ImportButton_Click);
			CancelButton.Click+= new System.EventHandler(this.CancelButton_Click);
			sourceTypeDD.SelectedIndexChanged+=new System.EventHandler(this.sourceTypeDD_SelectedIndexChanged);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		
		#region ButtonClicks

		private void ImportButton_Click(object sender, System.EventArgs e)
		{
            if (StartImport != null)
                StartImport(this,null);
		}

		/// <summary>
		/// The host is told first; the import then stops only if one is running in this session.
		/// </summary>
		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			if(this.CancelImport!=null)
				this.CancelImport(this,null);
            if (Session["DocumentImporter"] != null)
                (Session["DocumentImporter"] as DocumentImporter).Cancel();
		}
		#endregion

	

		#region Process
		/// <summary>
		/// Also clears both messages, unlike OnProcessEnd, which leaves the final import message
		/// showing.
		/// </summary>
		public void Disable()
		{
			ImportButton.Enabled = false;
			TestImportButton.Disabled = true;
			CancelButton.Enabled = false;
			MessageLabel.Text = "";
			ErrorMessageLabel.Text = "";
		}

		/// <summary>
		/// Cancel stays disabled here, since no import is running.
		/// </summary>
		public void Enable()
		{
			TestImportButton.Disabled = false;
			ImportButton.Enabled = true; 
			CancelButton.Enabled = false; 
		}

		
		/// <summary>
		/// Leaves Cancel as the only usable button while an import runs.
		/// </summary>
		public void OnProcessStart()
		{
			ImportButton.Enabled = false;
			TestImportButton.Disabled = true;
			CancelButton.Enabled = true;

			ErrorMessageLabel.Text = "";
		}

		public void OnProcessEnd() 
		{
			ImportButton.Enabled = true;
			CancelButton.Enabled = false;
			TestImportButton.Disabled = false;
		}

		public void OnError(string mesg)
		{
			ErrorMessageLabel.Text = mesg;
		}
		#endregion

		#region ViewStateStuff
		/// <summary>
		/// Saves the inputs, labels and button states under fixed Session keys;
		/// RestoreControlViewState reads the same keys, including the uniquesFieldTB spelling, so a
		/// key must be renamed in both places.
		/// </summary>
		public void StoreControlViewState()
		{
			Session["queryTB.Text"] = queryTB.Text ;
			Session["locationTB.Text"] = locationTB.Text ;
			Session["sourceTypeDD.SelectedValue"] = sourceTypeDD.SelectedValue ;
			Session["uniquesFieldTB.Text"] = uniqueFieldTB.Text ;
			Session["resultURLTB.Text"] = resultURLTB.Text ;
			Session["ImportButton.Enabled"] = ImportButton.Enabled ;
			Session["TestImportButton.Disabled"] = TestImportButton.Disabled ;
			Session["CancelButton.Enabled"] = CancelButton.Enabled ;
			Session["MessageLabel.Text"] = MessageLabel.Text;
			Session["ErrorMessageLabel.Text"] = ErrorMessageLabel.Text ;
			Session["locationLabel.Text"] = locationLabel.Text ;
			Session["queryLabel.Text"] = queryLabel.Text ;
			Session["uniqueFieldLabel.Text"] = uniqueFieldLabel.Text ;
			Session["resultURLLabel.Text"] = resultURLLabel.Text ;
			Session["resultURLTB.Text"] = resultURLTB.Text ;
			Session["moreOptionsBT.Enabled"] = this.moreOptionsBT.Enabled;
		}

		/// <summary>
		/// Requires StoreControlViewState to have run earlier in the session; most keys are read
		/// with ToString or a bool cast, which throw when the key is missing.
		/// </summary>
		public void RestoreControlViewState()
		{
			queryTB.Text = Session["queryTB.Text"].ToString() ;
			locationTB.Text = Session["locationTB.Text"].ToString() ;
			sourceTypeDD.SelectedValue = Session["sourceTypeDD.SelectedValue"].ToString() ;
			uniqueFieldTB.Text = Session["uniquesFieldTB.Text"].ToString() ;
			resultURLTB.Text = Session["resultURLTB.Text"].ToString() ;
			TestImportButton.Disabled =  ((bool)Session["TestImportButton.Disabled"]) ;
			ImportButton.Enabled =  ((bool)Session["ImportButton.Enabled"]);
			CancelButton.Enabled =  ((bool)Session["CancelButton.Enabled"]) ;
			MessageLabel.Text = Session["MessageLabel.Text"].ToString() ;
			ErrorMessageLabel.Text = Session["ErrorMessageLabel.Text"].ToString() ;
			// These two use as string, so a missing key just clears the label.
			locationLabel.Text = Session["locationLabel.Text"] as string;
			queryLabel.Text = Session["queryLabel.Text"] as string;
			resultURLLabel.Text = Session["resultURLLabel.Text"].ToString() ;
			uniqueFieldLabel.Text =  Session["uniqueFieldLabel.Text"].ToString() ;
			resultURLTB.Text = Session["resultURLTB.Text"].ToString() ;
            this.moreOptionsBT.Enabled = (bool)Session["moreOptionsBT.Enabled"];
		}
		#endregion

        

		/// <summary>
		/// The factory picks the record class from the selected type; More Options data is attached
		/// afterwards, so CreateCurrentRecord always carries the button's current Data.
		/// </summary>
		private IndexableSourceRecord CreateCurrentRecord()
		{
            SourceType sourceType = GetEnumTypeFromString(sourceTypeDD.SelectedValue);
            IndexableSourceRecord sr = IndexableSourceRecordFactory.CreateRecord(sourceType, locationTB.Text, queryTB.Text, uniqueFieldTB.Text, resultURLTB.Text);
            sr.SetExtensionData(moreOptionsBT.Data);
            return sr;
		}
		

		/// <summary>
		/// Errors are shown through OnError rather than thrown, so the host only sees them in
		/// ErrorMessageLabel and through ImportExceptionOccurred.
		/// </summary>
		public void DoProcess(RunnableProcesses proc)
		{
		    DocumentImporter dsDisco = null;
            System.Collections.ArrayList indexedDocs = null;
			try
			{
				dsDisco = new DocumentImporter(this.Configuration);
                // Stored before anything can fail, so CancelButton_Click can reach the importer
                // during Open or Import.
                Session["DocumentImporter"] = dsDisco; //so we can cancel 

                IndexableSourceRecord source = CreateCurrentRecord();
				
				
				// Subscribed before Open and Import, so reader errors during the run reach the
				// host.
				dsDisco.ReaderExceptionOccurred +=new ReaderExceptionOccurredEventHandler(dsDisco_ExceptionOccurred);
				dsDisco.Open();
				indexedDocs = dsDisco.Import(source);
			}
			catch(Exception e)
			{
				OnError("Exception: " +e.Message);
			}
			finally
			{
                // Runs even when construction failed; the count then stays 0 and the label reads
                // Finished with 0 new items.
                int itemsImported = 0;
				if(dsDisco != null)
				{
                    itemsImported = dsDisco.ItemsImported;
					MessageLabel.Text = "Saving...  " + itemsImported + " new items imported.";
					dsDisco.Close();
				}
				dsDisco = null;
                Session["DocumentImporter"] = null;
				// Overwrites the Saving text set above within the same request.
				MessageLabel.Text = "Finished.  " + itemsImported + " new items imported.";
			}
		}

        
		
		/// <summary>
		/// Ignores case, so a value that differs from the enum name only in letter case still
		/// parses; any other string throws ArgumentException.
		/// </summary>
		private SourceType GetEnumTypeFromString(string type)
		{
			return (SourceType) System.Enum.Parse(typeof(SourceType), type, true);
		}

		#region SelectorListBoxs

		private void sourceTypeDD_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Saved so that InitDBTypes can restore this choice on a fresh first load.
			Session["sourceTypeDD.SelectedValue"] = sourceTypeDD.SelectedValue;
			SourceType type = (SourceType)Enum.Parse(typeof(SourceType),sourceTypeDD.SelectedItem.ToString());
		
			IndexableSourceFieldsAttribute attribute = IndexableSourceFieldsAttribute.GetAttribute(type);

			//if the attribute contains null, the appropriate textbox will be disabled
			locationLabel.Text = ((attribute.LocationText != null) ? attribute.LocationText : "");
			locationTB.Enabled = !(attribute.LocationText == null);


			queryLabel.Text =((attribute.QueryText != null) ? attribute.QueryText : "");
			queryTB.Enabled = !(attribute.QueryText == null);
	
			uniqueFieldLabel.Text = ((attribute.UniqueText!=null)? attribute.UniqueText : "");
			uniqueFieldTB.Enabled = !(attribute.UniqueText == null);

			resultURLLabel.Text = ((attribute.ResultURLText!=null)? attribute.ResultURLText : "");
			resultURLTB.Enabled = !(attribute.ResultURLText == null);
			// Any URL typed in before is replaced by the default on every type change.
			resultURLTB.Text = ((attribute.ResultURLText!=null)? defaultResultURL : "");
			
			this.moreOptionsBT.Enabled = attribute.MoreOptions;
			if(attribute.MoreOptions)
			{
				// ExtensionDataHash reads the More Options data back through a record of the newly
				// chosen type before it is set again.
				moreOptionsBT.SetData(ExtensionDataHash);
			}

			SetHelpTexts();
		}
    
		#endregion

        /// <summary>
        /// Re-raises with this control as sender so the host need not know about the importer.
        /// </summary>
        void dsDisco_ExceptionOccurred(object sender, ReaderExceptionOccurredEventArgs e)
        {
            if (ImportExceptionOccurred != null)
                ImportExceptionOccurred(this, e);
        }

		
	}

}
