using System.ComponentModel;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Web.Design.IMT2.Content.Locations2;

namespace Zallavio.SearchEngine.Web.Design.IMT2.Content
{
    /// <summary>
    /// A location as a row of the Locations grid. Edits write through to the record and raise
    /// PropertyChanged with a CancellablePropertyChangedEventArgs; a cancelled edit is undone.
    /// </summary>
    public class LocationCategoryRecordWindowsForm : INotifyPropertyChanged
    {
        private readonly LocationCategoryRecord record;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A new row of the grid: an unsaved location with no name.
        /// </summary>
        public LocationCategoryRecordWindowsForm()
            : this(LocationCategoryRecord.CreateLocationCategoryRecord("", ""))
        {
        }

        public LocationCategoryRecordWindowsForm(LocationCategoryRecord record)
        {
            this.record = record;
        }

        /// <summary>
        /// Rows for the records; owner handles their edits.
        /// </summary>
        public static CustomBindingList<LocationCategoryRecordWindowsForm> GetListFromArray(LocationCategoryRecord[] records, Locations owner)
        {
            CustomBindingList<LocationCategoryRecordWindowsForm> list = new CustomBindingList<LocationCategoryRecordWindowsForm>();
            foreach (LocationCategoryRecord record in records)
            {
                LocationCategoryRecordWindowsForm row = new LocationCategoryRecordWindowsForm(record);
                row.PropertyChanged += owner.HandleRecordPropertyChanged;
                list.Add(row);
            }
            return list;
        }

        public LocationCategoryRecord GetFirst()
        {
            return record;
        }

        /// <summary>
        /// True until the location is stored.
        /// </summary>
        public bool isBeingAddedNow
        {
            get { return record.ID < 0; }
        }

        public string Name
        {
            get { return record.Name; }
            set
            {
                string old = record.Name;
                record.Name = value;
                if (!Notify("Name"))
                    record.Name = old;
            }
        }

        /// <summary>
        /// The root of the addresses that auto-assign gives this location.
        /// </summary>
        public string Address
        {
            get { return record.Root; }
            set
            {
                string old = record.Root;
                record.Root = value;
                if (!Notify("Address"))
                    record.Root = old;
            }
        }

        private bool Notify(string propertyName)
        {
            CancellablePropertyChangedEventArgs e = new CancellablePropertyChangedEventArgs(propertyName);
            if (PropertyChanged != null)
                PropertyChanged(this, e);
            return !e.Cancelled;
        }
    }
}
