/*
 * Presents one stored DocumentRecord as a document of the index. Every property reads or writes
 * straight through to that one record, so a change made here shows in the record the index later
 * saves. The conf argument is accepted but not kept.
 */
using System;
using System.Collections;
using Zallavio.SearchEngine.DataAccess;

namespace Zallavio.SearchEngine.Documents
{
    /// <summary>
    /// A document of an index, over its stored record.
    /// </summary>
    public class Document
    {
        private readonly DocumentRecord record;

        public Document(DocumentRecord record, Configuration conf)
        {
            this.record = record;
        }

        /// <summary>
        /// The address must be absolute, or new Uri throws; the record is built from the address
        /// alone.
        /// </summary>
        public Document(string absoluteUri, Configuration conf)
            : this(new DocumentRecord(new Uri(absoluteUri), false), conf)
        {
        }

        public Uri Uri
        {
            get { return record.Uri; }
        }

        public DateTime LastDateIndexed
        {
            get { return record.LastDateIndexed; }
            set { record.LastDateIndexed = value; }
        }

        /// <summary>
        /// A document marked so stays listed but is left out of the searchable index.
        /// </summary>
        public bool DontIndex
        {
            get { return record.DontIndex; }
            set { record.DontIndex = value; }
        }

        public LocationCategoryRecord LocationCategory
        {
            get { return record.LocationCategory; }
            set { record.LocationCategory = value; }
        }

        public ArrayList ContentCategories
        {
            // This is the record's own list, not a copy, so adding to it changes the record
            // directly.
            get { return record.ContentCategories; }
        }

        public ArrayList SecurityGroups
        {
            get { return record.SecurityGroups; }
        }

        public DocumentRecord DocumentRecord
        {
            get { return record; }
        }
    }
}
