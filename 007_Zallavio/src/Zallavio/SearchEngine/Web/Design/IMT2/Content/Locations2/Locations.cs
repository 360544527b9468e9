/*
 * A Windows Forms content page for managing location categories and assigning them to documents.
 * The embedded Editor fills its grid by calling LoadData, and edits flow back through two
 * handlers. dataSettings_ListChanged pushes removals to the model and subscribes new rows to
 * HandleRecordPropertyChanged. HandleRecordPropertyChanged validates names and then adds or
 * updates the category in the model. The right-docked assigner control sets or clears the location
 * on the editor's selected documents, and model writes are followed by ReopenDocumentIndex.
 * handling_exception records a rejected name edit so Deactivate can refuse to leave the page.
 */
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Documents;
using Zallavio.SearchEngine.Web.Design.IMT2;
using Zallavio.SearchEngine.Web.Design.IMT2.AttributeEditor;
using Zallavio.SearchEngine.Web.Design.IMT2.Content;
using Zallavio.SearchEngine.Web.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zallavio.SearchEngine.Web.Design.IMT2.Content.Locations2
{
    public class Locations : ContentControl
    {
        /// <summary>
        /// Built anew by each LoadData call and shared by the grid and the assigner combo box. Grid
        /// row indexes index straight into it.
        /// </summary>
        private CustomBindingList<LocationCategoryRecordWindowsForm> dataSettings;

        private AttributeAssignerControl attributeAssignerControl1;

        /// <summary>
        /// Category found for the last name selected in the editor. It is null when the model has
        /// no match.
        /// </summary>
        private LocationCategoryRecord locationCategory;

        /// <summary>
        /// Set true when a name edit is cancelled and false after an accepted edit. Deactivate
        /// reads it to block leaving while a rejected edit is pending.
        /// </summary>
        private bool handling_exception;

        private IContainer components;

        private Editor attributeEditor1;

        public Locations()
        {
            // Must run first, since it creates attributeEditor1, which every following line
            // configures.
            InitializeComponent();
            attributeEditor1.HeaderText = "Locations";
            attributeEditor1.SideBarText = "                    Apply location attributes to your documents to make them quicker to find using perhaps a map instead of search:";
            attributeEditor1.SideImage = Resources.Locations_Main;
            // The editor calls LoadData for its list and ConstructColumns for its grid columns.
            // This replaces the null ColumnProvider set in InitializeComponent.
            attributeEditor1.RegisterDataSettings(LoadData);
            attributeEditor1.ColumnProvider = ConstructColumns;
            attributeEditor1.AttributeSelected += attributeEditor1_AttributeSelected;
            attributeEditor1.DeleteAttributeRequested += new EventHandler(attributeEditor1_DeleteAttributeRequested);
            attributeEditor1.UserDeletingRow += new DataGridViewRowCancelEventHandler(attributeEditor1_UserDeletingRow);
            // The assigner is created in code rather than the designer and is given the default
            // category's name. It is docked on the right of the editor's second panel.
            attributeAssignerControl1 = new AttributeAssignerControl(LocationCategoryRecord.CreateDefaultLocationCategoryRecord().Name);
            attributeAssignerControl1.Dock = DockStyle.Right;
            attributeAssignerControl1.AssignRequested += new EventHandler(attributeAssignerControl1_AssignRequested);
            attributeAssignerControl1.UnassignRequested += new EventHandler(attributeAssignerControl1_UnassignRequested);
            attributeAssignerControl1.AutoAssignRequested += new EventHandler(attributeAssignerControl1_AutoAssignRequested);
            attributeEditor1._Panel2.Controls.Add(attributeAssignerControl1);
        }

        /// <summary>
        /// Disables the assigner and sets blockTabChange on both this page and the editor before
        /// starting model-side auto assignment. Both are restored only in the completion delegate.
        /// That delegate refreshes the category list, re-enables the assigner, reloads the
        /// documents and reopens the index, and only then shows the completion message.
        /// </summary>
        private void attributeAssignerControl1_AutoAssignRequested(object sender, EventArgs e)
        {
            attributeEditor1.Reset();
            DisableAssignerUi();
            blockTabChange = true;
            attributeEditor1.blockTabChange = true;
            base.model.AutoAssignLocations(attributeAssignerControl1.OnlyUnassigned, delegate
            {
                blockTabChange = false;
                attributeEditor1.blockTabChange = false;
                attributeEditor1.RefreshList();
                EnableAssignerUi();
                attributeEditor1.DocumentList.RefreshDocumentList(insertAboveForEveryone: false, resetSelection: true);
                base.model.ReopenDocumentIndex();
                // OnFinished shows a dialog, so it is marshalled onto the control's thread like
                // EnableAssignerUi.
                Invoke(new MethodInvoker(OnFinished));
            });
        }

        /// <summary>
        /// When called off the UI thread, it re-invokes itself synchronously through Invoke and
        /// returns, so the Enabled change happens only on the control's thread.
        /// </summary>
        private void EnableAssignerUi()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(EnableAssignerUi));
                return;
            }
            attributeAssignerControl1.Enabled = true;
        }

        private void DisableAssignerUi()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(DisableAssignerUi));
                return;
            }
            attributeAssignerControl1.Enabled = false;
        }

        /// <summary>
        /// Runs before the grid removes a row. For a location in use, confirming reassigns its
        /// documents and lets the deletion go on, which later reaches dataSettings_ListChanged.
        /// Cancelling keeps the row. Unused locations are deleted without a prompt.
        /// </summary>
        private void attributeEditor1_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
        {
            if (base.model.IsLocationUsed(dataSettings[e.Row.Index].GetFirst()))
            {
                if (DialogResult.OK == MessageBox.Show(this, "This location has documents assigned to it, would you like to remove it and all its attachments?", "Remove all assigned?", MessageBoxButtons.OKCancel, MessageBoxIcon.Question))
                {
                    base.model.ReassignLocationDocuments(dataSettings[e.Row.Index].GetFirst());
                    base.model.ReopenDocumentIndex();
                    return;
                }
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Same confirmation as a grid row delete, but this path removes the selected row itself.
        /// The removal raises ItemDeleted, which deletes the location in the model. Nothing happens
        /// when the user cancels.
        /// </summary>
        private void attributeEditor1_DeleteAttributeRequested(object sender, EventArgs e)
        {
            bool remove = false;
            if (base.model.IsLocationUsed(attributeEditor1.SelectedRow.GetFirst()))
            {
                if (DialogResult.OK == MessageBox.Show(this, "This location has documents assigned to it, would you like to remove it and all its attachments?", "Remove all assigned?", MessageBoxButtons.OKCancel, MessageBoxIcon.Question))
                {
                    remove = true;
                    base.model.ReassignLocationDocuments(attributeEditor1.SelectedRow.GetFirst());
                }
            }
            else
            {
                remove = true;
            }
            if (remove)
            {
                dataSettings.Remove(attributeEditor1.SelectedRow);
                base.model.ReopenDocumentIndex();
            }
        }

        /// <summary>
        /// Resets a selected document to the default category only if its current location name
        /// matches the assigner's current location, e.g. a document at "Paris" is unchanged when
        /// the assigner shows "Berlin". The document list is refreshed after each changed document,
        /// and the index is reopened once after the loop even if nothing changed.
        /// </summary>
        private void attributeAssignerControl1_UnassignRequested(object sender, EventArgs e)
        {
            foreach (string selectedDocument in attributeEditor1.GetSelectedDocuments())
            {
                Document document = base.model.GetDocumentByUrl(selectedDocument);
                if (document.LocationCategory.Name == attributeAssignerControl1.GetCurrentLocation().GetFirst().Name)
                {
                    document.LocationCategory = LocationCategoryRecord.CreateDefaultLocationCategoryRecord();
                    base.model.SaveDocumentCategoryChanges(document);
                    attributeEditor1.DocumentList.RefreshDocumentList(insertAboveForEveryone: false, resetSelection: true);
                }
            }
            base.model.ReopenDocumentIndex();
        }

        /// <summary>
        /// Documents already equal to the chosen location are skipped, so only real changes are
        /// saved and trigger a list refresh.
        /// </summary>
        private void attributeAssignerControl1_AssignRequested(object sender, EventArgs e)
        {
            foreach (string selectedDocument in attributeEditor1.GetSelectedDocuments())
            {
                Document document = base.model.GetDocumentByUrl(selectedDocument);
                if (!document.LocationCategory.Equals(attributeAssignerControl1.GetSelectedLocation().GetFirst()))
                {
                    document.LocationCategory = attributeAssignerControl1.GetSelectedLocation().GetFirst();
                    base.model.SaveDocumentCategoryChanges(document);
                    attributeEditor1.DocumentList.RefreshDocumentList(insertAboveForEveryone: false, resetSelection: true);
                }
            }
            base.model.ReopenDocumentIndex();
        }

        /// <summary>
        /// selection is a category name. The document filter is applied even when the lookup
        /// returns null, but the assigner is updated only when a category is found.
        /// </summary>
        private void attributeEditor1_AttributeSelected(object sender, string selection)
        {
            locationCategory = base.model.GetLocationCategory(selection);
            attributeEditor1.DocumentList.Reset();
            attributeEditor1.DocumentList.SetAttributeFilter(locationCategory);
            if (locationCategory != null)
            {
                attributeAssignerControl1.SetLocation(new LocationCategoryRecordWindowsForm(locationCategory));
            }
        }

        /// <summary>
        /// Sorts the model's categories with the default category first and the rest by name. E.g.
        /// default D with "Paris" and "Berlin" gives D, Berlin, Paris. It then wraps them in a
        /// fresh binding list, which becomes the editor's data and the assigner's combo box items.
        /// </summary>
        private CustomBindingList<LocationCategoryRecordWindowsForm> LoadData()
        {
            CategorySorter categorySorter = new CategorySorter();
            LocationCategoryRecord[] locationCategoriesAvailable = base.model.GetLocationCategories();
            categorySorter.defaultName = LocationCategoryRecord.CreateDefaultLocationCategoryRecord().Name;
            Array.Sort(locationCategoriesAvailable, categorySorter.CompareCategories);
            dataSettings = LocationCategoryRecordWindowsForm.GetListFromArray(locationCategoriesAvailable, this);
            // Hooked on each new list, because every LoadData call replaces dataSettings.
            dataSettings.ListChanged += new ListChangedEventHandler(dataSettings_ListChanged);
            dataSettings.AllowNew = true;
            dataSettings.AllowEdit = true;
            dataSettings.AllowRemove = true;
            attributeAssignerControl1.comboBox1.ComboBox.DisplayMember = "Name";
            attributeAssignerControl1.SetLocationCategories(dataSettings);
            return dataSettings;
        }

        /// <summary>
        /// Handles only additions and deletions; other list change types are ignored.
        /// </summary>
        private void dataSettings_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    // New grid rows are subscribed here so that their later edits reach
                    // HandleRecordPropertyChanged.
                    dataSettings[e.NewIndex].PropertyChanged += HandleRecordPropertyChanged;
                    break;
                case ListChangedType.ItemDeleted:
                    // Only the custom deleted-item args carry the removed record. Deletions are
                    // ignored while the editor sets skipDataSettingsChanged.
                    if (e is ListChangedEventArgsItemDeleted<LocationCategoryRecordWindowsForm> && !attributeEditor1.skipDataSettingsChanged)
                    {
                        // A negative ID marks a record never added to the model (see
                        // HandleRecordPropertyChanged), so there is nothing to remove there.
                        if ((e as ListChangedEventArgsItemDeleted<LocationCategoryRecordWindowsForm>).Item.GetFirst().ID >= 0)
                        {
                            base.model.RemoveLocation((e as ListChangedEventArgsItemDeleted<LocationCategoryRecordWindowsForm>).Item.GetFirst().Name);
                        }
                        attributeEditor1.DocumentList.RefreshDocumentList(insertAboveForEveryone: false, resetSelection: true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Validates name changes, then persists the record. A rejected name cancels the change
        /// through CancellablePropertyChangedEventArgs and sets handling_exception before
        /// returning. Edits made while the editor sets skipDataSettingsChanged are ignored.
        /// </summary>
        internal void HandleRecordPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (attributeEditor1.skipDataSettingsChanged)
            {
                return;
            }
            LocationCategoryRecordWindowsForm locationCategoryRecordWindowsForm = sender as LocationCategoryRecordWindowsForm;
            if (!locationCategoryRecordWindowsForm.isBeingAddedNow && e.PropertyName == "Name")
            {
                if (locationCategoryRecordWindowsForm.Name == null || locationCategoryRecordWindowsForm.Name.Trim().Length == 0)
                {
                    MessageBox.Show(this, "Preset Name cannot be empty", "Cancelling changes", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    (e as CancellablePropertyChangedEventArgs).Cancelled = true;
                    handling_exception = true;
                    return;
                }
            }
            if (e.PropertyName == "Name")
            {
                if (locationCategoryRecordWindowsForm.Name == null || locationCategoryRecordWindowsForm.Name.Trim().Length == 0)
                {
                    MessageBox.Show(this, "Names must not be null and cannot be empty", "Cancelling changes", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    (e as CancellablePropertyChangedEventArgs).Cancelled = true;
                    handling_exception = true;
                    return;
                }
            }
            // Duplicate check is exact and case-sensitive, so "Paris" and "paris" can coexist.
            if (e.PropertyName == "Name" && nameTaken(locationCategoryRecordWindowsForm))
            {
                MessageBox.Show(this, "There is already a location with this name", "Cancelling changes", MessageBoxButtons.OK, MessageBoxIcon.Information);
                (e as CancellablePropertyChangedEventArgs).Cancelled = true;
                handling_exception = true;
                return;
            }
            // A negative ID means the record exists only in the list. It is added to the model
            // once it has a non-blank name and is then selected, so the document filter and
            // assigner follow it. Records that are already stored are updated on any property
            // change, e.g. Address.
            if (locationCategoryRecordWindowsForm.GetFirst().ID < 0)
            {
                if ((locationCategoryRecordWindowsForm.Name != null) && (locationCategoryRecordWindowsForm.Name.Trim().Length > 0))
                {
                    base.model.AddLocation(locationCategoryRecordWindowsForm.GetFirst());
                    attributeEditor1_AttributeSelected(this, locationCategoryRecordWindowsForm.GetFirst().Name);
                }
            }
            else if (locationCategoryRecordWindowsForm.GetFirst().ID >= 0)
            {
                base.model.UpdateLocationCategory(locationCategoryRecordWindowsForm.GetFirst());
                // Selection is kept here, unlike the refresh after a delete or assign.
                attributeEditor1.DocumentList.RefreshDocumentList(insertAboveForEveryone: false, resetSelection: false);
            }
            // Reached only when the change is accepted, so an earlier rejection no longer blocks
            // deactivation.
            handling_exception = false;
        }

        /// <summary>
        /// Linear scan over the list that ignores r itself, so a record never clashes with its own
        /// name.
        /// </summary>
        private bool nameTaken(LocationCategoryRecordWindowsForm r)
        {
            foreach (LocationCategoryRecordWindowsForm item in dataSettings)
            {
                if (item.Name == r.Name && item != r)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Three columns: a 30-pixel icon, the Name bound to the record's Name property at 200
        /// pixels wide, and Address, which fills the remaining width.
        /// </summary>
        private DataGridViewColumn[] ConstructColumns()
        {
            DataGridViewImageColumn dataGridViewImageColumn = new DataGridViewImageColumn();
            dataGridViewImageColumn.Image = Resources.Locations_Small;
            dataGridViewImageColumn.Width = 30;
            DataGridViewTextBoxColumn dataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            dataGridViewTextBoxColumn.DataPropertyName = "Name";
            dataGridViewTextBoxColumn.HeaderText = "Location";
            dataGridViewTextBoxColumn.Name = "Name";
            dataGridViewTextBoxColumn.Width = 200;
            DataGridViewTextBoxColumn dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
            dataGridViewTextBoxColumn2.DataPropertyName = "Address";
            dataGridViewTextBoxColumn2.Name = "Address";
            dataGridViewTextBoxColumn2.HeaderText = "Address";
            dataGridViewTextBoxColumn2.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            return new DataGridViewColumn[3] { dataGridViewImageColumn, dataGridViewTextBoxColumn, dataGridViewTextBoxColumn2 };
        }

        public override void Activate()
        {
            base.Activate();
            attributeEditor1.Activate();
        }

        /// <summary>
        /// The flag is cleared before the editor deactivates. If the editor commits a pending name
        /// edit that gets rejected, handling_exception becomes true and leaving the page is
        /// cancelled. The editor is not deactivated when the base already cancelled.
        /// </summary>
        public override void Deactivate(ref bool cancel)
        {
            handling_exception = false;
            base.Deactivate(ref cancel);
            if (!cancel)
            {
                attributeEditor1.Deactivate(ref cancel);
                if (handling_exception)
                {
                    cancel = true;
                }
            }
        }

        /// <summary>
        /// The page and its editor share one model, which must be set before the editor asks for
        /// LoadData.
        /// </summary>
        public override void SetModel(IndexModel model)
        {
            base.SetModel(model);
            attributeEditor1.SetModel(model);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.attributeEditor1 = new Zallavio.SearchEngine.Web.Design.IMT2.AttributeEditor.Editor();
            this.SuspendLayout();
            // 
            // attributeEditor1
            // 
            this.attributeEditor1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.attributeEditor1.BackColor = System.Drawing.Color.Transparent;
            this.attributeEditor1.ColumnProvider = null;
            this.attributeEditor1.Location = new System.Drawing.Point(0, 0);
            this.attributeEditor1.Name = "attributeEditor1";
            this.attributeEditor1.Size = new System.Drawing.Size(1152, 783);
            this.attributeEditor1.TabIndex = 0;
            // 
            // Locations
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.attributeEditor1);
            this.Name = "Locations";
            this.Size = new System.Drawing.Size(1152, 786);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Called through Invoke from the auto-assign completion delegate.
        /// </summary>
        private void OnFinished()
        {
            MessageBox.Show(this, "Location assignment complete");
        }

        /// <summary>
        /// Orders the default category first. defaultName must be set before sorting.
        /// </summary>
        private sealed class CategorySorter
        {
            public string defaultName;

            /// <summary>
            /// Returns -1 or 1 when exactly one name is the default. Two defaults, or two other
            /// names, fall through to string comparison and yield 0 when equal.
            /// </summary>
            internal int CompareCategories(LocationCategoryRecord a, LocationCategoryRecord b)
            {
                if (a.Name == defaultName && b.Name != defaultName)
                {
                    return -1;
                }
                if (b.Name == defaultName && a.Name != defaultName)
                {
                    return 1;
                }
                return a.Name.CompareTo(b.Name);
            }
        }
    }
}
