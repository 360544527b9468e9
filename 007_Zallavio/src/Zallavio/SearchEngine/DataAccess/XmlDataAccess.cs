/*
 * Gives the rest of the engine access to the three category tables of one index, each held by a
 * RecordFile that mirrors one XML file. Reads load the files on first use, then serve from memory.
 * They hand out copies, so editing a returned record changes nothing until it is passed to an
 * Update method. Every change first reloads all three files from disk, then saves the changed one
 * at once, so it lands on what the files currently hold. All members lock on the instance, so
 * calls from several threads run one at a time.
 */
using System.Collections;
using Zallavio.SearchEngine.Utils;

namespace Zallavio.SearchEngine.DataAccess
{
    /// <summary>
    /// The content categories, locations and security groups of an index, kept as XML files in
    /// its index directory. Every change is written at once; Open reads the files again.
    /// </summary>
    public class XmlDataAccess
    {
        internal const string DefaultName = "default";
        private readonly Configuration conf;
        private readonly XmlContentTable contentTable = new XmlContentTable();
        private readonly XmlLocationTable locationTable = new XmlLocationTable();
        private readonly XmlSecurityGroupTable securityGroupTable = new XmlSecurityGroupTable();
        /// <summary>
        /// False until the first Open and again after Close; readers check it and load the files
        /// when it is false.
        /// </summary>
        private bool loaded;

        public XmlDataAccess(Configuration conf)
        {
            this.conf = conf;
        }

        public void Open()
        {
            lock (this)
            {
                contentTable.File.Load(conf.IndexDirectory);
                locationTable.File.Load(conf.IndexDirectory);
                securityGroupTable.File.Load(conf.IndexDirectory);
                loaded = true;
            }
        }

        /// <summary>
        /// Only drops the loaded flag: nothing is written, and the next call reloads the files.
        /// </summary>
        public void Close()
        {
            loaded = false;
        }

        private void EnsureOpen()
        {
            if (!loaded)
                Open();
        }

        public XmlContentTable XmlContentTable
        {
            // Returns the live table, not a copy, so changes made through it skip the reload that
            // the Add, Update and Remove methods do first.
            get { lock (this) { EnsureOpen(); return contentTable; } }
        }

        public XmlLocationTable XmlLocationTable
        {
            get { lock (this) { EnsureOpen(); return locationTable; } }
        }

        public XmlSecurityGroupTable XmlSecurityGroupTable
        {
            get { lock (this) { EnsureOpen(); return securityGroupTable; } }
        }

        /// <summary>
        /// Copies are built through the file's own factory, so each caller gets fresh objects with
        /// the same ID, name and root.
        /// </summary>
        private static ArrayList Copies<T>(RecordFile<T> file) where T : class, IStoredRecord
        {
            ArrayList list = new ArrayList();
            foreach (T record in file.Records)
                list.Add(file.Copy(record));
            return list;
        }

        public ArrayList GetContentCategories()
        {
            lock (this) { EnsureOpen(); return Copies(contentTable.File); }
        }

        public void AddContent(ContentCategoryRecord record)
        {
            // The caller's record itself is stored, and its ID is set to one above the highest ID
            // in the file, so afterwards record.ID holds the saved ID.
            lock (this) { Open(); contentTable.File.Add(record); }
        }

        public ContentCategoryRecord GetContentCategoryRecord(string name)
        {
            // Null when no record has the name; names are compared case-sensitively.
            lock (this) { EnsureOpen(); return contentTable.File.Copy(contentTable.File.Find(name)); }
        }

        public bool UpdateContentCategory(ContentCategoryRecord record)
        {
            // False, with nothing saved, when no record has this ID or another record already has
            // this name.
            lock (this) { Open(); return contentTable.File.Update(record); }
        }

        internal void RemoveContent(string name)
        {
            // The default record, ID 1, stays even when its name is given.
            lock (this) { Open(); contentTable.File.Remove(name); }
        }

        public ArrayList GetLocationCategories()
        {
            lock (this) { EnsureOpen(); return Copies(locationTable.File); }
        }

        public void AddLocation(LocationCategoryRecord record)
        {
            lock (this) { Open(); locationTable.File.Add(record); }
        }

        public LocationCategoryRecord GetLocationCategoryRecord(string name)
        {
            lock (this) { EnsureOpen(); return locationTable.File.Copy(locationTable.File.Find(name)); }
        }

        public bool UpdateLocationCategory(LocationCategoryRecord record)
        {
            lock (this) { Open(); return locationTable.File.Update(record); }
        }

        internal void RemoveLocation(string name)
        {
            lock (this) { Open(); locationTable.File.Remove(name); }
        }

        public SecurityGroupRecordList GetSecurityGroups()
        {
            lock (this)
            {
                EnsureOpen();
                SecurityGroupRecordList list = new SecurityGroupRecordList();
                list.AddRange(Copies(securityGroupTable.File));
                return list;
            }
        }

        public void AddSecurityGroup(SecurityGroupRecord record)
        {
            lock (this) { Open(); securityGroupTable.File.Add(record); }
        }

        public SecurityGroupRecord GetSecurityGroupRecord(string name)
        {
            lock (this) { EnsureOpen(); return securityGroupTable.File.Copy(securityGroupTable.File.Find(name)); }
        }

        public bool UpdateSecurityGroup(SecurityGroupRecord record)
        {
            lock (this) { Open(); return securityGroupTable.File.Update(record); }
        }

        internal void RemoveSecurityGroup(string name)
        {
            lock (this) { Open(); securityGroupTable.File.Remove(name); }
        }
    }
}
