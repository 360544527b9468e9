/*
 * Shows a vertical tool strip with a label naming the current location, a drop-down of locations
 * to assign to, and buttons that only raise events for a host to handle. The host supplies the
 * location list through SetLocationCategories before calling SetLocation or GetCurrentLocation,
 * because both search that list. The current location is kept as a name and looked up in the list
 * on each request. The assign target is whatever row the drop-down shows.
 */
using System;
using System.Windows.Forms;

namespace Zallavio.SearchEngine.Web.Design.IMT2.Content
{
    /// <summary>
    /// The assigning side of the Locations tab: the current location (the one whose documents are
    /// listed), a location to assign the selected documents to, and the assign, unassign and
    /// auto-assign commands.
    /// </summary>
    public class AttributeAssignerControl : UserControl
    {
        /// <summary>
        /// Its selection is the assign target, which can differ from the current location.
        /// </summary>
        public ToolStripComboBox comboBox1;
        private ToolStrip toolStrip1;
        private ToolStripLabel currentLabel;
        private ToolStripButton onlyUnassignedButton;
        private CustomBindingList<LocationCategoryRecordWindowsForm> locations;
        /// <summary>
        /// Kept as a name rather than a row, so GetCurrentLocation returns the first row whose name
        /// is equal, or null if no row has it.
        /// </summary>
        private string currentName;

        public event EventHandler AssignRequested;
        public event EventHandler UnassignRequested;
        public event EventHandler AutoAssignRequested;

        public AttributeAssignerControl(string defaultLocationName)
        {
            currentName = defaultLocationName;
            currentLabel = new ToolStripLabel("Location: " + defaultLocationName);
            comboBox1 = new ToolStripComboBox("comboBox1");
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.Size = new System.Drawing.Size(180, 21);
            // The combo box keeps its own position in the list it shares with the grid.
            comboBox1.ComboBox.BindingContext = new BindingContext();
            onlyUnassignedButton = new ToolStripButton("Only unassigned");
            onlyUnassignedButton.CheckOnClick = true;
            onlyUnassignedButton.Checked = true;
            toolStrip1 = new ToolStrip();
            toolStrip1.Dock = DockStyle.Fill;
            toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            // Stacks the items top to bottom; items that do not fit go to the overflow menu.
            toolStrip1.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
            toolStrip1.Items.AddRange(new ToolStripItem[] {
                currentLabel,
                new ToolStripSeparator(),
                new ToolStripLabel("Assign to:"),
                comboBox1,
                new ToolStripButton("Assign", null, delegate { Raise(AssignRequested); }, "assignButton"),
                new ToolStripButton("Unassign", null, delegate { Raise(UnassignRequested); }, "unassignButton"),
                new ToolStripSeparator(),
                onlyUnassignedButton,
                new ToolStripButton("Auto-assign by address", null, delegate { Raise(AutoAssignRequested); }, "autoAssignButton") });
            Controls.Add(toolStrip1);
            Size = new System.Drawing.Size(200, 300);
        }

        /// <summary>
        /// Does nothing when no handler is subscribed. The events carry no data, so handlers read
        /// GetSelectedLocation and OnlyUnassigned from this control.
        /// </summary>
        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Auto-assign changes only the documents still at the default location.
        /// </summary>
        public bool OnlyUnassigned
        {
            get { return onlyUnassignedButton.Checked; }
        }

        public void SetLocationCategories(CustomBindingList<LocationCategoryRecordWindowsForm> list)
        {
            locations = list;
            // The drop-down is filled from this list, and its items follow later additions and
            // removals through the list's change events.
            comboBox1.ComboBox.DataSource = list;
        }

        /// <summary>
        /// Makes the location current and picks it to assign to.
        /// </summary>
        public void SetLocation(LocationCategoryRecordWindowsForm location)
        {
            currentName = location.Name;
            currentLabel.Text = "Location: " + currentName;
            // If no row has the name, the drop-down is given null.
            comboBox1.ComboBox.SelectedItem = GetCurrentLocation();
        }

        public LocationCategoryRecordWindowsForm GetCurrentLocation()
        {
            foreach (LocationCategoryRecordWindowsForm location in locations)
            {
                // The comparison is case-sensitive, so "Home" does not match "home".
                if (location.Name == currentName)
                    return location;
            }
            return null;
        }

        public LocationCategoryRecordWindowsForm GetSelectedLocation()
        {
            // Null when nothing is selected.
            return comboBox1.ComboBox.SelectedItem as LocationCategoryRecordWindowsForm;
        }
    }
}
