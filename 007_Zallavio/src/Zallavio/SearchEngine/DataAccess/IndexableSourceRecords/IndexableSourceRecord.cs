using System;
using System.Collections;
using Zallavio.SearchEngine.Index.IndexableSources;

namespace Zallavio.SearchEngine.DataAccess.IndexableSourceRecords
{
    /// <summary>
    /// One source that an index imports from. What Location, Query, UniqueColumn and ResultURL
    /// hold depends on the SourceType (see IndexableSourceFieldsAttribute). ID 0 = not saved yet.
    /// </summary>
    [Serializable]
    public class IndexableSourceRecord
    {
        internal const string ExcludedPathsOption = "ExcludedPaths";
        private Hashtable extensionData = new Hashtable();

        internal IndexableSourceRecord(SourceType sourceType, string location, string query, string uniqueColumn, string resultURL)
        {
            SourceType = sourceType;
            Location = location ?? "";
            Query = query ?? "";
            UniqueColumn = uniqueColumn ?? "";
            ResultURL = resultURL ?? "";
        }

        public int ID { get; set; }
        public SourceType SourceType { get; internal set; }
        public string Location { get; private set; }
        public string Query { get; private set; }
        public string UniqueColumn { get; private set; }
        public string ResultURL { get; private set; }

        internal bool IsWebsite
        {
            get { return SourceType == SourceType.WebCrawl || SourceType == SourceType.Web_Spider; }
        }

        /// <summary>
        /// The options of the source's type, with the values set on this record.
        /// </summary>
        public Hashtable GetExtensionData()
        {
            Hashtable data = new Hashtable();
            if (IsWebsite)
                data[ExcludedPathsOption] = new ArrayList();
            foreach (DictionaryEntry entry in extensionData)
            {
                if (entry.Value != null)
                    data[entry.Key] = entry.Value;
            }
            return data;
        }

        public void SetExtensionData(Hashtable data)
        {
            extensionData = data == null ? new Hashtable() : (Hashtable)data.Clone();
        }

        public void CopyFrom(IndexableSourceRecord other)
        {
            ID = other.ID;
            SourceType = other.SourceType;
            Location = other.Location;
            Query = other.Query;
            UniqueColumn = other.UniqueColumn;
            ResultURL = other.ResultURL;
            SetExtensionData(other.extensionData);
        }

        /// <summary>
        /// Whether the other record reads the same source.
        /// </summary>
        internal bool SameSourceAs(IndexableSourceRecord other)
        {
            return ToString() == other.ToString();
        }

        public override string ToString()
        {
            return SourceType + ": " + Location + (Query.Length > 0 ? " " + Query : "");
        }
    }

    /// <summary>
    /// A website, crawled from its start address.
    /// </summary>
    [Serializable]
    public class WebsiteBasedIndexableSourceRecord : IndexableSourceRecord
    {
        public WebsiteBasedIndexableSourceRecord(string startUrl)
            : base(SourceType.WebCrawl, startUrl, "", "", "")
        {
        }
    }

    /// <summary>
    /// Stands for every source of an index.
    /// </summary>
    [Serializable]
    public class AllIndexableSourceRecords : IndexableSourceRecord
    {
        internal const string AllLocation = "All";

        public AllIndexableSourceRecords()
            : base(SourceType.FileSystemDocumentStore, AllLocation, "", "", "")
        {
        }
    }

    /// <summary>
    /// Stands for the documents of no saved source: those of sources removed since, and those
    /// added one by one.
    /// </summary>
    [Serializable]
    public class UnassignedDocuments : IndexableSourceRecord
    {
        internal const string UnassignedLocation = "#ASP/PHP";

        public UnassignedDocuments()
            : base(SourceType.FileSystemDocumentStore, UnassignedLocation, "", "", "")
        {
        }
    }

    public static class IndexableSourceRecordFactory
    {
        /// <summary>
        /// A new, unsaved record of the given type. Its location is checked when it is imported or
        /// sampled (CheckLocation), as the admin's import page makes records of half-filled forms.
        /// </summary>
        public static IndexableSourceRecord CreateRecord(SourceType type, string location, string query, string uniqueField, string resultURL)
        {
            if (!Enum.IsDefined(typeof(SourceType), type))
                throw new ArgumentException("Unsupported source type " + type + ".");
            if (type == SourceType.WebCrawl || type == SourceType.Web_Spider)
                return new WebsiteBasedIndexableSourceRecord(location) { SourceType = type };
            if (uniqueField != null && uniqueField.IndexOfAny(new char[] { '&', '?' }) >= 0)
                throw new ArgumentException("The unique field must not hold & or ?.");
            return new IndexableSourceRecord(type, location, query, uniqueField, resultURL);
        }

        internal static void CheckLocation(IndexableSourceRecord record)
        {
            if (record.Location.Length == 0)
                throw new ArgumentException("The " + LocationLabel(record.SourceType) + " must be given.");
            Uri start;
            if (record.IsWebsite && (!Uri.TryCreate(record.Location, UriKind.Absolute, out start) || (start.Scheme != Uri.UriSchemeHttp && start.Scheme != Uri.UriSchemeHttps)))
                throw new ArgumentException("The start URL " + record.Location + " is not an http or https address.");
        }

        private static string LocationLabel(SourceType type)
        {
            IndexableSourceFieldsAttribute fields = IndexableSourceFieldsAttribute.GetAttribute(type);
            return fields == null ? "location" : fields.LocationText.ToLower();
        }
    }
}
