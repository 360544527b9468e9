using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zallavio.SearchEngine.DataAccess;

namespace Zallavio.SearchEngine.Web.Design.IMT2.AttributeEditor
{
    /// <summary>
    /// The documents of the attribute chosen in the editor, from IndexModel.
    /// </summary>
    public class DocumentList : DataGridView
    {
        internal IndexModel model;
        private LocationCategoryRecord filter;

        public DocumentList()
        {
            ReadOnly = true;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            MultiSelect = true;
            BackgroundColor = System.Drawing.SystemColors.Window;
        }

        /// <summary>
        /// Lists the documents of the location; null lists none.
        /// </summary>
        public void SetAttributeFilter(LocationCategoryRecord filter)
        {
            this.filter = filter;
            RefreshDocumentList(insertAboveForEveryone: false, resetSelection: true);
        }

        public void Reset()
        {
            filter = null;
            DataSource = null;
        }

        /// <summary>
        /// Reads the documents again; without resetSelection the selected ones stay selected. It
        /// may be called from any thread.
        /// </summary>
        public void RefreshDocumentList(bool insertAboveForEveryone, bool resetSelection)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<bool, bool>(RefreshDocumentList), insertAboveForEveryone, resetSelection);
                return;
            }
            List<string> selected = resetSelection ? new List<string>() : GetSelectedDocuments();
            int totalCount;
            DataSource = filter == null ? null : model.GetLocationDocumentTable(filter, 0, int.MaxValue, "", false, out totalCount);
            ClearSelection();
            foreach (DataGridViewRow row in Rows)
                row.Selected = selected.Contains((string)row.Cells["URL"].Value);
        }

        /// <summary>
        /// The addresses of the selected documents.
        /// </summary>
        public List<string> GetSelectedDocuments()
        {
            List<string> urls = new List<string>();
            foreach (DataGridViewRow row in SelectedRows)
                urls.Add((string)row.Cells["URL"].Value);
            return urls;
        }
    }
}
