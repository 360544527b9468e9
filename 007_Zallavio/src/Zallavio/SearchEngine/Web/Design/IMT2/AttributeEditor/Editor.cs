using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zallavio.SearchEngine.Web.Design.IMT2.Content;

namespace Zallavio.SearchEngine.Web.Design.IMT2.AttributeEditor
{
    /// <summary>
    /// Edits the records of one attribute (the locations) in a grid, with the documents of the
    /// chosen record below it. The tab that holds it gives the records, the columns and the
    /// handling of their changes; Panel2 takes the tab's own controls beside the documents.
    /// </summary>
    public class Editor : UserControl
    {
        private Label headerLabel;
        private Label sideBarLabel;
        private PictureBox sidePicture;
        private Panel sidePanel;
        private SplitContainer splitContainer1;
        private ToolStrip toolStrip1;
        private DataGridView grid;
        private DocumentList documentList;
        private Func<CustomBindingList<LocationCategoryRecordWindowsForm>> loadData;
        private IndexModel model;
        internal bool blockTabChange;
        private bool refreshing;

        public event EventHandler<string> AttributeSelected;
        public event EventHandler DeleteAttributeRequested;
        public event DataGridViewRowCancelEventHandler UserDeletingRow;

        public Editor()
        {
            headerLabel = new Label { Dock = DockStyle.Top, Height = 40, Font = new Font(Font.FontFamily, 16F, FontStyle.Bold), Padding = new Padding(8, 8, 0, 0) };
            sidePicture = new PictureBox { Dock = DockStyle.Top, Height = 140, SizeMode = PictureBoxSizeMode.Zoom };
            sideBarLabel = new Label { Dock = DockStyle.Fill, Padding = new Padding(8) };
            sidePanel = new Panel { Dock = DockStyle.Left, Width = 180 };
            sidePanel.Controls.Add(sideBarLabel);
            sidePanel.Controls.Add(sidePicture);
            // Rows are added with the Add button: Mono's grid fails when a row is added in its own new row.
            grid = new DataGridView { Dock = DockStyle.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false, BackgroundColor = SystemColors.Window, AllowUserToAddRows = false };
            grid.CurrentCellChanged += delegate { if (!refreshing) OnAttributeSelected(); };
            grid.UserDeletingRow += delegate(object sender, DataGridViewRowCancelEventArgs e) { if (UserDeletingRow != null) UserDeletingRow(this, e); };
            toolStrip1 = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            toolStrip1.Items.Add(new ToolStripButton("Add", null, delegate { AddRow(); }, "addButton"));
            toolStrip1.Items.Add(new ToolStripButton("Delete", null, delegate { if (DeleteAttributeRequested != null && SelectedRow != null) DeleteAttributeRequested(this, EventArgs.Empty); }, "deleteButton"));
            documentList = new DocumentList { Dock = DockStyle.Fill };
            splitContainer1 = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            splitContainer1.Panel1.Controls.Add(grid);
            splitContainer1.Panel1.Controls.Add(toolStrip1);
            splitContainer1.Panel2.Controls.Add(documentList);
            Controls.Add(splitContainer1);
            Controls.Add(sidePanel);
            Controls.Add(headerLabel);
        }

        public string HeaderText
        {
            set { headerLabel.Text = value; }
        }

        public string SideBarText
        {
            set { sideBarLabel.Text = value; }
        }

        public Image SideImage
        {
            set { sidePicture.Image = value; }
        }

        public Func<DataGridViewColumn[]> ColumnProvider { get; set; }

        /// <summary>
        /// The part beside the document list.
        /// </summary>
        public SplitterPanel _Panel2
        {
            get { return splitContainer1.Panel2; }
        }

        public DocumentList DocumentList
        {
            get { return documentList; }
        }

        /// <summary>
        /// True while the editor itself loads the records into the grid.
        /// </summary>
        internal bool skipDataSettingsChanged
        {
            get { return refreshing; }
        }

        public LocationCategoryRecordWindowsForm SelectedRow
        {
            get { return grid.CurrentRow == null ? null : grid.CurrentRow.DataBoundItem as LocationCategoryRecordWindowsForm; }
        }

        public List<string> GetSelectedDocuments()
        {
            return documentList.GetSelectedDocuments();
        }

        /// <summary>
        /// loadData gives the records; it is called when the model is set and on RefreshList.
        /// </summary>
        public void RegisterDataSettings(Func<CustomBindingList<LocationCategoryRecordWindowsForm>> loadData)
        {
            this.loadData = loadData;
        }

        public void SetModel(IndexModel model)
        {
            this.model = model;
            documentList.model = model;
            RefreshList();
        }

        /// <summary>
        /// Loads the records into the grid again and selects the first. It may be called from any
        /// thread.
        /// </summary>
        public void RefreshList()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(RefreshList));
                return;
            }
            refreshing = true;
            try
            {
                grid.DataSource = null;
                grid.Columns.Clear();
                grid.AutoGenerateColumns = ColumnProvider == null;
                if (ColumnProvider != null)
                    grid.Columns.AddRange(ColumnProvider());
                grid.DataSource = loadData();
            }
            finally
            {
                refreshing = false;
            }
            OnAttributeSelected();
        }

        /// <summary>
        /// Adds a new record at the end and starts editing its name.
        /// </summary>
        private void AddRow()
        {
            IBindingList list = (IBindingList)grid.DataSource;
            int index = list.IndexOf(list.AddNew());
            ((ICancelAddNew)list).EndNew(index);
            grid.CurrentCell = grid.Rows[index].Cells["Name"];
            grid.BeginEdit(true);
        }

        private void OnAttributeSelected()
        {
            if (AttributeSelected != null && SelectedRow != null)
                AttributeSelected(this, SelectedRow.Name);
        }

        /// <summary>
        /// Ends the edit in the grid and empties the document list.
        /// </summary>
        public void Reset()
        {
            grid.EndEdit();
            documentList.Reset();
        }

        public void Activate()
        {
            if (model != null && model.DocumentListInvalid)
                documentList.RefreshDocumentList(insertAboveForEveryone: false, resetSelection: false);
        }

        /// <summary>
        /// Commits the edit in the grid; cancels while tab changes are blocked.
        /// </summary>
        public void Deactivate(ref bool cancel)
        {
            grid.EndEdit();
            if (blockTabChange)
                cancel = true;
        }
    }
}
