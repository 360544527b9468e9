using System;
using System.Collections;

namespace Zallavio.SearchEngine.DataAccess
{
    /// <summary>
    /// The stored record of one document of an index: its address, what was read of it and the
    /// categories it is assigned to.
    /// </summary>
    [Serializable]
    public class DocumentRecord
    {
        private readonly ArrayList contentCategories = new ArrayList();
        private readonly ArrayList securityGroups = new ArrayList();

        public DocumentRecord(Uri uri, bool dontIndex)
        {
            Uri = uri;
            DontIndex = dontIndex;
            Title = "";
            Description = "";
            CustomData = "";
            Text = "";
        }

        public Uri Uri { get; private set; }
        public string Title { get; internal set; }
        public string Description { get; internal set; }
        public string CustomData { get; internal set; }
        public DateTime LastDateIndexed { get; internal set; }
        public LocationCategoryRecord LocationCategory { get; set; }

        /// <summary>
        /// ContentCategoryRecords.
        /// </summary>
        public ArrayList ContentCategories
        {
            get { return contentCategories; }
        }

        /// <summary>
        /// SecurityGroupRecords.
        /// </summary>
        public ArrayList SecurityGroups
        {
            get { return securityGroups; }
        }

        internal bool DontIndex { get; set; }
        internal int SourceID { get; set; }
        internal string Text { get; set; }
    }
}
