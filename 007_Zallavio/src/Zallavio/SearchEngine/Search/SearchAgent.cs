using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Zallavio.SearchEngine.Index;

namespace Zallavio.SearchEngine.Search
{
    /// <summary>
    /// Searches the live slices of the index in Configuration.IndexDirectory. A result holds the
    /// documents that have every word of the query, best first; words too common to be indexed
    /// are left out of the query and reported.
    /// </summary>
    public class SearchAgent
    {
        private readonly Configuration conf;

        /// <summary>
        /// The first argument is the caller's key or script name; it is not used.
        /// </summary>
        public SearchAgent(string key, Configuration conf)
        {
            this.conf = conf;
        }

        /// <summary>
        /// The given page (from 1) of the results, pageSize results a page.
        /// </summary>
        public SearchResult Search(string query, int page, int pageSize)
        {
            return Search(query, (SearchOptions)null, page, pageSize);
        }

        public SearchResult Search(string query, SearchOptions options, int page, int pageSize)
        {
            IgnoredWords ignored = new IgnoredWords();
            List<string> words = new List<string>();
            foreach (string word in Tokenizer.Words(query))
            {
                if (Tokenizer.StopWords.Contains(word))
                {
                    if (!ignored.Contains(word))
                        ignored.Add(word);
                }
                else if (!words.Contains(word))
                {
                    words.Add(word);
                }
            }
            List<ResultItem> hits = new List<ResultItem>();
            if (words.Count > 0)
            {
                foreach (Slice slice in ReadSlices())
                {
                    Dictionary<int, double> scores = null;
                    foreach (string word in words)
                    {
                        Dictionary<int, int> postings;
                        if (!slice.Words.TryGetValue(word, out postings))
                        {
                            scores = new Dictionary<int, double>();
                            break;
                        }
                        double idf = Math.Log(1.0 + (double)slice.Documents.Count / postings.Count);
                        Dictionary<int, double> next = new Dictionary<int, double>();
                        foreach (KeyValuePair<int, int> posting in postings)
                        {
                            double score = 0;
                            if (scores == null || scores.TryGetValue(posting.Key, out score))
                                next[posting.Key] = score + posting.Value * idf;
                        }
                        scores = next;
                    }
                    foreach (KeyValuePair<int, double> hit in scores)
                        hits.Add(new ResultItem(slice.Documents[hit.Key], hit.Value));
                }
            }
            hits.Sort((a, b) => a.Score != b.Score ? b.Score.CompareTo(a.Score) : string.CompareOrdinal(a.UriString, b.UriString));
            int first = Math.Max(0, (page - 1) * pageSize);
            List<ResultItem> pageItems = first < hits.Count ? hits.GetRange(first, Math.Min(pageSize, hits.Count - first)) : new List<ResultItem>();
            return new SearchResult(pageItems, hits.Count, ignored);
        }

        /// <summary>
        /// The text of the document as the searchable index holds it; null for a document that
        /// is not in it.
        /// </summary>
        public string GetDocumentText(string absoluteUri)
        {
            foreach (Slice slice in ReadSlices())
            {
                SliceDocument document = slice.Documents.Find(d => d.Uri == absoluteUri);
                if (document != null)
                    return document.Text;
            }
            return null;
        }

        /// <summary>
        /// The live slices; read again once when a build replaced them while they were read.
        /// </summary>
        private List<Slice> ReadSlices()
        {
            try
            {
                return Slice.ReadLive(conf.IndexDirectory);
            }
            catch (FileNotFoundException)
            {
                return Slice.ReadLive(conf.IndexDirectory);
            }
        }
    }

    /// <summary>
    /// Options of a search; none are set yet, so null does as well.
    /// </summary>
    public class SearchOptions
    {
    }

    /// <summary>
    /// One page of the results of a search.
    /// </summary>
    public class SearchResult : IEnumerable
    {
        private readonly List<ResultItem> items;

        internal SearchResult(List<ResultItem> items, int count, IgnoredWords ignoredWords)
        {
            this.items = items;
            Count = count;
            IgnoredWords = ignoredWords;
        }

        /// <summary>
        /// The number of documents found, on all pages.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// The words of the query that were left out of the search.
        /// </summary>
        public IgnoredWords IgnoredWords { get; private set; }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class ResultItem
    {
        internal ResultItem(SliceDocument document, double score)
        {
            UriString = document.Uri;
            Title = document.Title;
            Description = document.Description;
            Score = score;
        }

        public string UriString { get; private set; }
        internal string Title { get; private set; }
        internal string Description { get; private set; }
        internal double Score { get; private set; }
    }

    public class IgnoredWords : List<string>
    {
        public string ToCommaDelimitedString()
        {
            return string.Join(", ", ToArray());
        }
    }
}
