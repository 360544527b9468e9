using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Zallavio.SearchEngine.Index
{
    /// <summary>
    /// The state of an index (State.xml in its index directory): when its searchable index was
    /// last built and what it holds.
    /// </summary>
    public class State
    {
        public const string NOT_VALID = "The index has not been built yet, so it cannot be searched: build the index.";
        internal const string FileName = "State.xml";
        internal const string CurrentFormat = "2010";

        public DateTime LastIndexBuildDate { get; internal set; }
        public bool ValidForSearching { get; internal set; }

        /// <summary>
        /// The number of documents the index knows of.
        /// </summary>
        public int NumberOfDocuments { get; internal set; }

        /// <summary>
        /// True when documents changed after the last build.
        /// </summary>
        internal bool ChangedSinceBuild { get; set; }

        /// <summary>
        /// The number the next slice file gets; numbers are never reused.
        /// </summary>
        internal int NextSlice { get; set; }

        /// <summary>
        /// The format of the index directory; null for an index made before formats were kept.
        /// </summary>
        internal string Format { get; set; }

        public string GetInformationMessage()
        {
            if (ChangedSinceBuild)
                return "Documents were added, changed or removed after the index was last built: build the index to make the changes searchable.";
            return "";
        }

        internal static State Load(string indexDirectory)
        {
            State state = new State { NextSlice = 1, Format = CurrentFormat };
            string path = Path.Combine(indexDirectory, FileName);
            if (!File.Exists(path))
                return state;
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement e = doc.DocumentElement;
            state.LastIndexBuildDate = DateTime.Parse(e.GetAttribute("lastBuild"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            state.ValidForSearching = e.GetAttribute("valid") == "true";
            state.NumberOfDocuments = int.Parse(e.GetAttribute("documents"));
            state.ChangedSinceBuild = e.GetAttribute("changed") == "true";
            state.NextSlice = int.Parse(e.GetAttribute("nextSlice"));
            state.Format = e.HasAttribute("format") ? e.GetAttribute("format") : null;
            return state;
        }

        internal void Save(string indexDirectory)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement e = doc.CreateElement("State");
            doc.AppendChild(e);
            e.SetAttribute("lastBuild", LastIndexBuildDate.ToString("o", CultureInfo.InvariantCulture));
            e.SetAttribute("valid", ValidForSearching ? "true" : "false");
            e.SetAttribute("documents", NumberOfDocuments.ToString());
            e.SetAttribute("changed", ChangedSinceBuild ? "true" : "false");
            e.SetAttribute("nextSlice", NextSlice.ToString());
            if (Format != null)
                e.SetAttribute("format", Format);
            doc.Save(Path.Combine(indexDirectory, FileName));
        }
    }

    /// <summary>
    /// Another DocumentIndex has the index open for writing.
    /// </summary>
    public class IndexLockedException : InvalidOperationException
    {
        public IndexLockedException(string message)
            : base(message)
        {
        }
    }

    public delegate void ReaderExceptionOccurredEventHandler(object sender, Documents.ReaderExceptionOccurredEventArgs e);
}
