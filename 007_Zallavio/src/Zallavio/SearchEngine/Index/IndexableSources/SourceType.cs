using System;
using System.Reflection;

namespace Zallavio.SearchEngine.Index.IndexableSources
{
    /// <summary>
    /// The kinds of source an index imports from. Names that mean the same kind of source share
    /// one implementation: WebCrawl and Web_Spider crawl a website; MSSQL_DB, OLE_DB and Oracle_DB
    /// read a database; XML reads an XML file; FileSystemDocumentStore, VirtualDirectory and custom
    /// read a folder of files; ProgrammaticSource, Assembly and CustomInMemory read the rows of a
    /// class of an assembly that derives from System.Data.DataSet. CustomInMemory is not saved
    /// with the index, and must stay last, without fields (the admin's import page relies on it).
    /// </summary>
    public enum SourceType
    {
        [IndexableSourceFields("Start URL", null, null, null, true)]
        [IndexableSourceFieldHelp(Help.StartUrl, null, null, null)]
        WebCrawl,
        [IndexableSourceFields("Start URL", null, null, null, true)]
        [IndexableSourceFieldHelp(Help.StartUrl, null, null, null)]
        Web_Spider,
        [IndexableSourceFields("Connection string", "SQL query", "Unique field", "Result URL", false)]
        [IndexableSourceFieldHelp("A SqlClient connection string, e.g. Data Source=server;Initial Catalog=db;Integrated Security=SSPI", Help.Query, Help.Unique, Help.ResultURL)]
        MSSQL_DB,
        [IndexableSourceFields("Connection string", "SQL query", "Unique field", "Result URL", false)]
        [IndexableSourceFieldHelp("An OLE DB connection string, e.g. Provider=Microsoft.Jet.OLEDB.4.0; Data Source=c:\\data\\db.mdb", Help.Query, Help.Unique, Help.ResultURL)]
        OLE_DB,
        [IndexableSourceFields("Connection string", "SQL query", "Unique field", "Result URL", false)]
        [IndexableSourceFieldHelp("An Oracle connection string, e.g. Data Source=orcl;User Id=scott;Password=tiger", Help.Query, Help.Unique, Help.ResultURL)]
        Oracle_DB,
        [IndexableSourceFields("XML file", "Table name", "Unique field", "Result URL", false)]
        [IndexableSourceFieldHelp("The path of an XML file that a DataSet can read.", "The element that makes the rows; empty for the first table.", Help.Unique, Help.ResultURL)]
        XML,
        [IndexableSourceFields("Virtual directory", "Absolute path", null, null, false)]
        [IndexableSourceFieldHelp(Help.Folder, Help.FolderPath, null, null)]
        FileSystemDocumentStore,
        [IndexableSourceFields("Virtual directory", "Absolute path", null, null, false)]
        [IndexableSourceFieldHelp(Help.Folder, Help.FolderPath, null, null)]
        VirtualDirectory,
        [IndexableSourceFields("Virtual directory", "Absolute path", null, null, false)]
        [IndexableSourceFieldHelp(Help.Folder, Help.FolderPath, null, null)]
        custom,
        [IndexableSourceFields("Assembly path", "Full class name", "Unique field", "Result URL", false)]
        [IndexableSourceFieldHelp(Help.Assembly, Help.ClassName, Help.Unique, Help.ResultURL)]
        ProgrammaticSource,
        [IndexableSourceFields("Assembly path", "Full class name", "Unique field", "Result URL", false)]
        [IndexableSourceFieldHelp(Help.Assembly, Help.ClassName, Help.Unique, Help.ResultURL)]
        Assembly,
        [IndexableSourceRecordPersistence(false)]
        CustomInMemory
    }

    internal static class Help
    {
        internal const string StartUrl = "The address the crawl starts from. The pages under it that it links to are indexed.";
        internal const string Query = "The query whose rows become the documents, one per row.";
        internal const string Unique = "The column that tells the rows apart. It must not hold & or ?.";
        internal const string ResultURL = "The address a result links to: {0} is the row's unique value, {1} the unique column and {2} the source's ID. Empty: the row gets an address of its own.";
        internal const string Folder = "The address the folder is served under, e.g. http://localhost/docs/";
        internal const string FolderPath = "The folder on this machine whose files are indexed.";
        internal const string Assembly = "The path of the assembly that holds the class.";
        internal const string ClassName = "The class that supplies the rows: it derives from System.Data.DataSet and fills itself when created.";
    }

    internal static class SourceTypeAttributes
    {
        internal static T Get<T>(SourceType type) where T : Attribute
        {
            FieldInfo field = typeof(SourceType).GetField(type.ToString());
            return field == null ? null : (T)Attribute.GetCustomAttribute(field, typeof(T));
        }
    }

    /// <summary>
    /// The labels of the fields a source type uses; null for a field it does not use.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class IndexableSourceFieldsAttribute : Attribute
    {
        public IndexableSourceFieldsAttribute(string locationText, string queryText, string uniqueText, string resultURLText, bool moreOptions)
        {
            LocationText = locationText;
            QueryText = queryText;
            UniqueText = uniqueText;
            ResultURLText = resultURLText;
            MoreOptions = moreOptions;
        }

        public string LocationText { get; private set; }
        public string QueryText { get; private set; }
        public string UniqueText { get; private set; }
        public string ResultURLText { get; private set; }

        /// <summary>
        /// The type has options beyond the fields (IndexableSourceRecord.GetExtensionData).
        /// </summary>
        public bool MoreOptions { get; private set; }

        public static IndexableSourceFieldsAttribute GetAttribute(SourceType type)
        {
            return SourceTypeAttributes.Get<IndexableSourceFieldsAttribute>(type);
        }
    }

    /// <summary>
    /// The help texts of the fields of a source type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class IndexableSourceFieldHelpAttribute : Attribute
    {
        public IndexableSourceFieldHelpAttribute(string locationHelp, string queryHelp, string uniqueHelp, string resultURLHelp)
        {
            LocationHelp = locationHelp;
            QueryHelp = queryHelp;
            UniqueHelp = uniqueHelp;
            ResultURLHelp = resultURLHelp;
        }

        public string LocationHelp { get; private set; }
        public string QueryHelp { get; private set; }
        public string UniqueHelp { get; private set; }
        public string ResultURLHelp { get; private set; }

        public static IndexableSourceFieldHelpAttribute GetAttribute(SourceType type)
        {
            return SourceTypeAttributes.Get<IndexableSourceFieldHelpAttribute>(type);
        }
    }

    /// <summary>
    /// Whether sources of a type are saved with the index; a type without the attribute is.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class IndexableSourceRecordPersistenceAttribute : Attribute
    {
        public IndexableSourceRecordPersistenceAttribute(bool isPersisted)
        {
            IsPersisted = isPersisted;
        }

        public bool IsPersisted { get; private set; }

        public static IndexableSourceRecordPersistenceAttribute GetAttribute(SourceType type)
        {
            return SourceTypeAttributes.Get<IndexableSourceRecordPersistenceAttribute>(type) ?? new IndexableSourceRecordPersistenceAttribute(true);
        }
    }

    /// <summary>
    /// The addresses of documents that have no web address of their own (rows of a source
    /// without a result URL): indexablesource://source&lt;ID&gt;/&lt;unique value&gt;.
    /// </summary>
    public static class IndexableSourceUri
    {
        internal const string Scheme = "indexablesource";
        private const string HostPrefix = "source";

        internal static Uri Create(int sourceID, string key)
        {
            return new Uri(Scheme + "://" + HostPrefix + sourceID + "/" + Uri.EscapeDataString(key));
        }

        public static bool UriIsIndexableSource(Uri uri)
        {
            return uri.Scheme == Scheme;
        }

        public static int GetSourceID(Uri uri)
        {
            return int.Parse(uri.Host.Substring(HostPrefix.Length));
        }
    }
}
