/*
 * A Windows Forms dialog that collects a source type, a location, a query, a unique column and a
 * result URL format, then runs a DocumentIndex import with them on a background thread. On load it
 * builds a configuration whose index directory sits beside the startup path, fills the type list
 * from the SourceType enum and prefills sample OLE DB values. Clicking Import disables both
 * buttons and starts two threads. DoImport runs the import and then sets importEnded, while
 * ImportUpdater polls the item count once a second until that flag is set. Both threads report
 * through UpdateForm, which moves label and button changes onto the UI thread, and the form
 * refuses to close while the Close button is disabled.
 */
namespace Programmatic_VB.NET.Programmatic_VB;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Zallavio.SearchEngine;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Index.IndexableSources;
using Microsoft.VisualBasic.CompilerServices;

public class DB_Import_Form : System.Windows.Forms.Form
{
    private Button _closeBT;

    private TextBox _uniqueFieldTB;

    private ComboBox _typeList;

    private Button _importBT;

    private Zallavio.SearchEngine.Configuration _configuration;

    /// <summary>
    /// Created on load and replaced in DoImport when it has been closed; each import closes it in
    /// its finally block, so the next click reopens a fresh index.
    /// </summary>
    private Zallavio.SearchEngine.Index.DocumentIndex importer;

    /// <summary>
    /// Name of the selected SourceType, set only by typeList_SelectedIndexChanged and parsed back
    /// into the enum by DoImport.
    /// </summary>
    private string _type;

    /// <summary>
    /// Set by the import thread when it finishes, or by the updater when it fails; the updater loop
    /// stops once it reads true.
    /// </summary>
    private bool importEnded;

    private System.Windows.Forms.GroupBox groupBox1;

    private System.Windows.Forms.Panel panel2;

    private System.Windows.Forms.TextBox resultURLTB;

    private System.Windows.Forms.TextBox queryTB;

    private System.Windows.Forms.TextBox locationTB;

    private System.Windows.Forms.Panel panel1;

    private System.Windows.Forms.Label uniqueFieldLabel;

    private System.Windows.Forms.Label resultURLLabel;

    private System.Windows.Forms.Label queryLabel;

    private System.Windows.Forms.Label locationLabel;

    private System.Windows.Forms.Label label1;

    private System.Windows.Forms.Label recordsImportedLabel;

    //Required by the Windows Form Designer
    private System.ComponentModel.IContainer components;
    internal Zallavio.SearchEngine.Configuration Configuration
    {
        get { return _configuration; }
    }

    public string DataLocation
    {
        get { return locationTB.Text; }
    }

    public string Query
    {
        get { return queryTB.Text; }
    }

    public string UniqueColumn
    {
        get { return uniqueFieldTB.Text; }
    }

    public string ResultURL
    {
        get { return resultURLTB.Text; }
    }

    /// <summary>
    /// Replaces the designer's fixed entries with every SourceType name, so any selected item
    /// parses back through GetEnumTypeFromString.
    /// </summary>
    internal void InitDBTypes()
    {
        typeList.Items.Clear();
        foreach (string name in Enum.GetNames(typeof(SourceType)))
        {
            typeList.Items.Add(name);
        }
    }

    private void DB_Import_Form_Load(object sender, System.EventArgs e)
    {
        _configuration = new Zallavio.SearchEngine.Configuration();
        // Resolves one level up from the startup folder, e.g. a startup path C:\app\bin gives
        // C:\app\bin\..\IndexDirectory.
        Configuration.IndexDirectory = Path.Combine(Application.StartupPath, @"..\IndexDirectory");
        InitDBTypes();
        locationTB.Text = @"Provider=Microsoft.Jet.OLEDB.4.0; Data Source=..\Test.mdb";
        queryTB.Text = "SELECT col2,col3,col4 FROM Table1";
        uniqueFieldTB.Text = "col4";
        resultURLTB.Text = "http://localhost/recordViewer.aspx?key={0}&keyField={1}";
        // Setting SelectedItem raises SelectedIndexChanged, which sets _type and the labels;
        // without this step _type stays null until the user picks a type.
        typeList.SelectedItem = Enum.GetName(typeof(SourceType), SourceType.OLE_DB);
        // Built after the index directory is set, because DocumentIndex takes the configuration it
        // will write to.
        importer = new DocumentIndex(Configuration);
    }

    private SourceType GetEnumTypeFromString(string type)
    {
        // Enum.Parse returns a boxed enum value, which is converted to an integer and cast back;
        // an unknown or null name throws, and DoImport catches it.
        return (SourceType)Conversions.ToInteger(Enum.Parse(typeof(SourceType), type));
    }

    private void typeList_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        // The three database types share the connection string and SQL query labels; the
        // comparison is case-sensitive, and the non-short-circuit | evaluates all three tests. A
        // type matched by no branch leaves the labels as they were but still updates _type.
        if (string.Compare(typeList.SelectedItem.ToString(), Enum.GetName(typeof(SourceType), SourceType.Oracle_DB), false) == 0 | string.Compare(typeList.SelectedItem.ToString(), Enum.GetName(typeof(SourceType), SourceType.OLE_DB), false) == 0 | string.Compare(typeList.SelectedItem.ToString(), Enum.GetName(typeof(SourceType), SourceType.MSSQL_DB), false) == 0)
        {
            locationLabel.Text = "Connection string";
            queryLabel.Text = "SQL query";
        }
        else if (string.Compare(typeList.SelectedItem.ToString(), Enum.GetName(typeof(SourceType), SourceType.WebCrawl), false) == 0)
        {
            locationLabel.Text = "Start Url";
            queryLabel.Text = "";
        }
        else if (string.Compare(typeList.SelectedItem.ToString(), Enum.GetName(typeof(SourceType), SourceType.VirtualDirectory), false) == 0)
        {
            locationLabel.Text = "Virtual Directory";
            queryLabel.Text = "Absolute Path";
        }
        else if (string.Compare(typeList.SelectedItem.ToString(), Enum.GetName(typeof(SourceType), SourceType.ProgrammaticSource), false) == 0)
        {
            locationLabel.Text = "Assembly path";
            queryLabel.Text = "Full class name";
        }
        _type = typeList.SelectedItem.ToString();
    }

    private void importBT_Click(object sender, System.EventArgs e)
    {
        // The disabled Close button doubles as the import-running flag that OnClosing checks.
        importBT.Text = "Importing...";
        closeBT.Enabled = false;
        importBT.Enabled = false;
        // Reset before either thread starts, so the updater polls until this import ends.
        importEnded = false;
        Thread updaterThread;
        Thread importThread = new Thread(DoImport);
        importThread.Start();
        updaterThread = new Thread(ImportUpdater);
        updaterThread.Start();
    }

    private void ImportUpdater()
    {
        try
        {
            // Shows the running count at most once per second; the final count comes from
            // DoImport, not from this loop.
            while (!importEnded)
            {
                if (importer is not null)
                {
                    UpdateForm(importer.ItemsImported, "", false);
                }
                Thread.Sleep(1000);
            }
        }
        catch (System.Exception ex)
        {
            // If reading progress throws, the loop ends, the message replaces the count and the
            // buttons are re-enabled through finished = true.
            ProjectData.SetProjectError(ex);
            importEnded = true;
            UpdateForm(-1, ex.Message, true);
            ProjectData.ClearProjectError();
        }
    }

    public delegate void UpdateImportDelegate(int itemsImported, string exMessage);

    /// <summary>
    /// Safe to call from worker threads: Invoke runs the update synchronously on the UI thread. For
    /// example (42, "", false) shows the count 42, while (-1, message, true) shows the message and
    /// restores the buttons.
    /// </summary>
    public void UpdateForm(int itemsImported, string exMessage, bool finished)
    {
        if (recordsImportedLabel.InvokeRequired)
        {
            recordsImportedLabel.Invoke(new UpdateImportDelegate(UpdateImport_Invoked), new object[] { itemsImported, exMessage });
        }
        else
        {
            UpdateImport_Invoked(itemsImported, exMessage);
        }
        if (finished)
        {
            if (importBT.InvokeRequired)
            {
                importBT.Invoke(new UpdateButtonsDelegate(UpdateButtons_Invoked));
            }
            else
            {
                UpdateButtons_Invoked();
            }
        }
    }

    public delegate void UpdateButtonsDelegate();

    private void UpdateButtons_Invoked()
    {
        importBT.Enabled = true;
        importBT.Text = "Import";
        closeBT.Enabled = true;
    }

    private void UpdateImport_Invoked(int itemsImported, string exMessage)
    {
        // A negative count is the error signal, so the message is shown instead of a number.
        if (itemsImported >= 0)
        {
            recordsImportedLabel.Text = "Number of imported records: " + Conversions.ToString(itemsImported);
        }
        else
        {
            recordsImportedLabel.Text = exMessage;
        }
    }

    /// <summary>
    /// Runs on the worker thread, builds a record provider from the form fields and imports it. The
    /// outcome is reported through UpdateForm: the result count on success, or "Exception: " plus
    /// the message on failure.
    /// </summary>
    private void DoImport()
    {
        string output;
        bool exThrown = false;
        output = "";
        System.Collections.ArrayList dataResults = null;
        try
        {
            SourceType indexableSourceType = GetEnumTypeFromString(_type);
            if (importer.IsClosed)
            {
                importer = new DocumentIndex(Configuration);
            }
            // Text boxes must be read on the UI thread, so they are fetched through Invoke. The
            // array order of location, query, unique column and result URL matches the arguments
            // of CreateRecord.
            string[] fields = (string[])Invoke(new Func<string[]>(() => new string[] { DataLocation, Query, UniqueColumn, ResultURL }));
            IndexableSourceRecord recordsProvider = IndexableSourceRecordFactory.CreateRecord(indexableSourceType, fields[0], fields[1], fields[2], fields[3]);
            dataResults = importer.Import(recordsProvider);
        }
        catch (System.Exception ex)
        {
            ProjectData.SetProjectError(ex);
            exThrown = true;
            output = "Exception: " + ex.Message;
            ProjectData.ClearProjectError();
        }
        finally
        {
            // Runs whether the import succeeded or threw, so the index is closed and the updater
            // loop stops in both cases.
            importer.Close();
            importEnded = true;
            if (dataResults is not null)
            {
                UpdateForm(dataResults.Count, null, true);
            }
            if (exThrown)
            {
                UpdateForm(-1, output, true);
            }
        }
    }

    private void uniqueFieldTB_TextChanged(object sender, System.EventArgs e)
    {
        // Only warns and leaves the text unchanged. Text holding both characters shows two boxes
        // in turn, and each keystroke that leaves them in place warns again.
        if (((TextBox)sender).Text.IndexOf('&') > -1)
        {
            MessageBox.Show(this, "Unique Column mustn't contain '&' characters, please remove it.");
        }
        if (((TextBox)sender).Text.IndexOf('?') > -1)
        {
            MessageBox.Show(this, "Unique Column mustn't contain '?' characters, please remove it.");
        }
    }

    /// <summary>
    /// The setter moves the Click handler from the old button to the new one, so the assignment in
    /// InitializeComponent wires the handler. Synchronized makes the setter lock on the form
    /// instance. The other control properties below follow the same pattern for their own events.
    /// </summary>
    private Button closeBT
    {
        get { return _closeBT; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        set
        {
            if (_closeBT is not null)
            {
                _closeBT.Click -= closeBT_Click;
            }

            _closeBT = value;
            if (_closeBT is not null)
            {
                _closeBT.Click += closeBT_Click;
            }
        }
    }

    private void closeBT_Click(object sender, System.EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Keeps the form open while an import runs, as the disabled Close button does.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        // Cancels every close request during an import, including the window's close box and
        // Escape through CancelButton.
        if (!closeBT.Enabled)
        {
            e.Cancel = true;
        }
        base.OnClosing(e);
    }

    private TextBox uniqueFieldTB
    {
        get { return _uniqueFieldTB; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        set
        {
            if (_uniqueFieldTB is not null)
            {
                _uniqueFieldTB.TextChanged -= uniqueFieldTB_TextChanged;
            }

            _uniqueFieldTB = value;
            if (_uniqueFieldTB is not null)
            {
                _uniqueFieldTB.TextChanged += uniqueFieldTB_TextChanged;
            }
        }
    }

    private Button importBT
    {
        get { return _importBT; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        set
        {
            if (_importBT is not null)
            {
                _importBT.Click -= importBT_Click;
            }

            _importBT = value;
            if (_importBT is not null)
            {
                _importBT.Click += importBT_Click;
            }
        }
    }

    private ComboBox typeList
    {
        get { return _typeList; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        set
        {
            if (_typeList is not null)
            {
                _typeList.SelectedIndexChanged -= typeList_SelectedIndexChanged;
            }

            _typeList = value;
            if (_typeList is not null)
            {
                _typeList.SelectedIndexChanged += typeList_SelectedIndexChanged;
            }
        }
    }
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (components is not null)
            {
                components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    [DebuggerStepThrough()]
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
        this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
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
        this.recordsImportedLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
        this.recordsImportedLabel.Location = new System.Drawing.Point(125, 160);
        this.recordsImportedLabel.Name = "recordsImportedLabel";
        this.recordsImportedLabel.Size = new System.Drawing.Size(266, 58);
        this.recordsImportedLabel.TabIndex = 8;
        //
        //uniqueFieldTB
        //
        this.uniqueFieldTB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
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
        this.resultURLTB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
        this.resultURLTB.Location = new System.Drawing.Point(0, 128);
        this.resultURLTB.Name = "resultURLTB";
        this.resultURLTB.Size = new System.Drawing.Size(387, 20);
        this.resultURLTB.TabIndex = 4;
        this.resultURLTB.Text = "http://localhost/recordViewer.aspx?key={0}&keyField={1}";
        //
        //queryTB
        //
        this.queryTB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
        this.queryTB.Location = new System.Drawing.Point(0, 64);
        this.queryTB.Name = "queryTB";
        this.queryTB.Size = new System.Drawing.Size(387, 20);
        this.queryTB.TabIndex = 3;
        //
        //locationTB
        //
        this.locationTB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
        this.locationTB.Location = new System.Drawing.Point(0, 32);
        this.locationTB.Name = "locationTB";
        this.locationTB.Size = new System.Drawing.Size(387, 20);
        this.locationTB.TabIndex = 2;
        //
        //typeList
        //
        this.typeList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.typeList.Items.AddRange(new object[] { "MSSQL_DB", "OLE_DB", "Oracle_DB", "XML" });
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
        this.closeBT.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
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
    /// The Load handler is attached before InitializeComponent. The control event handlers are
    /// attached by the property setters that InitializeComponent assigns.
    /// </summary>
    public DB_Import_Form()
    {
        base.Load += DB_Import_Form_Load;
        importEnded = false;
        InitializeComponent();
    }
}
