using System;
using System.Collections;
using System.Collections.Generic;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.Index;

namespace Zallavio.SearchEngine.Search
{
    /// <summary>
    /// Reads the saved document records of an index, independently of an open DocumentIndex,
    /// as lists by source, location, content category or security group.
    /// </summary>
    public class SearcherIO
    {
        private readonly Configuration conf;
        private readonly XmlLocationTable locations;
        private readonly XmlContentTable contents;
        private readonly XmlSecurityGroupTable groups;
        private volatile bool cancelled;

        public SearcherIO(Configuration conf, XmlLocationTable locations, XmlContentTable contents, XmlSecurityGroupTable groups)
        {
            this.conf = conf;
            this.locations = locations;
            this.contents = contents;
            this.groups = groups;
        }

        /// <summary>
        /// The records from position from up to (not including) position to of the documents of
        /// the source whose address holds urlContains (any case); totalCount is the number of
        /// them all when getCount is set, else 0. UnassignedDocuments gives the documents of no
        /// saved source, AllIndexableSourceRecords every document.
        /// </summary>
        public ArrayList GetMatchingIndexedDocuments(int from, int to, IndexableSourceRecord source, string urlContains, bool getCount, out int totalCount)
        {
            List<IndexableSourceRecord> sources = new SourceStore(conf.IndexDirectory).Records;
            Predicate<DocumentRecord> match;
            if (source.Location == AllIndexableSourceRecords.AllLocation)
                match = d => true;
            else if (source is UnassignedDocuments)
                match = d => !sources.Exists(s => s.ID == d.SourceID);
            else
                match = d => d.SourceID == source.ID;
            return Matching(from, to, match, urlContains, getCount, out totalCount);
        }

        public ArrayList GetMatchingIndexedDocuments(int from, int to, SecurityGroupRecord group, string urlContains, bool getCount, out int totalCount)
        {
            return Matching(from, to, d => HasId(d.SecurityGroups, group.ID), urlContains, getCount, out totalCount);
        }

        public ArrayList GetMatchingIndexedDocuments(int from, int to, LocationCategoryRecord location, string urlContains, bool getCount, out int totalCount)
        {
            return Matching(from, to, d => d.LocationCategory.ID == location.ID, urlContains, getCount, out totalCount);
        }

        public ArrayList GetMatchingIndexedDocuments(int from, int to, ContentCategoryRecord content, string urlContains, bool getCount, out int totalCount)
        {
            return Matching(from, to, d => HasId(d.ContentCategories, content.ID), urlContains, getCount, out totalCount);
        }

        private static bool HasId(ArrayList categories, int id)
        {
            foreach (object category in categories)
            {
                if (((IStoredRecord)category).ID == id)
                    return true;
            }
            return false;
        }

        private ArrayList Matching(int from, int to, Predicate<DocumentRecord> match, string urlContains, bool getCount, out int totalCount)
        {
            cancelled = false;
            ArrayList list = new ArrayList();
            int found = 0;
            foreach (DocumentRecord d in new DocumentStore(conf.IndexDirectory, locations, contents, groups).Records)
            {
                if (cancelled || (!getCount && found >= to))
                    break;
                if (!match(d) || (!string.IsNullOrEmpty(urlContains) && d.Uri.AbsoluteUri.IndexOf(urlContains, StringComparison.OrdinalIgnoreCase) < 0))
                    continue;
                if (found >= from && found < to)
                    list.Add(d);
                found++;
            }
            totalCount = getCount ? found : 0;
            return list;
        }

        /// <summary>
        /// Makes a running GetMatchingIndexedDocuments return what it has so far.
        /// </summary>
        public void CancelGetMatchingIndexedDocuments()
        {
            cancelled = true;
        }

        public void Close()
        {
            cancelled = true;
        }
    }
}
