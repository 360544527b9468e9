/*
 * Keeps the index's source records in a list mirrored to an XML file in the index directory. The
 * constructor loads the file, and Put and Remove change the list and then rewrite the whole file.
 * Each Source element carries the record's fields as attributes and its extension options as
 * Option children, typed as list, bool or plain text. A new record's ID is one more than the
 * highest ID stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.Index.IndexableSources;

namespace Zallavio.SearchEngine.Index
{
    /// <summary>
    /// The saved sources of an index (Sources.xml in its index directory), with their options.
    /// </summary>
    internal class SourceStore
    {
        internal const string FileName = "Sources.xml";
        private readonly string path;
        private readonly List<IndexableSourceRecord> records = new List<IndexableSourceRecord>();

        /// <summary>
        /// Malformed XML, an unknown type name or an unreadable id makes the constructor throw.
        /// </summary>
        internal SourceStore(string directory)
        {
            path = Path.Combine(directory, FileName);
            Load();
        }

        /// <summary>
        /// The live list; changes made through it reach the file only with the next Put or Remove.
        /// </summary>
        internal List<IndexableSourceRecord> Records
        {
            get { return records; }
        }

        internal IndexableSourceRecord Find(int id)
        {
            return records.Find(r => r.ID == id);
        }

        /// <summary>
        /// Saves the record over the one with its ID, or as a new source. Records of a type that
        /// is not saved keep ID 0.
        /// </summary>
        internal void Put(IndexableSourceRecord record)
        {
            // Records of types that are not persisted are neither stored nor given an ID.
            if (!IndexableSourceRecordPersistenceAttribute.GetAttribute(record.SourceType).IsPersisted)
                return;
            // A record whose ID matches no stored one counts as new, whatever its ID.
            IndexableSourceRecord stored = Find(record.ID);
            if (stored == null)
            {
                // Example: stored IDs 1 and 4 give 5, and an empty store gives 1. When the highest
                // ID is removed, its number is given out again.
                int id = 0;
                foreach (IndexableSourceRecord r in records)
                    id = Math.Max(id, r.ID);
                record.ID = id + 1;
                // The list holds its own instance made by the factory; the caller's record only
                // gets the new ID.
                stored = IndexableSourceRecordFactory.CreateRecord(record.SourceType, record.Location, record.Query, record.UniqueColumn, record.ResultURL);
                records.Add(stored);
            }
            stored.CopyFrom(record);
            Save();
        }

        internal void Remove(int id)
        {
            // The file is rewritten even when no record has the ID.
            records.RemoveAll(r => r.ID == id);
            Save();
        }

        internal void Load()
        {
            // Clearing first leaves an empty store when the file does not exist.
            records.Clear();
            if (!File.Exists(path))
                return;
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("Source"))
            {
                IndexableSourceRecord record = IndexableSourceRecordFactory.CreateRecord(
                    (SourceType)Enum.Parse(typeof(SourceType), e.GetAttribute("type")),
                    e.GetAttribute("location"), e.GetAttribute("query"), e.GetAttribute("unique"), e.GetAttribute("resultURL"));
                // int.Parse throws when the id attribute is missing or not a number.
                record.ID = int.Parse(e.GetAttribute("id"));
                Hashtable options = new Hashtable();
                foreach (XmlElement option in e.SelectNodes("Option"))
                {
                    string name = option.GetAttribute("name");
                    // A missing type attribute reads as a plain string option.
                    switch (option.GetAttribute("type"))
                    {
                        case "list":
                            ArrayList items = new ArrayList();
                            foreach (XmlElement item in option.SelectNodes("Item"))
                                items.Add(item.InnerText);
                            // Lists come back as an ArrayList of strings, the form WebsiteReader
                            // expects for excluded paths.
                            options[name] = items;
                            break;
                        case "bool":
                            // Only the exact text "true" gives true.
                            options[name] = option.InnerText == "true";
                            break;
                        default:
                            options[name] = option.InnerText;
                            break;
                    }
                }
                record.SetExtensionData(options);
                records.Add(record);
            }
        }

        private void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Sources");
            doc.AppendChild(root);
            foreach (IndexableSourceRecord record in records)
            {
                XmlElement e = doc.CreateElement("Source");
                e.SetAttribute("id", record.ID.ToString());
                e.SetAttribute("type", record.SourceType.ToString());
                e.SetAttribute("location", record.Location);
                e.SetAttribute("query", record.Query);
                e.SetAttribute("unique", record.UniqueColumn);
                e.SetAttribute("resultURL", record.ResultURL);
                foreach (DictionaryEntry entry in record.GetExtensionData())
                {
                    XmlElement option = doc.CreateElement("Option");
                    option.SetAttribute("name", entry.Key.ToString());
                    // Any ICollection, such as an array or ArrayList, is saved as a list and
                    // reloads as an ArrayList of strings, so item types are lost.
                    if (entry.Value is ICollection)
                    {
                        option.SetAttribute("type", "list");
                        foreach (object item in (ICollection)entry.Value)
                            option.AppendChild(doc.CreateElement("Item")).InnerText = Convert.ToString(item);
                    }
                    else if (entry.Value is bool)
                    {
                        option.SetAttribute("type", "bool");
                        option.InnerText = (bool)entry.Value ? "true" : "false";
                    }
                    else
                    {
                        // Other values are saved untyped and reload as strings, so a number comes
                        // back as its text.
                        option.InnerText = Convert.ToString(entry.Value);
                    }
                    e.AppendChild(option);
                }
                root.AppendChild(e);
            }
            doc.Save(path);
        }
    }
}
