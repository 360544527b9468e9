/*
 * Builds the admin page where a source type is picked and its location, query, unique field and
 * result URL are entered, and where the sources already in the index are listed with a document
 * count for the selected one. Every load adds the help pop-ups and the more-options button, reads
 * the existing source records from a DocumentIndex (setting locked mode if the index is locked),
 * and writes a JavaScript object of per-type labels and help texts into hash. On first load the
 * type dropdown is filled and its change handler run, which enables only the boxes the type's
 * IndexableSourceFieldsAttribute gives labels to.
 */
namespace Zallavio.SearchEngine.Admin
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;
	using Zallavio.SearchEngine.Index;
	using Zallavio.SearchEngine.Index.IndexableSources;


	public class Import2 : AdminWebPage
	{
        
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected OperationLogViewer OperationLogViewer1;
		protected System.Web.UI.WebControls.ListBox SourcesLB;
        protected System.Web.UI.WebControls.DropDownList sourceTypeDD;
        protected System.Web.UI.WebControls.PlaceHolder moreOptionsPH;
		protected Web.ConfigurationEditor.Web.MoreOptionsControl moreOptionsBT = new Zallavio.SearchEngine.Web.ConfigurationEditor.Web.MoreOptionsControl();
		protected System.Web.UI.WebControls.PlaceHolder helpPopUpLocationPH;
		protected System.Web.UI.WebControls.PlaceHolder helpPopUpQueryPH;
        protected System.Web.UI.WebControls.PlaceHolder helpPopUpUniquePH;
        protected System.Web.UI.WebControls.PlaceHolder helpPopUpResultURLPH;
        protected System.Web.UI.WebControls.PlaceHolder helpPopUpSourceTypePH;
        protected System.Web.UI.WebControls.Label locationLabel;
		protected System.Web.UI.WebControls.Label queryLabel;
		protected System.Web.UI.WebControls.Label uniqueFieldLabel;
		protected System.Web.UI.WebControls.Label resultURLLabel;
		protected System.Web.UI.WebControls.Label numberOfRecords;
        protected System.Web.UI.WebControls.TextBox queryTB;
		protected System.Web.UI.WebControls.TextBox uniqueFieldTB;
		protected System.Web.UI.WebControls.TextBox locationTB;
		protected System.Web.UI.WebControls.TextBox resultURLTB;
        
        
		protected Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp helpPopUpLocation;
		protected Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp  helpPopUpQuery;
        protected Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp  helpPopUpUnique;
        protected Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp  helpPopUpResultURL;
        protected Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp  helpPopUpSourceType;
        
        /// <summary>
        /// Template written into an empty result-URL box when the selected type has a result-URL
        /// label; its {0}, {1} and {2} placeholders are left unformatted here.
        /// </summary>
        private string defaultResultURL = "http://localhost/recordViewer.aspx?key={0}&keyField={1}&sourceID={2}";
		
		/// <summary>
		/// Source records read from the index on each load; list box items are matched back to
		/// these by their ToString text, so FillSourceList and
		/// GetIndexableSourceRecordFromSelectedItem must use the same text.
		/// </summary>
		private System.Collections.ArrayList _existingSources = new System.Collections.ArrayList();

		/// <summary>
		/// Set when the index throws IndexLockedException on load; the source list is then not
		/// refilled for this request.
		/// </summary>
		protected bool lockedMode=false;
		private string sourceTypeHelp = "Choose the type of source that you wish to import documents from.\n" +
										"Website - to crawl a web-site.\n" +
										"FileSystemDocumentStore - to import documents from a virtual directory on this machine.\n" +
										"MSSQL, Oracle, OLE, CustomDataSetProvider - to import data from a database or dataset";
		
		/// <summary>
		/// JavaScript text of the form var texts = {...}; rebuilt by CreateLabelHash on every load,
		/// and protected so the page markup can reach it.
		/// </summary>
		protected string hash;
        protected System.Web.UI.WebControls.Label title;
        protected System.Web.UI.WebControls.Label MessageLabel;
        protected System.Web.UI.WebControls.Label ErrorMessageLabel;
        protected System.Web.UI.WebControls.Label Label1;

		#region Extension data

		/// <summary>
		/// Built from the form values at the moment it is read, through CreateCurrentRecord; if the
		/// dropdown has no valid selected value the Enum.Parse inside it throws.
		/// </summary>
		private System.Collections.Hashtable ExtensionDataHash
		{
			get
			{
				//always recreate record as the fields may have changed since last wrote
				Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord record = CreateCurrentRecord();
				return record.GetExtensionData(); 
			}
		}
		#endregion

		
		protected void Page_Load(object sender, System.EventArgs e)
		{
			
            Setup();
			
			SourcesLB.Attributes["onchange"] = "onSourceSelect(this)";
            
			moreOptionsBT.Enabled = true;
			moreOptionsBT.Text = "More Options";
			moreOptionsBT.TargetPage = "Import_MoreOptions.aspx";
			// The button is added again on every request; it starts with null data and receives
			// the extension data only when sourceTypeDD_SelectedIndexChanged finds a type with
			// more options.
			moreOptionsPH.Controls.Add( moreOptionsBT);
			moreOptionsBT.SetData(null);
			// Must run before InitDBTypes, because that path ends in SetHelpTexts, which writes to
			// the pop-ups created here.
			FillHelpPopupControls();

			try
			{
				DocumentIndex index = new DocumentIndex(Configuration);
			
				// The inner finally closes the index even when reading fails; only
				// IndexLockedException is caught by the outer block, and any other exception
				// leaves the page.
				try
				{
					_existingSources = index.GetIndexableSourceRecords();
					FillSourceList();
				}
				finally
				{
					index.Close();
				}
			}
			catch(IndexLockedException)
			{
				lockedMode=true;
			}

			CreateLabelHash();

			// Only on first load is the type list rebuilt; on postbacks the dropdown keeps the
			// items it already has.
			if(!IsPostBack)
				this.InitDBTypes();
		}

		
		/// <summary>
		/// Produces one entry per source type that has an IndexableSourceFieldsAttribute, keyed by
		/// the enum name: lt, qt, ut and rt hold the label texts, lte, qte, ute and rte say whether
		/// each label exists, lth, qth, uth and rth hold help texts, and me says whether more
		/// options apply.
		/// </summary>
		private void CreateLabelHash()
		{
			hash = "var texts = {";

			SourceType[] sourceTypes = (SourceType[])Enum.GetValues(typeof(SourceType));
			for(int i=0;i<sourceTypes.Length;i++){
				SourceType type = sourceTypes[i];
				IndexableSourceFieldsAttribute att = IndexableSourceFieldsAttribute.GetAttribute(type);
				// Types without a fields attribute get no entry at all.
				if(att!=null)
				{
					hash +=type.ToString()+":{";
					hash += "lt:\"";
					// Backslashes are doubled so that they survive inside the double-quoted
					// JavaScript string.
					hash += (att.LocationText!=null?att.LocationText.Replace("\\","\\\\"):"");	
					hash += "\", lte:";
					hash += (att.LocationText!=null).ToString().ToLower();	
					hash += ",qt:\"";
					hash += (att.QueryText!=null?att.QueryText.Replace("\\","\\\\"):"");	
					hash += "\", qte:";
					hash += (att.QueryText!=null).ToString().ToLower();	
					hash += ",ut:\"";
					hash += (att.UniqueText!=null?att.UniqueText:"");	
					hash += "\", ute:";
					hash += (att.UniqueText!=null).ToString().ToLower();	
					hash += ",rt:\"";
					hash += (att.ResultURLText!=null?att.ResultURLText:"");	
					hash += "\", rte:";		
					hash += (att.ResultURLText!=null).ToString().ToLower();
					

					// Assumes every type with a fields attribute also has a help attribute whose
					// location help is set; the other three help texts fall back to empty strings.
					IndexableSourceFieldHelpAttribute helpAttribute =
						IndexableSourceFieldHelpAttribute.GetAttribute(type);
					// Newlines become a backslash-newline line continuation, here followed by a
					// <br /> tag, and single quotes become backticks.
					hash += ",lth:\"" + helpAttribute.LocationHelp.Replace("\\","\\\\").Replace("\n","\\\n<br />").Replace("'", "`") + "\"";
					if(helpAttribute.QueryHelp!=null)
						hash += ",qth:\"" + helpAttribute.QueryHelp.Replace("\\","\\\\").Replace("\n","\\\n") + "\"";
					else hash += ",qth:\"\"";
					if(helpAttribute.UniqueHelp!=null)
						hash += ",uth:\"" + helpAttribute.UniqueHelp.Replace("\\","\\\\").Replace("\n","\\\n") + "\"";
					else hash += ",uth:\"\"";
					if(helpAttribute.ResultURLHelp!=null)
						hash += ",rth:\"" + helpAttribute.ResultURLHelp.Replace("\\","\\\\").Replace("\n","\\\n") + "\"";
					else hash += ",rth:\"\"";

					hash+=", me:";		
					hash += att.MoreOptions.ToString().ToLower();
					
					hash += "}";
					
					// The comma is added only while i is below Length-2; with five types, commas
					// follow the entries at indices 0, 1 and 2.
					if(i<sourceTypes.Length-2)
						hash+=",";
				}
			}
			hash +="};";

			

		}
		

		/// <summary>
		/// Lists every enum name whose persistence attribute reports IsPersisted; if reading that
		/// attribute throws, isPersisted keeps its default of true and the name is still listed.
		/// </summary>
		public void InitDBTypes()
		{
			Type enumType = typeof(SourceType);

			sourceTypeDD.Items.Clear();

			foreach(string sourceType in Enum.GetNames(enumType))
			{
                bool isPersisted=true;
                try
                {
                    isPersisted = IndexableSourceRecordPersistenceAttribute.GetAttribute
                                        ((SourceType)Enum.Parse(typeof(SourceType),sourceType)).IsPersisted;
                } catch (Exception) { }

                if (isPersisted)
					sourceTypeDD.Items.Add(sourceType);
			}

			// Restores the type chosen on an earlier visit; DropDownList throws
			// ArgumentOutOfRangeException if that value is no longer among the items.
			if(Session["sourceTypeDD.SelectedValue"]!=null)
                this.sourceTypeDD.SelectedValue = Session["sourceTypeDD.SelectedValue"].ToString();

			// Called directly so labels, enabled boxes, default result URL and help texts match
			// the restored or first item even though no change event fired.
			sourceTypeDD_SelectedIndexChanged(this, null);
		}

		private void FillHelpPopupControls()
		{
			helpPopUpLocation = new HelpPopUp();
			helpPopUpQuery = new HelpPopUp();
			helpPopUpUnique = new HelpPopUp();
			helpPopUpResultURL = new HelpPopUp();
			helpPopUpSourceType = new HelpPopUp();

			helpPopUpLocationPH.Controls.Add( helpPopUpLocation);
			helpPopUpQueryPH.Controls.Add( helpPopUpQuery);
			helpPopUpUniquePH.Controls.Add( helpPopUpUnique);
			helpPopUpResultURLPH.Controls.Add( helpPopUpResultURL);
			helpPopUpSourceTypePH.Controls.Add( helpPopUpSourceType);
		}

        protected void sourceTypeDD_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            // Remembered in session so that InitDBTypes can reselect it on the next first load.
            Session["sourceTypeDD.SelectedValue"] = this.sourceTypeDD.SelectedValue;

			// Uses the item text, parsed case-sensitively, and assumes the type has a fields
			// attribute.
			IndexableSourceFieldsAttribute att = 
				IndexableSourceFieldsAttribute.GetAttribute(
					(SourceType)Enum.Parse(typeof(SourceType),sourceTypeDD.SelectedItem.ToString()));
			
			locationLabel.Text = (att.LocationText!=null?att.LocationText:"");
            locationTB.Enabled = (att.LocationText!=null);
			queryLabel.Text = (att.QueryText!=null?att.QueryText:"");
            queryTB.Enabled = (att.QueryText!=null);
			uniqueFieldLabel.Text = (att.UniqueText!=null?att.UniqueText:"");
            uniqueFieldTB.Enabled = (att.UniqueText!=null);
			resultURLLabel.Text = (att.ResultURLText!=null?att.ResultURLText:"");
            resultURLTB.Enabled = (att.ResultURLText!=null);

			// Types with a result-URL label get the template only when the box is empty, so a
			// typed value is kept; for other types the template field is emptied for the rest of
			// this request, since a new page instance is made per request.
			if(att.ResultURLText!=null)
			{
				if(resultURLTB.Text=="")
					resultURLTB.Text = defaultResultURL;
			}
			else
                defaultResultURL = "";
			

			moreOptionsBT.Enabled=att.MoreOptions;
			
			// ExtensionDataHash rebuilds the record from the current boxes, including any template
			// just filled in, and hands the button its current data back.
			if(att.MoreOptions) //restore options
			{
				moreOptionsBT.SetData(ExtensionDataHash);
			}

			SetHelpTexts();
		}
		
		/// <summary>
		/// Parses case-insensitively, unlike the other Enum.Parse calls in this page.
		/// </summary>
		private SourceType GetEnumTypeFromString(string type)
		{
			return (SourceType)Enum.Parse(typeof(SourceType),type,true);
		}
		
		#region Current record
		/// <summary>
		/// Passes the selected type and the four text boxes to the factory by position, then
		/// attaches the more-options data, so the record always matches what is on screen.
		/// </summary>
		private Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord CreateCurrentRecord()
		{
			SourceType type = GetEnumTypeFromString(sourceTypeDD.SelectedValue);

			Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord record = Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecordFactory.CreateRecord(
				type,
				locationTB.Text, //label for location.
				queryTB.Text,//label for query
				uniqueFieldTB.Text, //etc
				resultURLTB.Text
				);
			record.SetExtensionData(
				moreOptionsBT.Data);
			return record;

		}
		#endregion

		/// <summary>
		/// The four field pop-ups get the fixed text ".." and the source-type pop-up gets
		/// sourceTypeHelp; per-type help texts are carried in hash.
		/// </summary>
		private void SetHelpTexts()
		{
			SourceType type = (SourceType)Enum.Parse(typeof(SourceType),sourceTypeDD.SelectedItem.ToString());

			IndexableSourceFieldHelpAttribute helpAttribute = 
				IndexableSourceFieldHelpAttribute.GetAttribute(type);

			helpPopUpLocation.HelpText = "..";
			helpPopUpQuery.HelpText = "..";
			helpPopUpUnique.HelpText = "..";
			helpPopUpResultURL.HelpText = "..";
			helpPopUpSourceType.HelpText = sourceTypeHelp;
		}
		
		protected void SourcesLB_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateNumberRecords();
		}

		/// <summary>
		/// Opens the index, counts the documents for the selected record and closes the index in
		/// finally whether or not counting succeeds; with no selection a null record is passed on.
		/// </summary>
		private void UpdateNumberRecords()
		{
			DocumentIndex index = new DocumentIndex(Configuration);
			try
			{
				int count = index.GetNumberOfDocumentsFromIndexableSource(GetIndexableSourceRecordFromSelectedItem(SourcesLB.SelectedItem));
				this.numberOfRecords.Text = "Number of records: " + count.ToString();
			}
			finally
			{
				index.Close();
			}
		}
		
		/// <summary>
		/// The "All" item maps to a placeholder record whose arguments are marked as ignored; any
		/// other item is matched by ToString text against _existingSources, the first match wins,
		/// and no match returns null.
		/// </summary>
		private Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord GetIndexableSourceRecordFromSelectedItem(ListItem selected)
		{
			Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord record = null;

			if(selected!=null)
			{
				if(selected.Value!="All")
				{
					foreach(Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord existing in _existingSources)
					{
						if(existing.ToString()==selected.Value)
						{
							record = existing;
							break;
						}
					}
				} else {
					record = Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecordFactory.CreateRecord(
						 SourceType.FileSystemDocumentStore,//will be ignored
						"All",//ignored
						"",//ignored
						"",//ignored
						""//ignored
						);
				}
			}
			return record;
		}

		/// <summary>
		/// "All" always comes first, followed by each existing record's ToString text in the order
		/// the index returned them.
		/// </summary>
		private void FillSourceList()
		{
			SourcesLB.Items.Clear();

			Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord all = Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecordFactory.CreateRecord(
				SourceType.FileSystemDocumentStore,//will be ignored
				"All",//ignored
				"",//ignored
				"",//ignored
				""//ignored
				);

			SourcesLB.Items.Add("All");

			foreach(Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord a in _existingSources)
			{
				SourcesLB.Items.Add(a.ToString());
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
	}
}
