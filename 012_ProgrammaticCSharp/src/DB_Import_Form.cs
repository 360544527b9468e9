/*
 * A dialog that collects a source type, location, query, unique column and result URL format, then
 * imports that source into a DocumentIndex on a worker thread. On Load it builds the Configuration
 * and the index directory, fills the type list from the SourceType enum, seeds sample values and
 * creates the importer. The Import button disables both buttons, then starts DoImport and
 * ImportUpdater, which share the importer and the importEnded flag. The updater polls the running
 * count once a second. DoImport closes the importer, sets the flag and reports the final count or
 * error through UpdateForm, which marshals onto the UI thread.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Threading;

using Zallavio.SearchEngine;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Index.IndexableSources;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;

namespace Programmatic_CSharp
{
	public class DB_Import_Form : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button closeBT;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.TextBox uniqueFieldTB;
		private System.Windows.Forms.Button importBT;
		private System.Windows.Forms.TextBox resultURLTB;
		private System.Windows.Forms.TextBox queryTB;
		private System.Windows.Forms.TextBox locationTB;
		private System.Windows.Forms.ComboBox typeList;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label uniqueFieldLabel;
		private System.Windows.Forms.Label resultURLLabel;
		private System.Windows.Forms.Label queryLabel;
		private System.Windows.Forms.Label locationLabel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label recordsImportedLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        internal Configuration Configuration
        {
            get
            {
                return _configuration;
            }
        }

		/// <summary>
		/// Written by DoImport when it finishes, and by ImportUpdater if polling throws;
		/// ImportUpdater loops until it is true.
		/// </summary>
		private bool importEnded = false;
		private Configuration _configuration;
		/// <summary>
		/// Created on Load and closed after every import; DoImport replaces it once it reports
		/// IsClosed.
		/// </summary>
		private DocumentIndex importer;

		public DB_Import_Form()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

        public string DataLocation
		{
			get{return locationTB.Text;}
		}

		public string Query
		{
			get{return queryTB.Text;}
		}

		public string UniqueColumn
		{
			get{return uniqueFieldTB.Text;}
		}

		public string ResultURL
		{
			get{return resultURLTB.Text;}
		}

		/// <summary>
		/// Set only by typeList_SelectedIndexChanged and parsed back into a SourceType by DoImport.
		/// </summary>
		private string _type;

		internal void InitDBTypes()
		{
			// Initializes the combobox for the types
			Type modelTypes = typeof(Zallavio.SearchEngine.Index.IndexableSources.SourceType);
			// Drops the items added in InitializeComponent, so the list holds exactly the enum
			// names.
			typeList.Items.Clear();
			foreach(string s in Enum.GetNames(modelTypes)) {
				typeList.Items.Add(s);
			}
		}

		#region Clean up any resources being used
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		private void DB_Import_Form_Load(object sender, System.EventArgs e)
		{
			_configuration = new Configuration();

            // Resolved two folders above the executable's folder.
            _configuration.IndexDirectory = Path.Combine(Application.StartupPath, @"..\..\IndexDirectory");

			InitDBTypes();

			locationTB.Text = @"Provider=Microsoft.Jet.OLEDB.4.0; Data Source=..\Test.mdb";
			queryTB.Text = "SELECT col2,col3,col4 FROM Table1";
			uniqueFieldTB.Text = "col4";
			resultURLTB.Text  = "http://localhost/recordViewer.aspx?key={0}&keyField={1}";

			// The list was just cleared, so this changes the selected index and fires
			// typeList_SelectedIndexChanged, which sets the labels and _type before any import.
			typeList.SelectedItem = SourceType.OLE_DB.ToString();

			importer = new DocumentIndex(Configuration);
		}

		/// <summary>
		/// Retrieves the enum for a string representing the indexable source type
		/// </summary>
		/// <param name="type">the compatible db source type</param>
		/// <returns>the matching enumerated type of indexable source</returns>
		private SourceType GetEnumTypeFromString(string type)
		{
			// Throws if the text is not a SourceType name; DoImport catches this and shows it as
			// an import error.
			return (SourceType) Enum.Parse(typeof(SourceType), type);
		}

		#region Events

		private void typeList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The three database types share one label pair. A type that matches no branch keeps
			// whatever labels were shown before.
			if ((typeList.SelectedItem.ToString() == SourceType.MSSQL_DB.ToString()) ||
				(typeList.SelectedItem.ToString() == SourceType.OLE_DB.ToString()) ||
				(typeList.SelectedItem.ToString() == SourceType.Oracle_DB.ToString()))
			{
				locationLabel.Text = "Connection string";
				queryLabel.Text = "SQL query";
			}
			else if (typeList.SelectedItem.ToString() == SourceType.Web_Spider.ToString())
			{
				locationLabel.Text = "Start Url";
				queryLabel.Text = "";
			}
			else if (typeList.SelectedItem.ToString() == SourceType.XML.ToString())
			{
				locationLabel.Text = "Virtual Directory";
				queryLabel.Text = "Absolute Path";
			}
			else if (typeList.SelectedItem.ToString() == SourceType.Assembly.ToString())
			{
				locationLabel.Text = "Assembly path";
				queryLabel.Text = "Full class name";
			}
			
			_type = typeList.SelectedItem.ToString();
		}

		private void importBT_Click(object sender, System.EventArgs e)
		{
			// Inform the user of the import process
			importBT.Text = "Importing...";
			closeBT.Enabled = false;
			importBT.Enabled = false;
			// Reset before either thread starts, so the updater polls until this import ends.
			importEnded = false;

			// Create a new import process
			Thread importThread = new Thread( new ThreadStart(DoImport));
			importThread.Start();

			// Starts an updater process
			Thread updater = new Thread(new ThreadStart(ImportUpdater));
			updater.Start();
		}

		/// <summary>
		/// Runs on its own thread until importEnded is set, showing importer.ItemsImported once a
		/// second.
		/// </summary>
		private void ImportUpdater()
		{
			try {
			while (! importEnded)
			{
				if (importer != null)
					UpdateForm(importer.ItemsImported, "", false);
				Thread.Sleep(1000);
			}}
			catch (Exception exx)
			{
				// Ends the loop and shows the error text, and also re-enables the buttons.
				importEnded = true;
				UpdateForm(-1,exx.Message,true);
			}
		}

		private delegate void UpdateImportDelegate(int itemsImported, string exMessage);
		private delegate void UpdateButtonsDelegate();

		/// <summary>
		/// Can be called from any thread. itemsImported below zero means exMessage is shown instead
		/// of a count. When finished is true, the Import and Close buttons are restored.
		/// </summary>
		public void UpdateForm(int itemsImported, string exMessage, bool finished)
		{
			if (recordsImportedLabel.InvokeRequired)
				recordsImportedLabel.Invoke(new UpdateImportDelegate(UpdateImport_Invoked),
					new object[]{itemsImported, exMessage});
			else
				UpdateImport_Invoked(itemsImported, exMessage);

			if (finished)
			{
				if (importBT.InvokeRequired)
					importBT.Invoke(new UpdateButtonsDelegate(UpdateButtons_Invoked));
				else
					UpdateButtons_Invoked();
			}
		}

		private void UpdateButtons_Invoked()
		{
			importBT.Enabled = true;
			importBT.Text = "Import";
			closeBT.Enabled = true;
		}
 
		private void UpdateImport_Invoked(int itemsImported, string exMessage)
		{
			// For example, (-1, "Exception: x") shows "Exception: x", while (12, null) shows
			// "Number of imported records: 12".
			if (itemsImported >= 0)
				recordsImportedLabel.Text = "Number of imported records: " + itemsImported;
			else
				recordsImportedLabel.Text = exMessage;
		}

		private void DoImport()
		{
			bool exceptionOccured = false;
			String exMessage = "";
			ArrayList data = null;

			try
			{
                SourceType type = GetEnumTypeFromString(_type);
				// The finally block closes the importer after each run, so a second import needs a
				// new instance.
				if (importer.IsClosed)
				{
					importer = new DocumentIndex(Configuration);
				}

                //Create the source of data to import (databases, xml, web, etc)
				string[] fields = (string[])Invoke(new Func<string[]>(() => new string[] { DataLocation, Query, UniqueColumn, ResultURL }));
				IndexableSourceRecord dbRecord = IndexableSourceRecordFactory.CreateRecord(type, fields[0], fields[1], fields[2], fields[3]);

				// Start the import
				data = importer.Import(dbRecord);
			}
			catch(Exception ex)
			{
				exceptionOccured = true;
				exMessage = "Exception: " + ex.Message;
			}
			finally
			{
				// Close the indexer
				importer.Close();
				importEnded = true;

				// Inform the updater if successful
				if (data != null)
					UpdateForm(data.Count, null, true);
				
				// Otherwise, inform of the exception
				if (exceptionOccured)
					UpdateForm(-1, exMessage, true);
			}
		}

		private void uniqueFieldTB_TextChanged(object sender, System.EventArgs e)
		{
			// Only warns and leaves the text as typed, so the message appears again on each edit
			// while the character remains.
			if (((TextBox) sender).Text.IndexOf('&') > -1)
				MessageBox.Show(this, "Unique Column mustn't contain '&' characters, please remove it.");
			if (((TextBox) sender).Text.IndexOf('?') > -1)
				MessageBox.Show(this, "Unique Column mustn't contain '?' characters, please remove it.");
		}

		private void closeBT_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Keeps the form open while an import runs, as the disabled Close button does.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// The Close button is disabled only while an import runs, so cancelling here blocks
			// the title-bar close and other close requests during that time.
			if (!closeBT.Enabled)
				e.Cancel = true;
			base.OnClosing(e);
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.recordsImportedLabel = new System.Windows.Forms.Label();
            this.uniqueFieldTB = new System.Windows.Forms.TextBox();
            this.importBT = new System.Windows.Forms.Button();
            this.resultURLTB = new System.Windows.Forms.TextBox();
            this.queryTB = new System.Windows.Forms.TextBox();
            this.locationTB = new System.Windows.Forms.TextBox();
            this.typeList = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.uniqueFieldLabel = new System.Windows.Forms.Label();
            this.resultURLLabel = new System.Windows.Forms.Label();
            this.queryLabel = new System.Windows.Forms.Label();
            this.locationLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.closeBT = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.panel2);
            this.groupBox1.Controls.Add(this.panel1);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(528, 216);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Add New Indexable Source";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.recordsImportedLabel);
            this.panel2.Controls.Add(this.uniqueFieldTB);
            this.panel2.Controls.Add(this.importBT);
            this.panel2.Controls.Add(this.resultURLTB);
            this.panel2.Controls.Add(this.queryTB);
            this.panel2.Controls.Add(this.locationTB);
            this.panel2.Controls.Add(this.typeList);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(136, 16);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(389, 197);
            this.panel2.TabIndex = 1;
            // 
            // recordsImportedLabel
            // 
            this.recordsImportedLabel.AutoSize = true;
            this.recordsImportedLabel.Location = new System.Drawing.Point(150, 169);
            this.recordsImportedLabel.Name = "recordsImportedLabel";
            this.recordsImportedLabel.Size = new System.Drawing.Size(0, 13);
            this.recordsImportedLabel.TabIndex = 9;
            // 
            // uniqueFieldTB
            // 
            this.uniqueFieldTB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.uniqueFieldTB.Location = new System.Drawing.Point(0, 96);
            this.uniqueFieldTB.Name = "uniqueFieldTB";
            this.uniqueFieldTB.Size = new System.Drawing.Size(384, 20);
            this.uniqueFieldTB.TabIndex = 7;
            this.uniqueFieldTB.TextChanged += new System.EventHandler(this.uniqueFieldTB_TextChanged);
            // 
            // importBT
            // 
            this.importBT.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.importBT.Location = new System.Drawing.Point(47, 160);
            this.importBT.Name = "importBT";
            this.importBT.Size = new System.Drawing.Size(75, 23);
            this.importBT.TabIndex = 6;
            this.importBT.Text = "Import";
            this.importBT.Click += new System.EventHandler(this.importBT_Click);
            // 
            // resultURLTB
            // 
            this.resultURLTB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.resultURLTB.Location = new System.Drawing.Point(0, 128);
            this.resultURLTB.Name = "resultURLTB";
            this.resultURLTB.Size = new System.Drawing.Size(384, 20);
            this.resultURLTB.TabIndex = 4;
            this.resultURLTB.Text = "http://localhost/recordViewer.aspx?key={0}&keyField={1}";
            // 
            // queryTB
            // 
            this.queryTB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.queryTB.Location = new System.Drawing.Point(0, 64);
            this.queryTB.Name = "queryTB";
            this.queryTB.Size = new System.Drawing.Size(384, 20);
            this.queryTB.TabIndex = 3;
            // 
            // locationTB
            // 
            this.locationTB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.locationTB.Location = new System.Drawing.Point(0, 32);
            this.locationTB.Name = "locationTB";
            this.locationTB.Size = new System.Drawing.Size(384, 20);
            this.locationTB.TabIndex = 2;
            // 
            // typeList
            // 
            this.typeList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.typeList.Items.AddRange(new object[] {
            "MSSQL_DB",
            "OLE_DB",
            "Oracle_DB",
            "XML"});
            this.typeList.Location = new System.Drawing.Point(0, 0);
            this.typeList.Name = "typeList";
            this.typeList.Size = new System.Drawing.Size(192, 21);
            this.typeList.TabIndex = 1;
            this.typeList.SelectedIndexChanged += new System.EventHandler(this.typeList_SelectedIndexChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.uniqueFieldLabel);
            this.panel1.Controls.Add(this.resultURLLabel);
            this.panel1.Controls.Add(this.queryLabel);
            this.panel1.Controls.Add(this.locationLabel);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(3, 16);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(133, 197);
            this.panel1.TabIndex = 0;
            // 
            // uniqueFieldLabel
            // 
            this.uniqueFieldLabel.Location = new System.Drawing.Point(8, 96);
            this.uniqueFieldLabel.Name = "uniqueFieldLabel";
            this.uniqueFieldLabel.Size = new System.Drawing.Size(128, 23);
            this.uniqueFieldLabel.TabIndex = 4;
            this.uniqueFieldLabel.Text = "Unique field";
            // 
            // resultURLLabel
            // 
            this.resultURLLabel.Location = new System.Drawing.Point(8, 128);
            this.resultURLLabel.Name = "resultURLLabel";
            this.resultURLLabel.Size = new System.Drawing.Size(128, 23);
            this.resultURLLabel.TabIndex = 3;
            this.resultURLLabel.Text = "Result URL format";
            // 
            // queryLabel
            // 
            this.queryLabel.Location = new System.Drawing.Point(8, 64);
            this.queryLabel.Name = "queryLabel";
            this.queryLabel.Size = new System.Drawing.Size(128, 23);
            this.queryLabel.TabIndex = 2;
            this.queryLabel.Text = "<query>";
            // 
            // locationLabel
            // 
            this.locationLabel.Location = new System.Drawing.Point(8, 32);
            this.locationLabel.Name = "locationLabel";
            this.locationLabel.Size = new System.Drawing.Size(128, 23);
            this.locationLabel.TabIndex = 1;
            this.locationLabel.Text = "<location>";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Type of source";
            // 
            // closeBT
            // 
            this.closeBT.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeBT.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeBT.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.closeBT.Location = new System.Drawing.Point(453, 251);
            this.closeBT.Name = "closeBT";
            this.closeBT.Size = new System.Drawing.Size(83, 23);
            this.closeBT.TabIndex = 2;
            this.closeBT.Text = "Close";
            this.closeBT.Click += new System.EventHandler(this.closeBT_Click);
            // 
            // DB_Import_Form
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeBT;
            this.ClientSize = new System.Drawing.Size(544, 286);
            this.Controls.Add(this.closeBT);
            this.Controls.Add(this.groupBox1);
            this.MinimumSize = new System.Drawing.Size(544, 320);
            this.Name = "DB_Import_Form";
            this.Text = "Indexable Sources";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.DB_Import_Form_Load);
            this.groupBox1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
