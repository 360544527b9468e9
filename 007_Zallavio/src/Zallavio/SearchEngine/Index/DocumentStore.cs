/*
 * Keeps an index's document records in memory, as a list in file order plus a dictionary keyed by
 * absolute URI, and loads and saves them as one XML file in the index directory. The constructor
 * loads the file straight away, and Put, Remove and Clear each change both collections so they
 * stay in step. Category and security-group references are written as IDs looked up in the index's
 * record files, and on load are turned back into copies made by those files. Save writes a side
 * file first and then copies it over the main one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Zallavio.SearchEngine.DataAccess;

namespace Zallavio.SearchEngine.Index
{
    /// <summary>
    /// The document records of an index (Documents.xml in its index directory). Categories are
    /// stored by ID and read back through the index's XML tables.
    /// </summary>
    internal class DocumentStore
    {
        internal const string FileName = "Documents.xml";
        private readonly string directory;
        private readonly RecordFile<LocationCategoryRecord> locations;
        private readonly RecordFile<ContentCategoryRecord> contents;
        private readonly RecordFile<SecurityGroupRecord> groups;
        /// <summary>
        /// Holds the same records as byUri, in the order they are saved.
        /// </summary>
        private readonly List<DocumentRecord> records = new List<DocumentRecord>();
        private readonly Dictionary<string, DocumentRecord> byUri = new Dictionary<string, DocumentRecord>();

        internal DocumentStore(string directory, XmlLocationTable locations, XmlContentTable contents, XmlSecurityGroupTable groups)
        {
            this.directory = directory;
            this.locations = locations.File;
            this.contents = contents.File;
            this.groups = groups.File;
            // A missing file leaves the store empty rather than failing.
            Load();
        }

        internal List<DocumentRecord> Records
        {
            get { return records; }
        }

        internal DocumentRecord Find(string absoluteUri)
        {
            DocumentRecord record;
            // TryGetValue leaves record null when the address is absent, so Find returns null
            // instead of throwing.
            byUri.TryGetValue(absoluteUri, out record);
            return record;
        }

        /// <summary>
        /// Adds the record, in place of one with the same address.
        /// </summary>
        internal void Put(DocumentRecord record)
        {
            DocumentRecord old = Find(record.Uri.AbsoluteUri);
            // A replacement takes the old record's position, so the saved order does not change.
            if (old != null)
                records[records.IndexOf(old)] = record;
            else
                records.Add(record);
            byUri[record.Uri.AbsoluteUri] = record;
        }

        internal bool Remove(string absoluteUri)
        {
            DocumentRecord record = Find(absoluteUri);
            if (record == null)
                return false;
            records.Remove(record);
            byUri.Remove(absoluteUri);
            return true;
        }

        internal void Clear()
        {
            records.Clear();
            byUri.Clear();
        }

        internal void Load()
        {
            // Clearing first means a reload drops records that are no longer in the file.
            Clear();
            string path = Path.Combine(directory, FileName);
            if (!File.Exists(path))
                return;
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("Document"))
            {
                // Only the exact text "true" sets the flag; an absent attribute reads as "" and
                // gives false.
                DocumentRecord record = new DocumentRecord(new Uri(e.GetAttribute("uri")), e.GetAttribute("dontIndex") == "true");
                // A missing or non-numeric attribute throws here and ends the load, leaving the
                // store with only the records read before it.
                record.SourceID = int.Parse(e.GetAttribute("source"));
                record.Title = e.GetAttribute("title");
                record.Description = e.GetAttribute("description");
                record.CustomData = e.GetAttribute("customData");
                // RoundtripKind pairs with the "o" format written by Save, so the DateTimeKind
                // survives a save and load.
                record.LastDateIndexed = DateTime.Parse(e.GetAttribute("indexed"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                record.Text = e.InnerText;
                // An unknown location ID falls back to the record with ID 1, the same default
                // StoredId writes.
                record.LocationCategory = locations.Copy(locations.Find(int.Parse(e.GetAttribute("location"))) ?? locations.Find(1));
                // IDs with no stored record are skipped, so a deleted category quietly drops off
                // the document.
                foreach (int id in Ids(e.GetAttribute("contents")))
                {
                    ContentCategoryRecord content = contents.Find(id);
                    if (content != null)
                        record.ContentCategories.Add(contents.Copy(content));
                }
                foreach (int id in Ids(e.GetAttribute("groups")))
                {
                    SecurityGroupRecord group = groups.Find(id);
                    if (group != null)
                        record.SecurityGroups.Add(groups.Copy(group));
                }
                // If the file lists an address twice, the later element replaces the earlier one
                // in the earlier one's place.
                Put(record);
            }
        }

        /// <summary>
        /// Splits on spaces, ignoring runs of them: "3  7" gives 3 and 7, "" gives nothing, and a
        /// non-number throws FormatException.
        /// </summary>
        private static IEnumerable<int> Ids(string list)
        {
            foreach (string id in list.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                yield return int.Parse(id);
        }

        internal void Save()
        {
            // Character checking is off because Clean has already blanked invalid characters in
            // the free-text fields.
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, CheckCharacters = false };
            string path = Path.Combine(directory, FileName);
            // Writing to a side file keeps the old Documents.xml intact if the write fails part
            // way.
            using (XmlWriter w = XmlWriter.Create(path + ".new", settings))
            {
                w.WriteStartElement("Documents");
                foreach (DocumentRecord record in records)
                {
                    w.WriteStartElement("Document");
                    w.WriteAttributeString("uri", record.Uri.AbsoluteUri);
                    w.WriteAttributeString("source", record.SourceID.ToString());
                    w.WriteAttributeString("title", Clean(record.Title));
                    w.WriteAttributeString("description", Clean(record.Description));
                    w.WriteAttributeString("customData", Clean(record.CustomData));
                    w.WriteAttributeString("indexed", record.LastDateIndexed.ToString("o", CultureInfo.InvariantCulture));
                    w.WriteAttributeString("dontIndex", record.DontIndex ? "true" : "false");
                    // Categories are saved by stored ID, not by the record objects the document
                    // holds.
                    w.WriteAttributeString("location", StoredId(record.LocationCategory, locations).ToString());
                    w.WriteAttributeString("contents", IdList(record.ContentCategories, contents));
                    w.WriteAttributeString("groups", IdList(record.SecurityGroups, groups));
                    w.WriteString(Clean(record.Text));
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            File.Copy(path + ".new", path, true);
            File.Delete(path + ".new");
        }

        /// <summary>
        /// The stored ID of a category record; a record not saved yet is found by name, and the
        /// default (1) stands for one that is not there at all.
        /// </summary>
        private static int StoredId<T>(T record, RecordFile<T> file) where T : class, IStoredRecord
        {
            if (record == null)
                return 1;
            // Example: a record with ID 0 named "Reports" is looked up by name and saved under
            // that stored record's ID; if neither lookup finds it, 1 is saved.
            T stored = record.ID > 0 ? file.Find(record.ID) : null;
            if (stored == null)
                stored = file.Find(record.Name);
            return stored == null ? 1 : stored.ID;
        }

        /// <summary>
        /// Each ArrayList item is cast to T; the trailing space is trimmed, and an empty list gives
        /// "".
        /// </summary>
        private static string IdList<T>(System.Collections.ArrayList list, RecordFile<T> file) where T : class, IStoredRecord
        {
            StringBuilder ids = new StringBuilder();
            foreach (T record in list)
                ids.Append(StoredId(record, file)).Append(' ');
            return ids.ToString().Trim();
        }

        /// <summary>
        /// The text without the characters that XML cannot hold.
        /// </summary>
        internal static string Clean(string text)
        {
            if (text == null)
                return "";
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                char c = chars[i];
                // A surrogate counts as valid only as half of a well-formed pair: a high one must
                // be followed by a low one, and a low one preceded by a high one.
                bool pair = char.IsHighSurrogate(c)
                    ? i + 1 < chars.Length && char.IsLowSurrogate(chars[i + 1])
                    : char.IsLowSurrogate(c) && i > 0 && char.IsHighSurrogate(text[i - 1]);
                if (!XmlConvert.IsXmlChar(c) && !pair)
                    chars[i] = ' ';
            }
            return new string(chars);
        }
    }
}
