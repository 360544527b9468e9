/*
 * Stores each kind of category record in its own XML file in the index directory. Records are
 * written as Record elements with id and name attributes, plus root when the kind has one.
 * RecordFile keeps the records of one file in memory, builds every record through the factory it
 * was given, and saves the whole list after each Add, successful Update or Remove. The three table
 * classes each hold one RecordFile bound to a file name and a factory; the content factory ignores
 * the root it is passed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Zallavio.SearchEngine.DataAccess
{
    /// <summary>
    /// One XML file of category records in the index directory. It always holds the default
    /// record, ID 1, named "default".
    /// </summary>
    internal class RecordFile<T> where T : class, IStoredRecord
    {
        private readonly string fileName;
        /// <summary>
        /// Builds a record from ID, name and root; used when loading, for the default record and
        /// for copies.
        /// </summary>
        private readonly Func<int, string, string, T> create;
        private readonly List<T> records = new List<T>();
        /// <summary>
        /// Set by Load; Save writes into the directory last loaded.
        /// </summary>
        private string directory;

        internal RecordFile(string fileName, Func<int, string, string, T> create)
        {
            this.fileName = fileName;
            this.create = create;
        }

        internal List<T> Records
        {
            get { return records; }
        }

        internal void Load(string indexDirectory)
        {
            directory = indexDirectory;
            records.Clear();
            string path = Path.Combine(directory, fileName);
            if (File.Exists(path))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                // A missing or non-numeric id attribute makes int.Parse throw; a missing name or
                // root reads as an empty string.
                foreach (XmlElement e in doc.DocumentElement.SelectNodes("Record"))
                    records.Add(create(int.Parse(e.GetAttribute("id")), e.GetAttribute("name"), e.GetAttribute("root")));
            }
            // Whenever the file lacks ID 1, the default record is put first and written back, so
            // the file holds it from then on.
            if (Find(1) == null)
            {
                records.Insert(0, create(1, XmlDataAccess.DefaultName, ""));
                if (Directory.Exists(directory))
                    Save();
            }
        }

        internal void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Records");
            doc.AppendChild(root);
            foreach (T record in records)
            {
                XmlElement e = doc.CreateElement("Record");
                e.SetAttribute("id", record.ID.ToString());
                e.SetAttribute("name", record.Name);
                // Content categories report a null root, so their elements carry no root
                // attribute.
                if (record.Root != null)
                    e.SetAttribute("root", record.Root);
                root.AppendChild(e);
            }
            doc.Save(Path.Combine(directory, fileName));
        }

        internal T Copy(T record)
        {
            return record == null ? null : create(record.ID, record.Name, record.Root);
        }

        internal T Find(int id)
        {
            return records.Find(r => r.ID == id);
        }

        internal T Find(string name)
        {
            return records.Find(r => r.Name == name);
        }

        internal void Add(T record)
        {
            // The new ID is one above the highest in use: with IDs 1, 2 and 5 the record gets 6.
            // Unlike Update, Add doesn't compare names.
            int id = 0;
            foreach (T r in records)
                id = Math.Max(id, r.ID);
            record.ID = id + 1;
            records.Add(record);
            Save();
        }

        /// <summary>
        /// Stores the record over the one with its ID; false when another record has its name.
        /// </summary>
        internal bool Update(T record)
        {
            int index = records.FindIndex(r => r.ID == record.ID);
            // For example, renaming record 3 to the name record 2 already has returns false and
            // leaves the file as it was.
            if (index < 0 || records.Exists(r => r.ID != record.ID && r.Name == record.Name))
                return false;
            records[index] = record;
            Save();
            return true;
        }

        internal void Remove(string name)
        {
            // Removes every record with the name except the default, and saves even when none
            // matched.
            records.RemoveAll(r => r.Name == name && r.ID != 1);
            Save();
        }

        /// <summary>
        /// The record whose root is the longest start of the address; the default when none is.
        /// </summary>
        internal T FindByRoot(string address)
        {
            T best = Find(1);
            int bestLength = -1;
            foreach (T r in records)
            {
                // Matching ignores case, and only a strictly longer root replaces the best so far,
                // so of two equal-length matches the earlier one wins. For "/docs/api/x", roots
                // "/docs" (5) and "/docs/api" (9) both match, and "/docs/api" is chosen.
                if (r.ID != 1 && !string.IsNullOrEmpty(r.Root) && r.Root.Length > bestLength
                    && address.StartsWith(r.Root, StringComparison.OrdinalIgnoreCase))
                {
                    best = r;
                    bestLength = r.Root.Length;
                }
            }
            return best;
        }
    }

    /// <summary>
    /// The content categories of an index (ContentCategories.xml).
    /// </summary>
    public class XmlContentTable
    {
        /// <summary>
        /// The factory drops the root, since content categories have none.
        /// </summary>
        internal readonly RecordFile<ContentCategoryRecord> File =
            new RecordFile<ContentCategoryRecord>("ContentCategories.xml", (id, name, root) => new ContentCategoryRecord(id, name));
    }

    /// <summary>
    /// The locations of an index (LocationCategories.xml).
    /// </summary>
    public class XmlLocationTable
    {
        internal readonly RecordFile<LocationCategoryRecord> File =
            new RecordFile<LocationCategoryRecord>("LocationCategories.xml", (id, name, root) => new LocationCategoryRecord(id, name, root));
    }

    /// <summary>
    /// The security groups of an index (SecurityGroups.xml).
    /// </summary>
    public class XmlSecurityGroupTable
    {
        internal readonly RecordFile<SecurityGroupRecord> File =
            new RecordFile<SecurityGroupRecord>("SecurityGroups.xml", (id, name, root) => new SecurityGroupRecord(id, name, root));
    }
}
