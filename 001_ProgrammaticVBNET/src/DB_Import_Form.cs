/*
 * A Windows Forms dialog that takes a source type, a location, a query, a unique field and a
 * result URL format, and imports that source into a DocumentIndex on a worker thread. On load it
 * builds a Configuration whose index folder sits one level above the startup folder, fills the
 * type list from SourceType and prefills sample OLE DB values. The Import button disables both
 * buttons and starts two threads, DoImport and ImportUpdater, which share the importer and the
 * importEnded flag. The updater polls the running count once a second, and DoImport reports the
 * final count or error, with every label and button change routed through UpdateForm onto the UI
 * thread.
 */
namespace Programmatic_VB.NET
{
    using Microsoft.VisualBasic.CompilerServices;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Forms;
    using Zallavio.SearchEngine;
    using Zallavio.SearchEngine.Index;
    using Zallavio.SearchEngine.Index.IndexableSources;
    using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;

    [DesignerGenerated]
    public class DB_Import_Form : Form
    {
        [AccessedThroughProperty("closeBT")]
        private Button _closeBT;
        private GroupBox groupBox1;
        private Panel panel2;
        [AccessedThroughProperty("uniqueFieldTB")]
        private TextBox _uniqueFieldTB;
        [AccessedThroughProperty("importBT")]
        private Button _importBT;
        private TextBox resultURLTB;
        private TextBox queryTB;
        private TextBox locationTB;
        [AccessedThroughProperty("typeList")]
        private ComboBox _typeList;
        private Panel panel1;
        private Label uniqueFieldLabel;
        private Label resultURLLabel;
        private Label queryLabel;
        private Label locationLabel;
        private Label label1;
        private Label recordsImportedLabel;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The setter moves closeBT_Click from the old button to the new one, so the assignment in
        /// InitializeComponent is what wires the event; writing _closeBT directly would leave the
        /// button with no handler.
        /// </summary>
        private Button closeBT
        {
            [DebuggerNonUserCode]
            get
            {
                return this._closeBT;
            }
            [MethodImpl(MethodImplOptions.Synchronized), DebuggerNonUserCode]
            set
            {
                EventHandler handler = new EventHandler(this.closeBT_Click);
                if (this._closeBT != null)
                {
                    this._closeBT.Click -= handler;
                }
                this._closeBT = value;
                if (this._closeBT != null)
                {
                    this._closeBT.Click += handler;
                }
            }
        }

        /// <summary>
        /// Same pattern as closeBT: assigning the property attaches uniqueFieldTB_TextChanged to
        /// the new text box.
        /// </summary>
        private TextBox uniqueFieldTB
        {
            [DebuggerNonUserCode]
            get
            {
                return this._uniqueFieldTB;
            }
            [MethodImpl(MethodImplOptions.Synchronized), DebuggerNonUserCode]
            set
            {
                EventHandler handler = new EventHandler(this.uniqueFieldTB_TextChanged);
                if (this._uniqueFieldTB != null)
                {
                    this._uniqueFieldTB.TextChanged -= handler;
                }
                this._uniqueFieldTB = value;
                if (this._uniqueFieldTB != null)
                {
                    this._uniqueFieldTB.TextChanged += handler;
                }
            }
        }

        /// <summary>
        /// Same pattern: assigning the property attaches importBT_Click to the new button.
        /// </summary>
        private Button importBT
        {
            [DebuggerNonUserCode]
            get
            {
                return this._importBT;
            }
            [MethodImpl(MethodImplOptions.Synchronized), DebuggerNonUserCode]
            set
            {
                EventHandler handler = new EventHandler(this.importBT_Click);
                if (this._importBT != null)
                {
                    this._importBT.Click -= handler;
                }
                this._importBT = value;
                if (this._importBT != null)
                {
                    this._importBT.Click += handler;
                }
            }
        }

        /// <summary>
        /// Same pattern: assigning the property attaches typeList_SelectedIndexChanged to the new
        /// combo box.
        /// </summary>
        private ComboBox typeList
        {
            [DebuggerNonUserCode]
            get
            {
                return this._typeList;
            }
            [MethodImpl(MethodImplOptions.Synchronized), DebuggerNonUserCode]
            set
            {
                EventHandler handler = new EventHandler(this.typeList_SelectedIndexChanged);
                if (this._typeList != null)
                {
                    this._typeList.SelectedIndexChanged -= handler;
                }
                this._typeList = value;
                if (this._typeList != null)
                {
                    this._typeList.SelectedIndexChanged += handler;
                }
            }
        }

        /// <summary>
        /// Only the designer container is disposed here; the index is closed in OnClosing instead.
        /// </summary>
        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The four combo items added here are cleared and replaced by InitDBTypes when the form
        /// loads.
        /// </summary>
        [DebuggerStepThrough]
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
            //groupBox1
            //
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
            this.groupBox1.Controls.Add(this.panel2);
            this.groupBox1.Controls.Add(this.panel1);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(531, 237);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Add New Indexable Source";
            //
            //panel2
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
            this.panel2.Size = new System.Drawing.Size(392, 218);
            this.panel2.TabIndex = 1;
            //
            //recordsImportedLabel
            //
            this.recordsImportedLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
            this.recordsImportedLabel.Location = new System.Drawing.Point(125, 160);
            this.recordsImportedLabel.Name = "recordsImportedLabel";
            this.recordsImportedLabel.Size = new System.Drawing.Size(266, 58);
            this.recordsImportedLabel.TabIndex = 8;
            //
            //uniqueFieldTB
            //
            this.uniqueFieldTB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.uniqueFieldTB.Location = new System.Drawing.Point(0, 96);
            this.uniqueFieldTB.Name = "uniqueFieldTB";
            this.uniqueFieldTB.Size = new System.Drawing.Size(387, 20);
            this.uniqueFieldTB.TabIndex = 7;
            //
            //importBT
            //
            this.importBT.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.importBT.Location = new System.Drawing.Point(22, 160);
            this.importBT.Name = "importBT";
            this.importBT.Size = new System.Drawing.Size(75, 23);
            this.importBT.TabIndex = 6;
            this.importBT.Text = "Import";
            //
            //resultURLTB
            //
            this.resultURLTB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.resultURLTB.Location = new System.Drawing.Point(0, 128);
            this.resultURLTB.Name = "resultURLTB";
            this.resultURLTB.Size = new System.Drawing.Size(387, 20);
            this.resultURLTB.TabIndex = 4;
            this.resultURLTB.Text = "http://localhost/recordViewer.aspx?key={0}&keyField={1}";
            //
            //queryTB
            //
            this.queryTB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.queryTB.Location = new System.Drawing.Point(0, 64);
            this.queryTB.Name = "queryTB";
            this.queryTB.Size = new System.Drawing.Size(387, 20);
            this.queryTB.TabIndex = 3;
            //
            //locationTB
            //
            this.locationTB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.locationTB.Location = new System.Drawing.Point(0, 32);
            this.locationTB.Name = "locationTB";
            this.locationTB.Size = new System.Drawing.Size(387, 20);
            this.locationTB.TabIndex = 2;
            //
            //typeList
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
            //
            //panel1
            //
            this.panel1.Controls.Add(this.uniqueFieldLabel);
            this.panel1.Controls.Add(this.resultURLLabel);
            this.panel1.Controls.Add(this.queryLabel);
            this.panel1.Controls.Add(this.locationLabel);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(3, 16);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(133, 218);
            this.panel1.TabIndex = 0;
            //
            //uniqueFieldLabel
            //
            this.uniqueFieldLabel.Location = new System.Drawing.Point(8, 96);
            this.uniqueFieldLabel.Name = "uniqueFieldLabel";
            this.uniqueFieldLabel.Size = new System.Drawing.Size(128, 23);
            this.uniqueFieldLabel.TabIndex = 4;
            this.uniqueFieldLabel.Text = "Unique field";
            //
            //resultURLLabel
            //
            this.resultURLLabel.Location = new System.Drawing.Point(8, 128);
            this.resultURLLabel.Name = "resultURLLabel";
            this.resultURLLabel.Size = new System.Drawing.Size(128, 23);
            this.resultURLLabel.TabIndex = 3;
            this.resultURLLabel.Text = "Result URL format";
            //
            //queryLabel
            //
            this.queryLabel.Location = new System.Drawing.Point(8, 64);
            this.queryLabel.Name = "queryLabel";
            this.queryLabel.Size = new System.Drawing.Size(128, 23);
            this.queryLabel.TabIndex = 2;
            this.queryLabel.Text = "<query>";
            //
            //locationLabel
            //
            this.locationLabel.Location = new System.Drawing.Point(8, 32);
            this.locationLabel.Name = "locationLabel";
            this.locationLabel.Size = new System.Drawing.Size(128, 23);
            this.locationLabel.TabIndex = 1;
            this.locationLabel.Text = "<location>";
            //
            //label1
            //
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Type of source";
            //
            //closeBT
            //
            this.closeBT.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.closeBT.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeBT.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.closeBT.Location = new System.Drawing.Point(448, 251);
            this.closeBT.Name = "closeBT";
            this.closeBT.Size = new System.Drawing.Size(83, 23);
            this.closeBT.TabIndex = 2;
            this.closeBT.Text = "Close";
            //
            //DB_Import_Form
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.closeBT;
            this.ClientSize = new System.Drawing.Size(547, 291);
            this.Controls.Add(this.closeBT);
            this.Controls.Add(this.groupBox1);
            this.MinimumSize = new System.Drawing.Size(544, 320);
            this.Name = "DB_Import_Form";
            this.Text = "Indexable Sources";
            this.TopMost = true;
            this.groupBox1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        
        /// <summary>
        /// Load fires only once the form is shown, so attaching the handler before
        /// InitializeComponent is fine.
        /// </summary>
        public DB_Import_Form()
        {
            this.Load += new System.EventHandler(this.DB_Import_Form_Load);
            this.importEnded = false;
            this.InitializeComponent();
        }

        /// <summary>
        /// Used with Control.Invoke so that the updates run on the thread that owns the controls.
        /// </summary>
        public delegate void UpdateButtonsDelegate();

        public delegate void UpdateImportDelegate(int itemsImported, string exMessage);

        /// <summary>
        /// Stays null until DB_Import_Form_Load runs.
        /// </summary>
        internal Configuration Configuration
        {
            get
            {
                return this._configuration;
            }
        }

        /// <summary>
        /// Reads the TextBox directly, so it must be called on the UI thread; DoImport therefore
        /// reads it through Invoke. The same holds for Query, UniqueColumn and ResultURL.
        /// </summary>
        public string DataLocation
        {
            get
            {
                return this.locationTB.Text;
            }
        }

        public string Query
        {
            get
            {
                return this.queryTB.Text;
            }
        }

        public string UniqueColumn
        {
            get
            {
                return this.uniqueFieldTB.Text;
            }
        }

        public string ResultURL
        {
            get
            {
                return this.resultURLTB.Text;
            }
        }

        /// <summary>
        /// Fills the list with every SourceType name in the order Enum.GetNames returns, so names
        /// such as WebCrawl, custom and CustomInMemory can appear next to the four designer
        /// entries.
        /// </summary>
        internal void InitDBTypes()
        {
            this.typeList.Items.Clear();
            string[] names = Enum.GetNames(typeof(SourceType));
            for (int i = 0; i < names.Length; i++)
            {
                this.typeList.Items.Add(names[i]);
            }
        }

        /// <summary>
        /// Configuration is created before the index, because the DocumentIndex constructor
        /// receives it.
        /// </summary>
        private void DB_Import_Form_Load(object sender, EventArgs e)
        {
            this._configuration = new Configuration();
            // Path.Combine does not normalise "..", so the stored path keeps the form
            // StartupPath\..\IndexDirectory.
            this.Configuration.IndexDirectory = Path.Combine(System.Windows.Forms.Application.StartupPath, @"..\IndexDirectory");
            this.InitDBTypes();
            this.locationTB.Text = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=..\\Test.mdb";
            this.queryTB.Text = "SELECT col2,col3,col4 FROM Table1";
            this.uniqueFieldTB.Text = "col4";
            this.resultURLTB.Text = "http://localhost/recordViewer.aspx?key={0}&keyField={1}";
            // Setting SelectedItem raises typeList_SelectedIndexChanged, which sets _type; if
            // nothing were selected, _type would stay null and the parse in DoImport would throw,
            // which is reported as a failed import.
            this.typeList.SelectedItem = SourceType.OLE_DB.ToString();
            this.importer = new DocumentIndex(this.Configuration);
        }

        /// <summary>
        /// Keeps the form open while an import runs (the Close button is disabled then), and
        /// otherwise closes the index if it is still open, before the form closes.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!this.closeBT.Enabled)
            {
                e.Cancel = true;
            }
            else if (((this.importer != null) && !this.importer.IsClosed))
            {
                this.importer.Close();
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Enum.Parse is case-sensitive and throws ArgumentException for an unknown name; its boxed
        /// result goes through Conversions.ToInteger before the cast back to SourceType.
        /// </summary>
        private SourceType GetEnumTypeFromString(string type)
        {
            return (SourceType)Conversions.ToInteger(Enum.Parse(typeof(SourceType), type));
        }

        private void typeList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The comparisons are binary, so they are case-sensitive. MSSQL_DB, OLE_DB and XML
            // share one set of captions, while Oracle_DB matches no branch and keeps whatever
            // captions were shown before.
            if (((Operators.CompareString(this.typeList.SelectedItem.ToString(), SourceType.MSSQL_DB.ToString(), false) == 0) || (Operators.CompareString(this.typeList.SelectedItem.ToString(), SourceType.OLE_DB.ToString(), false) == 0)) || (Operators.CompareString(this.typeList.SelectedItem.ToString(), SourceType.XML.ToString(), false) == 0))
            {
                this.locationLabel.Text = "Connection string";
                this.queryLabel.Text = "SQL query";
            }
            else if (Operators.CompareString(this.typeList.SelectedItem.ToString(), SourceType.WebCrawl.ToString(), false) == 0)
            {
                this.locationLabel.Text = "Start Url";
                this.queryLabel.Text = "";
            }
            else if (Operators.CompareString(this.typeList.SelectedItem.ToString(), SourceType.custom.ToString(), false) == 0)
            {
                this.locationLabel.Text = "Virtual Directory";
                this.queryLabel.Text = "Absolute Path";
            }
            else if (Operators.CompareString(this.typeList.SelectedItem.ToString(), SourceType.CustomInMemory.ToString(), false) == 0)
            {
                this.locationLabel.Text = "Assembly path";
                this.queryLabel.Text = "Full class name";
            }
            // Runs for every selection, including the ones no branch matched.
            this._type = this.typeList.SelectedItem.ToString();
        }

        private void importBT_Click(object sender, EventArgs e)
        {
            this.importBT.Text = "Importing...";
            this.closeBT.Enabled = false;
            this.importBT.Enabled = false;
            // Reset before either thread starts, so the updater polls until this import ends.
            this.importEnded = false;
            // Both threads are foreground threads, so they keep the process alive until they
            // finish.
            Thread importThread = new Thread(new ThreadStart(this.DoImport));
            importThread.Start();
            Thread updaterThread = new Thread(new ThreadStart(this.ImportUpdater));
            updaterThread.Start();
        }

        /// <summary>
        /// Posts the current count right away and then about once a second. After DoImport sets
        /// importEnded, the loop may still post one last intermediate count before it sees the
        /// flag.
        /// </summary>
        private void ImportUpdater()
        {
            try
            {
                while (!this.importEnded)
                {
                    if (!(this.importer == null))
                    {
                        this.UpdateForm(this.importer.ItemsImported, "", false);
                    }
                    Thread.Sleep(1000);
                }
            }
            catch (Exception exception)
            {
                // ProjectData records the exception for the VB runtime's Err object, and the
                // matching clear resets it once the error has been reported.
                ProjectData.SetProjectError(exception);
                // Setting the flag and passing finished = true lets the buttons come back even if
                // polling fails.
                this.importEnded = true;
                this.UpdateForm(-1, exception.Message, true);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Called from the worker threads. Invoke blocks until the UI thread has run the update. A
        /// negative count means the label shows exMessage instead of a number, and finished also
        /// re-enables both buttons.
        /// </summary>
        public void UpdateForm(int itemsImported, string exMessage, bool finished)
        {
            if (this.recordsImportedLabel.InvokeRequired)
            {
                this.recordsImportedLabel.Invoke(new UpdateImportDelegate(this.UpdateImport_Invoked), new object[] { itemsImported, exMessage });
            }
            else
            {
                this.UpdateImport_Invoked(itemsImported, exMessage);
            }
            if (finished)
            {
                if (this.importBT.InvokeRequired)
                {
                    this.importBT.Invoke(new UpdateButtonsDelegate(this.UpdateButtons_Invoked));
                }
                else
                {
                    this.UpdateButtons_Invoked();
                }
            }
        }

        /// <summary>
        /// Restores the state that importBT_Click changed, which also lets OnClosing allow the form
        /// to close again.
        /// </summary>
        private void UpdateButtons_Invoked()
        {
            this.importBT.Enabled = true;
            this.importBT.Text = "Import";
            this.closeBT.Enabled = true;
        }

        /// <summary>
        /// For example, 42 shows "Number of imported records: 42", while -1 shows the error text
        /// passed in.
        /// </summary>
        private void UpdateImport_Invoked(int itemsImported, string exMessage)
        {
            if (itemsImported >= 0)
            {
                this.recordsImportedLabel.Text = ("Number of imported records: " + Conversions.ToString(itemsImported));
            }
            else
            {
                this.recordsImportedLabel.Text = exMessage;
            }
        }

        private void DoImport()
        {
            string message = "";
            ArrayList list = null;
            bool failed = false;
            try
            {
                SourceType type = this.GetEnumTypeFromString(this._type);
                // The finally block below closes the index after every run, so a second import
                // needs a fresh DocumentIndex built from the same Configuration.
                if (this.importer.IsClosed)
                {
                    this.importer = new DocumentIndex(this.Configuration);
                }
                // The text boxes belong to the UI thread, so all four values are read in a single
                // Invoke and returned as one array, in the order location, query, unique column,
                // URL format.
                string[] fields = (string[])this.Invoke(new Func<string[]>(() => new string[] { this.DataLocation, this.Query, this.UniqueColumn, this.ResultURL }));
                IndexableSourceRecord record = IndexableSourceRecordFactory.CreateRecord(type, fields[0], fields[1], fields[2], fields[3]);
                // The returned ArrayList's Count becomes the final figure shown to the user.
                list = this.importer.Import(record);
            }
            catch (Exception exception)
            {
                ProjectData.SetProjectError(exception);
                failed = true;
                message = ("Exception: " + exception.Message);
                ProjectData.ClearProjectError();
            }
            finally
            {
                // The index is closed on both success and failure. importEnded is set only after
                // that, and before the final report, so the updater stops polling a closed index.
                this.importer.Close();
                this.importEnded = true;
                // If an exception was thrown, list stays null, so exactly one of the two reports
                // below runs.
                if ((list != null))
                {
                    this.UpdateForm(list.Count, null, true);
                }
                if (failed)
                {
                    this.UpdateForm(-1, message, true);
                }
            }
        }

        private void uniqueFieldTB_TextChanged(object sender, EventArgs e)
        {
            // Warns on every keystroke while the text contains '&'. The text itself is not
            // changed, and when both '&' and '?' are present, both messages appear for one change.
            bool invalid = ((TextBox)sender).Text.IndexOf('&') > -1;
            if (invalid)
            {
                MessageBox.Show(this, "Unique Column mustn't contain '&' characters, please remove it.");
            }
            invalid = ((TextBox)sender).Text.IndexOf('?') > -1;
            if (invalid)
            {
                MessageBox.Show(this, "Unique Column mustn't contain '?' characters, please remove it.");
            }

        }

        /// <summary>
        /// Close raises OnClosing, which keeps the form open while an import runs. The button is
        /// also the form's CancelButton, so Escape has the same effect.
        /// </summary>
        private void closeBT_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Created in DB_Import_Form_Load and shared by every index that DoImport creates.
        /// </summary>
        private Configuration _configuration;
        /// <summary>
        /// Replaced by DoImport after each closed run, and read by the updater thread while an
        /// import runs.
        /// </summary>
        private DocumentIndex importer;
        /// <summary>
        /// The selected SourceType name, set by typeList_SelectedIndexChanged and parsed in
        /// DoImport.
        /// </summary>
        private string _type;
        /// <summary>
        /// Written by both worker threads and by importBT_Click, and it ends the updater's polling
        /// loop.
        /// </summary>
        private bool importEnded;
    }
}
