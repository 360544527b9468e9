/*
 * Drives the page for importing a new indexable source. It offers a drop-down of source types,
 * four input fields (location, query, unique field, result URL) whose labels and enabled state
 * follow the chosen type, help pop-ups, a More Options button, and a list of existing sources with
 * a record count. Page_Load rebuilds the pop-ups and the More Options control on every request and
 * reads the existing sources from the index, switching to locked mode if the index is locked. It
 * also builds hash, JavaScript text that describes every source type's fields and help. The type
 * list is filled only on the first request, and the chosen type is kept in Session.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Zallavio.SearchEngine;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Utils;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Web;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.Index.IndexableSources;
using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;
using Zallavio.SearchEngine.Documents;
using Zallavio.SearchEngine.Documents.Parsers;
using Zallavio.SearchEngine.Spider;

namespace Zallavio.SearchEngine.Admin
{
	public class Import2 : AdminWebPage
	{		
		protected global::Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp helpPopUpLocation;
		protected global::Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp helpPopUpQuery;
		protected global::Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp helpPopUpUnique;
		protected global::Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp helpPopUpResultURL;
		protected global::Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp helpPopUpSourceType;

		protected System.Web.UI.WebControls.Label title;
		protected System.Web.UI.WebControls.Label MessageLabel;
		protected System.Web.UI.WebControls.Label ErrorMessageLabel;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.PlaceHolder helpPopUpSourceTypePH;
		protected System.Web.UI.WebControls.DropDownList sourceTypeDD;
		protected System.Web.UI.WebControls.PlaceHolder helpPopUpLocationPH;
		protected System.Web.UI.WebControls.Label locationLabel;
		protected System.Web.UI.WebControls.TextBox locationTB;
		protected System.Web.UI.WebControls.PlaceHolder helpPopUpQueryPH;
		protected System.Web.UI.WebControls.Label queryLabel;
		protected System.Web.UI.WebControls.TextBox queryTB;
		protected System.Web.UI.WebControls.PlaceHolder helpPopUpUniquePH;
		protected System.Web.UI.WebControls.Label uniqueFieldLabel;
		protected System.Web.UI.WebControls.TextBox uniqueFieldTB;
		protected System.Web.UI.WebControls.PlaceHolder helpPopUpResultURLPH;
		protected System.Web.UI.WebControls.Label resultURLLabel;
		protected System.Web.UI.WebControls.TextBox resultURLTB;
		protected System.Web.UI.WebControls.PlaceHolder moreOptionsPH;
		protected System.Web.UI.WebControls.ListBox SourcesLB;
		protected System.Web.UI.WebControls.Label numberOfRecords;
		protected OperationLogViewer OperationLogViewer1;
		
		/// <summary>
		/// Placed into an empty result URL box; its {0}, {1} and {2} placeholders sit in the key,
		/// keyField and sourceID query parameters.
		/// </summary>
		private string defaultResultURL = "http://localhost/recordViewer.aspx?key={0}&keyField={1}&sourceID={2}";
		/// <summary>
		/// Filled from the index in Page_Load and used both to fill SourcesLB and to look up the
		/// selected record; it stays empty in locked mode.
		/// </summary>
		private ArrayList existingSources = new ArrayList();
		private string sourceTypeHelp = "Choose the type of source that you wish to import documents from.\nWebsite - to crawl a web-site.\nFileSystemDocumentStore - to import documents from a virtual directory on this machine.\nMSSQL, Oracle, OLE, CustomDataSetProvider - to import data from a database or dataset";
		/// <summary>
		/// Rebuilt by CreateLabelHash on every load as a JavaScript var statement named texts.
		/// </summary>
		protected string hash;
		
        /// <summary>
        /// Builds a record from the current form values on each read and returns that record's
        /// extension data.
        /// </summary>
        private Hashtable ExtensionDataHash
        {
            get
            {
                IndexableSourceRecord record = CreateCurrentRecord();
                return record.GetExtensionData();
            }
        }

        /// <summary>
        /// Created with each page instance and added to moreOptionsPH on every load, because
        /// dynamically added controls must be re-added on each request.
        /// </summary>
        protected MoreOptionsControl moreOptionsBT = new MoreOptionsControl();
		/// <summary>
		/// Set when opening or reading the index throws IndexLockedException.
		/// </summary>
		protected bool lockedMode = false;

		protected void Page_Load(object sender, EventArgs e)
		{
            Setup();

            // Selecting a source in the browser calls the client function onSourceSelect with the
            // list box.
            SourcesLB.Attributes["onchange"] = "onSourceSelect(this)";
			
			moreOptionsBT.Enabled = true;
            moreOptionsBT.Text = "More Options";
            moreOptionsBT.TargetPage = "Import_MoreOptions.aspx";
            moreOptionsPH.Controls.Add(moreOptionsBT);
            // Starts with null data; sourceTypeDD_SelectedIndexChanged later supplies the
            // extension data when the selected type supports more options.
            moreOptionsBT.SetData(null);
			
			FillHelpPopupControls();

            // Only IndexLockedException is caught. It may come from the constructor or from
            // reading, and either way lockedMode is set and the source list is not filled. The
            // inner finally closes the index whenever it was opened.
            try
			{
				DocumentIndex index = new DocumentIndex(this.Configuration);
				try
				{
					this.existingSources = index.GetIndexableSourceRecords();
					FillSourceList();
				}
				finally
				{
					index.Close();
				}
			}
			catch(IndexLockedException)
			{
				lockedMode = true;
			}
			// Runs on postbacks too, so hash is rebuilt on every request.
			CreateLabelHash();
            
			// Only the first request fills the type list and applies the saved type; on postbacks
			// the drop-down keeps the items it already holds.
			if(!IsPostBack)
			{
                InitDBTypes();
			}
			
		}
		
		/// <summary>
		/// Adds one entry for each source type that has an IndexableSourceFieldsAttribute, shaped
		/// like TypeName:{lt:"...", lte:true, ...}. lt, qt, ut and rt hold the location, query,
		/// unique and result URL label texts, and lte, qte, ute and rte are true when the matching
		/// text exists. lth, qth, uth and rth hold the help texts, and me holds the MoreOptions
		/// flag.
		/// </summary>
		private void CreateLabelHash()
		{
			hash= "var texts = {";			
			SourceType[] sourceTypes = (SourceType[])Enum.GetValues(typeof(SourceType));
			for (int i = 0; i < sourceTypes.Length; i++)
			{
				SourceType sourceType = sourceTypes[i];
				IndexableSourceFieldsAttribute attr = IndexableSourceFieldsAttribute.GetAttribute(sourceType);

				if (attr != null)
				{
					hash += sourceType.ToString() + ":{";
					hash += "lt:\"";
					// Backslashes are doubled so they survive inside a JavaScript string literal.
					hash += attr.LocationText != null ? attr.LocationText.Replace("\\", "\\\\") : "";
					hash += "\", lte:";
					// Boolean.ToString gives True or False, and ToLower turns that into a
					// JavaScript true or false.
					hash += (attr.LocationText == null ? false : true).ToString().ToLower();
					hash += ",qt:\"";
					hash += attr.QueryText != null ? attr.QueryText.Replace("\\", "\\\\") : "";
					hash += "\", qte:";
					hash += (attr.QueryText == null ? false : true).ToString().ToLower();
					hash += ",ut:\"";
					hash += attr.UniqueText != null ? attr.UniqueText : "";
					hash += "\", ute:";
					hash += (attr.UniqueText == null ? false : true).ToString().ToLower();
					hash += ",rt:\"";
					hash += attr.ResultURLText != null ? attr.ResultURLText : "";
					hash += "\", rte:";
					hash += (attr.ResultURLText == null ? false : true).ToString().ToLower();

					// helpAttr and its LocationHelp are used without a null check, so every type
					// with field text must carry both. Each newline becomes backslash-newline, a
					// JavaScript line continuation. Location help also gets a <br /> at each line
					// break, and its apostrophes become backticks.
					IndexableSourceFieldHelpAttribute helpAttr = IndexableSourceFieldHelpAttribute.GetAttribute(sourceType);

					hash += ",lth:\"" + helpAttr.LocationHelp.Replace("\\", "\\\\").Replace("\n", "\\\n<br />").Replace("'", "`") + "\"";
					// Missing query, unique or result URL help becomes an empty string, so every
					// entry has all keys.
					if(helpAttr.QueryHelp != null)
						hash += ",qth:\"" + helpAttr.QueryHelp.Replace("\\", "\\\\").Replace("\n", "\\\n") + "\"";
					else
						hash += ",qth:\"\"";
					if(helpAttr.UniqueHelp != null)
						hash += ",uth:\"" + helpAttr.UniqueHelp.Replace("\\", "\\\\").Replace("\n", "\\\n") + "\"";
					else
						hash += ",uth:\"\"";
					if(helpAttr.ResultURLHelp != null)
						hash += ",rth:\"" + helpAttr.ResultURLHelp.Replace("\\", "\\\\").Replace("\n", "\\\n") + "\"";	
					else
						hash += ",rth:\"\"";					
					hash += ", me:";
					hash += attr.MoreOptions.ToString().ToLower();
					hash += "}";
					if (i < sourceTypes.Length - 2)
					{
						hash += ",";
					}
				}

			}
			hash += "};";

		}

		/// <summary>
		/// Lists only the source types whose persistence attribute has IsPersisted set. If reading
		/// that attribute throws, the type is still listed because show starts true.
		/// </summary>
		public void InitDBTypes()
		{
			Type arrayType = typeof(SourceType);
			sourceTypeDD.Items.Clear();

			// load list from values loaded into enum
			foreach (string name in Enum.GetNames(arrayType))
			{
				bool  show = true;
				try
				{
					show = IndexableSourceRecordPersistenceAttribute.GetAttribute((SourceType)Enum.Parse(typeof(SourceType), name)).IsPersisted;
				}
				catch(Exception)
				{}
				if (show)
				{
					sourceTypeDD.Items.Add(name);
				}
			}

			// Restores the type chosen earlier in this session, then calls the change handler
			// directly so labels, enabled fields and help match the selection; the handler does
			// not use its EventArgs, so null is fine.
			if (Session["sourceTypeDD.SelectedValue"] != null)
				sourceTypeDD.SelectedValue = Session["sourceTypeDD.SelectedValue"].ToString();

			sourceTypeDD_SelectedIndexChanged(this, null);
		}

		/// <summary>
		/// New pop-up instances replace the designer fields on every load. This must run before
		/// sourceTypeDD_SelectedIndexChanged, which writes help text into these instances.
		/// </summary>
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

		/// <summary>
		/// Saves the selection in Session, then applies the type's field attribute: each label
		/// shows its text, and each box is enabled only when that text is non-null.
		/// </summary>
		protected void sourceTypeDD_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Session["sourceTypeDD.SelectedValue"] = sourceTypeDD.SelectedValue;
			SourceType type = (SourceType)Enum.Parse(typeof(SourceType), sourceTypeDD.SelectedItem.ToString());
			IndexableSourceFieldsAttribute attr = IndexableSourceFieldsAttribute.GetAttribute(type);
            
			locationLabel.Text = (attr.LocationText != null) ? attr.LocationText : "";
			locationTB.Enabled = (attr.LocationText != null) ? true : false;			
			queryLabel.Text = (attr.QueryText != null) ? attr.QueryText : "";
			queryTB.Enabled = (attr.QueryText != null) ? true : false;			
			uniqueFieldLabel.Text = (attr.UniqueText != null) ? attr.UniqueText : "";
			uniqueFieldTB.Enabled = (attr.UniqueText!= null) ? true : false;			
			resultURLLabel.Text = (attr.ResultURLText != null) ? attr.ResultURLText : "";
			resultURLTB.Enabled = (attr.ResultURLText != null) ? true : false;
			// An empty result URL box gets the default and existing text is kept; for types
			// without a result URL the default is cleared for the rest of this request.
			if (attr.ResultURLText != null)
			{
				if (this.resultURLTB.Text == "")
					this.resultURLTB.Text = this.defaultResultURL;
			}
			else
			{
				this.defaultResultURL = "";
			}
			this.moreOptionsBT.Enabled = attr.MoreOptions;
			// ExtensionDataHash builds a record from the current inputs, so More Options starts
			// from that record's extension data.
			if (attr.MoreOptions)
			{
			    this.moreOptionsBT.SetData(this.ExtensionDataHash);
			}
			SetHelpTexts();
		}

		/// <summary>
		/// Case-insensitive parse; Enum.Parse throws ArgumentException for a name that is not a
		/// SourceType.
		/// </summary>
		private SourceType GetEnumTypeFromString(string type)
		{
			return (SourceType)Enum.Parse(typeof(SourceType),type, true);
		}


		/// <summary>
		/// The factory builds the record from the selected type and the four field texts, then the
		/// More Options data is applied to it; ExtensionDataHash reads that data back.
		/// </summary>
		private IndexableSourceRecord CreateCurrentRecord()
		{
			SourceType type = GetEnumTypeFromString(sourceTypeDD.SelectedValue);
			IndexableSourceRecord record = IndexableSourceRecordFactory.CreateRecord(
				type, locationTB.Text, queryTB.Text, uniqueFieldTB.Text, resultURLTB.Text);
			record.SetExtensionData(this.moreOptionsBT.Data);
			return record;
		}

		/// <summary>
		/// The field pop-ups all get ".." as their text and only the source type pop-up gets real
		/// help; per-field help is carried in hash as lth, qth, uth and rth.
		/// </summary>
		private void SetHelpTexts()
		{
			SourceType type = (SourceType)Enum.Parse(typeof(SourceType), sourceTypeDD.SelectedItem.ToString());
			IndexableSourceFieldHelpAttribute attr = IndexableSourceFieldHelpAttribute.GetAttribute(type);
			helpPopUpLocation.HelpText = "..";
			helpPopUpQuery.HelpText = "..";
			helpPopUpUnique.HelpText = "..";
			helpPopUpResultURL.HelpText = "..";
			helpPopUpSourceType.HelpText = this.sourceTypeHelp;
		}


        protected void SourcesLB_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            UpdateNumberRecords();
        }

        

        /// <summary>
        /// Opens its own index because Page_Load has already closed its instance; the finally block
        /// closes this one even if counting throws.
        /// </summary>
        private void UpdateNumberRecords()
        {
            DocumentIndex index = new DocumentIndex(this.Configuration);
            try
            {
                int num = index.GetNumberOfDocumentsFromIndexableSource(
                    GetIndexableSourceRecordFromSelectedItem(SourcesLB.SelectedItem));
                numberOfRecords.Text = "Number of records: " + num.ToString();
            }
            finally
            {
                index.Close();
            }    
        }

        /// <summary>
        /// Matches by ToString text because SourcesLB was filled with aRecord.ToString(), so the
        /// first record with equal text wins. It returns null when nothing is selected or no record
        /// matches. "All" maps to a CustomDataSetProvider record whose location is "All".
        /// </summary>
        private IndexableSourceRecord GetIndexableSourceRecordFromSelectedItem(ListItem selected)
        {
            IndexableSourceRecord record = null;
            if (selected != null)
            {
                if (selected.Value != "All")
                {
                    foreach (IndexableSourceRecord aRecord in this.existingSources)
                    {
                        if (aRecord.ToString() == selected.Value)
                            {
                                record = aRecord;
                                break;
                            }
                    }
                }
                else
                {
                    record = IndexableSourceRecordFactory.CreateRecord(SourceType.CustomDataSetProvider, "All", "", "", "");
                }
            }
            return record;
        }
 
		
		/// <summary>
		/// "All" goes first, then each existing source by its ToString text, which is the value
		/// GetIndexableSourceRecordFromSelectedItem matches against.
		/// </summary>
		private void FillSourceList()
		{
			this.SourcesLB.Items.Clear();
			IndexableSourceRecord record = IndexableSourceRecordFactory.CreateRecord(SourceType.CustomDataSetProvider, "All", "", "", "");
			
			this.SourcesLB.Items.Add("All");
			foreach (IndexableSourceRecord aRecord in this.existingSources)
			{
				this.SourcesLB.Items.Add(aRecord.ToString());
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

		}
		#endregion
	}
}
