using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.Documents;
using Zallavio.SearchEngine.Events;
using Zallavio.SearchEngine.Index.IndexableSources;
using Zallavio.SearchEngine.Utils;

namespace Zallavio.SearchEngine.Index
{
    /// <summary>
    /// The index in Configuration.IndexDirectory, opened (or created): its sources, documents and
    /// categories, importing, and building the searchable index. From its first change until it
    /// is closed or its searchable index is built it holds a lock file, so only one DocumentIndex
    /// writes to a folder at a time, and no other opens it then. Progress members and
    /// Cancel/Pause/Resume may be used from other threads.
    /// </summary>
    public class DocumentIndex
    {
        internal const string LockFileName = "write.lock";
        private readonly Configuration conf;
        private readonly string directory;
        private readonly XmlDataAccess dataAccess;
        private readonly DocumentStore documents;
        private readonly SourceStore sources;
        private State state;
        private readonly object sync = new object();
        private bool closed;
        private bool locked;
        private bool documentsChanged;
        private volatile bool cancelled;
        private volatile bool paused;
        private int itemsImported;
        private int itemsToImportTotal;
        private string currentAddingDocumentUrl = "";
        private int percentItemsDeleted;
        private int optimizeProgress;
        private int occurrenceCount;

        /// <summary>
        /// One document of an import or a sample could not be read; the import goes on.
        /// </summary>
        public event ReaderExceptionOccurredEventHandler ReaderExceptionOccurred;

        /// <summary>
        /// The columns of the sample table are set (GetImportSample).
        /// </summary>
        public event EventHandler ImportSampleDataTableColumnsFinalized;

        public DocumentIndex(Configuration conf)
        {
            this.conf = conf;
            directory = conf.IndexDirectory;
            Directory.CreateDirectory(directory);
            if (File.Exists(LockFile))
                throw Locked();
            dataAccess = new XmlDataAccess(conf);
            documents = new DocumentStore(directory, dataAccess.XmlLocationTable, dataAccess.XmlContentTable, dataAccess.XmlSecurityGroupTable);
            sources = new SourceStore(directory);
            state = State.Load(directory);
        }

        private string LockFile
        {
            get { return Path.Combine(directory, LockFileName); }
        }

        private IndexLockedException Locked()
        {
            return new IndexLockedException("The index in " + directory + " is locked: another program or page is changing it.");
        }

        /// <summary>
        /// Takes the lock before the first change, and reads the index again as the last writer
        /// left it.
        /// </summary>
        private void Lock()
        {
            CheckOpen();
            lock (sync)
            {
                if (locked)
                    return;
                try
                {
                    new FileStream(LockFile, FileMode.CreateNew).Close();
                }
                catch (IOException) when (File.Exists(LockFile))
                {
                    throw Locked();
                }
                locked = true;
                dataAccess.Open();
                documents.Load();
                sources.Load();
                state = State.Load(directory);
            }
        }

        public Configuration Configuration
        {
            get { return conf; }
        }

        public XmlDataAccess DataAccess
        {
            get { return dataAccess; }
        }

        public bool IsClosed
        {
            get { return closed; }
        }

        /// <summary>
        /// Saves what changed and releases the lock; closing again does nothing.
        /// </summary>
        public void Close()
        {
            lock (sync)
            {
                if (closed)
                    return;
                if (locked && Directory.Exists(directory))
                    Unlock();
                closed = true;
            }
        }

        private void Unlock()
        {
            SaveDocuments();
            File.Delete(LockFile);
            locked = false;
        }

        /// <summary>
        /// Removes the lock file that a DocumentIndex left behind when its program ended without
        /// closing it.
        /// </summary>
        public static void UnlockIndexDirectory(string dir)
        {
            File.Delete(Path.Combine(dir, LockFileName));
        }

        private void CheckOpen()
        {
            if (closed)
                throw new InvalidOperationException("The index is closed.");
        }

        private void SaveDocuments()
        {
            if (!documentsChanged)
                return;
            documents.Save();
            state.ChangedSinceBuild = true;
            state.Save(directory);
            documentsChanged = false;
        }

        private void DocumentsChanged()
        {
            documentsChanged = true;
            SaveDocuments();
        }

        public State GetState()
        {
            lock (sync)
            {
                state.NumberOfDocuments = documents.Records.Count;
                return state;
            }
        }

        #region Progress and control

        public bool Cancelled
        {
            get { return cancelled; }
        }

        /// <summary>
        /// Makes the running import or build return early; the next one runs to its end.
        /// </summary>
        public void Cancel()
        {
            cancelled = true;
        }

        public bool IsPaused
        {
            get { return paused; }
        }

        public void Pause()
        {
            paused = true;
        }

        public void Resume()
        {
            paused = false;
        }

        /// <summary>
        /// The number of documents imported by this DocumentIndex so far.
        /// </summary>
        public int ItemsImported
        {
            get { return itemsImported; }
        }

        /// <summary>
        /// The number of documents the running import knows of so far.
        /// </summary>
        public int ItemsToImportTotal
        {
            get { return itemsToImportTotal; }
        }

        public string CurrentAddingDocumentUrl
        {
            get { return currentAddingDocumentUrl; }
        }

        public int PercentItemsDeleted
        {
            get { return percentItemsDeleted; }
        }

        /// <summary>
        /// 0 to 100 while the searchable index is built; at 100 it is being saved.
        /// </summary>
        public int OptimizeProgress
        {
            get { return optimizeProgress; }
        }

        /// <summary>
        /// The number of word occurrences indexed by the running build.
        /// </summary>
        public int OccurrenceCount
        {
            get { return occurrenceCount; }
        }

        /// <summary>
        /// Waits while the import is paused; true when it is to stop.
        /// </summary>
        internal bool ShouldStop()
        {
            while (paused && !cancelled)
                Thread.Sleep(100);
            return cancelled;
        }

        internal void ReportProgress(int total, string currentUrl)
        {
            itemsToImportTotal = total;
            currentAddingDocumentUrl = currentUrl;
        }

        internal void OnReaderException(Uri uri, Exception exception)
        {
            Log.WriteLogEntry("Import", "Cannot read " + uri + ": " + exception.Message, conf);
            ReaderExceptionOccurredEventHandler handler = ReaderExceptionOccurred;
            if (handler != null)
                handler(this, new ReaderExceptionOccurredEventArgs(uri, exception));
        }

        #endregion

        #region Documents

        public ArrayList GetIndexedDocuments()
        {
            lock (sync)
            {
                ArrayList list = new ArrayList();
                foreach (DocumentRecord record in documents.Records)
                    list.Add(new Document(record, conf));
                return list;
            }
        }

        public Document GetDocument(Uri uri)
        {
            lock (sync)
            {
                DocumentRecord record = documents.Find(uri.AbsoluteUri);
                return record == null ? null : new Document(record, conf);
            }
        }

        /// <summary>
        /// Reads the document's address and stores what it holds, as a document of no source.
        /// An address that cannot be read is reported and stored without text.
        /// </summary>
        public void AddDocument(Document document)
        {
            Lock();
            DocumentRecord record = document.DocumentRecord;
            if (record.Uri.Scheme == Uri.UriSchemeHttp || record.Uri.Scheme == Uri.UriSchemeHttps)
            {
                try
                {
                    WebsiteReader.ReadPage(record, conf);
                }
                catch (Exception e)
                {
                    OnReaderException(record.Uri, e);
                }
            }
            record.SourceID = 0;
            Store(record, null, null);
            SaveDocuments();
        }

        public void RemoveDocument(string absoluteUri)
        {
            Lock();
            lock (sync)
            {
                if (documents.Remove(absoluteUri))
                    DocumentsChanged();
            }
        }

        public void RemoveDocument(Document document)
        {
            RemoveDocument(document.Uri.AbsoluteUri);
        }

        /// <summary>
        /// Saves the document's location, content categories and don't-index mark.
        /// </summary>
        public void UpdateDocumentCategories(Document document)
        {
            Lock();
            lock (sync)
            {
                DocumentRecord stored = documents.Find(document.Uri.AbsoluteUri);
                if (stored == null)
                    return;
                stored.LocationCategory = document.LocationCategory ?? LocationCategoryRecord.CreateDefaultLocationCategoryRecord();
                stored.DontIndex = document.DontIndex;
                if (stored != document.DocumentRecord)
                {
                    stored.ContentCategories.Clear();
                    stored.ContentCategories.AddRange(document.ContentCategories);
                }
                DocumentsChanged();
            }
        }

        public void UpdateDocumentSecurityGroups(Document document)
        {
            Lock();
            lock (sync)
            {
                DocumentRecord stored = documents.Find(document.Uri.AbsoluteUri);
                if (stored == null)
                    return;
                if (stored != document.DocumentRecord)
                {
                    stored.SecurityGroups.Clear();
                    stored.SecurityGroups.AddRange(document.SecurityGroups);
                }
                DocumentsChanged();
            }
        }

        /// <summary>
        /// Stores an imported document: a new one gets its location and security group by root and
        /// the default content category, one already known keeps its categories. Returns the
        /// stored record.
        /// </summary>
        private DocumentRecord Store(DocumentRecord record, ArrayList links, ArrayList added)
        {
            lock (sync)
            {
                DocumentRecord known = documents.Find(record.Uri.AbsoluteUri);
                if (known != null)
                {
                    record.LocationCategory = known.LocationCategory;
                    record.DontIndex = known.DontIndex;
                    record.ContentCategories.AddRange(known.ContentCategories);
                    record.SecurityGroups.AddRange(known.SecurityGroups);
                }
                if (record.LocationCategory == null)
                    record.LocationCategory = dataAccess.XmlLocationTable.File.Copy(dataAccess.XmlLocationTable.File.FindByRoot(record.Uri.AbsoluteUri));
                if (record.ContentCategories.Count == 0)
                    record.ContentCategories.Add(dataAccess.XmlContentTable.File.Copy(dataAccess.XmlContentTable.File.Find(1)));
                if (record.SecurityGroups.Count == 0)
                    record.SecurityGroups.Add(dataAccess.XmlSecurityGroupTable.File.Copy(dataAccess.XmlSecurityGroupTable.File.FindByRoot(record.Uri.AbsoluteUri)));
                record.LastDateIndexed = DateTime.Now;
                documents.Put(record);
                documentsChanged = true;
                itemsImported++;
            }
            Document document = new Document(record, conf);
            if (added != null)
                added.Add(document);
            if (links != null)
                conf.CentralEventDispatcher.RaiseAction(ActionName.AfterMakingPaperToIndex, new object[] { document, links });
            return record;
        }

        #endregion

        #region Sources and importing

        public ArrayList GetIndexableSourceRecords()
        {
            lock (sync)
            {
                return new ArrayList(sources.Records);
            }
        }

        /// <summary>
        /// Saves the source over the one with its ID; an unknown ID makes a new source.
        /// </summary>
        public void UpdateIndexableSourceRecord(IndexableSourceRecord record)
        {
            Lock();
            lock (sync)
            {
                sources.Put(record);
            }
        }

        private List<DocumentRecord> DocumentsOf(IndexableSourceRecord record)
        {
            if (record.Location == AllIndexableSourceRecords.AllLocation)
                return new List<DocumentRecord>(documents.Records);
            if (record is UnassignedDocuments)
                return documents.Records.FindAll(d => sources.Find(d.SourceID) == null);
            IndexableSourceRecord stored = FindSource(record);
            return stored == null ? new List<DocumentRecord>() : documents.Records.FindAll(d => d.SourceID == stored.ID);
        }

        private IndexableSourceRecord FindSource(IndexableSourceRecord record)
        {
            if (record.ID > 0)
                return sources.Find(record.ID);
            return sources.Records.Find(s => s.SameSourceAs(record));
        }

        public ArrayList GetDocumentsFromIndexableSource(IndexableSourceRecord record)
        {
            lock (sync)
            {
                ArrayList list = new ArrayList();
                foreach (DocumentRecord d in DocumentsOf(record))
                    list.Add(new Document(d, conf));
                return list;
            }
        }

        /// <summary>
        /// No record (the admin's import page passes null when its list has no selection) counts 0.
        /// </summary>
        public int GetNumberOfDocumentsFromIndexableSource(IndexableSourceRecord record)
        {
            lock (sync)
            {
                return record == null ? 0 : DocumentsOf(record).Count;
            }
        }

        /// <summary>
        /// Removes the source and its documents; AllIndexableSourceRecords removes every source
        /// and document, UnassignedDocuments the documents of no source.
        /// </summary>
        public void RemoveSource(IndexableSourceRecord record)
        {
            Lock();
            percentItemsDeleted = 0;
            List<DocumentRecord> doomed;
            lock (sync)
            {
                doomed = DocumentsOf(record);
            }
            for (int i = 0; i < doomed.Count; i++)
            {
                lock (sync)
                {
                    documents.Remove(doomed[i].Uri.AbsoluteUri);
                    documentsChanged = true;
                }
                percentItemsDeleted = (i + 1) * 100 / doomed.Count;
            }
            lock (sync)
            {
                if (record.Location == AllIndexableSourceRecords.AllLocation)
                {
                    foreach (IndexableSourceRecord s in sources.Records.ToArray())
                        sources.Remove(s.ID);
                }
                else if (!(record is UnassignedDocuments))
                {
                    IndexableSourceRecord stored = FindSource(record);
                    if (stored != null)
                        sources.Remove(stored.ID);
                }
                SaveDocuments();
            }
            percentItemsDeleted = 100;
        }

        /// <summary>
        /// Imports the documents of the source, saving the source with the index first (in place
        /// of a saved one that reads the same source). Returns the documents imported.
        /// AllIndexableSourceRecords imports every saved source, UnassignedDocuments reads the
        /// documents of no source again.
        /// </summary>
        public ArrayList Import(IndexableSourceRecord record)
        {
            Lock();
            cancelled = false;
            ArrayList added = new ArrayList();
            if (record.Location == AllIndexableSourceRecords.AllLocation)
            {
                foreach (IndexableSourceRecord source in GetIndexableSourceRecords())
                {
                    if (cancelled)
                        break;
                    added.AddRange(Import(source));
                }
                return added;
            }
            if (record is UnassignedDocuments)
            {
                foreach (Document document in GetDocumentsFromIndexableSource(record))
                {
                    if (ShouldStop())
                        break;
                    AddDocument(new Document(document.Uri.AbsoluteUri, conf));
                    added.Add(GetDocument(document.Uri));
                }
                return added;
            }
            IndexableSourceRecordFactory.CheckLocation(record);
            lock (sync)
            {
                IndexableSourceRecord stored = FindSource(record);
                if (stored != null)
                    record.ID = stored.ID;
                sources.Put(record);
            }
            Log.WriteLogEntry("Import", "Importing " + record, conf);
            CentralEventDispatcher dispatcher = conf.CentralEventDispatcher;
            dispatcher.Load();
            try
            {
                SourceReader.Create(record, this).Read(delegate(DocumentRecord document, ArrayList links)
                {
                    document.SourceID = record.ID;
                    dispatcher.RaiseNeedObject();
                    Store(document, links, added);
                    return !ShouldStop();
                });
            }
            catch (ReaderException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ZallavioFatalException("The import of " + record + " failed: " + e.Message, e);
            }
            finally
            {
                dispatcher.Unload();
                lock (sync)
                {
                    SaveDocuments();
                }
                currentAddingDocumentUrl = "";
            }
            return added;
        }

        /// <summary>
        /// Crawls the website as a new source, or again as the saved source with that address.
        /// </summary>
        public ArrayList ImportWebsite(string url)
        {
            return Import(new WebsiteBasedIndexableSourceRecord(url));
        }

        /// <summary>
        /// Imports every saved source again; a source that cannot be read is reported and skipped.
        /// </summary>
        public void ReimportIndexableSources()
        {
            cancelled = false;
            foreach (IndexableSourceRecord source in GetIndexableSourceRecords())
            {
                if (cancelled)
                    break;
                try
                {
                    Import(source);
                }
                catch (ReaderException e)
                {
                    OnReaderException(new Uri(Uri.IsWellFormedUriString(source.Location, UriKind.Absolute) ? source.Location : IndexableSourceUri.Create(source.ID, "").AbsoluteUri), e);
                }
            }
        }

        /// <summary>
        /// Fills the first table of target with up to maxRows documents (Uri, Title, Text) that
        /// importing the source would give, without importing them. Rows are added through
        /// invoker when one is given.
        /// </summary>
        public void GetImportSample(IndexableSourceRecord record, DataSet target, int maxRows, LinkBasedImportSampler.InvokeMethod invoker)
        {
            CheckOpen();
            IndexableSourceRecordFactory.CheckLocation(record);
            LinkBasedImportSampler.Sample(SourceReader.Create(record, this), target, maxRows, invoker, this);
        }

        internal void OnSampleColumnsFinalized()
        {
            EventHandler handler = ImportSampleDataTableColumnsFinalized;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #region Building the searchable index

        /// <summary>
        /// Builds the searchable index from the documents (leaving out those marked don't-index)
        /// into a new slice file, lists it in the manifest, deletes the older slices and releases
        /// the lock. A cancelled build leaves the last index as it was.
        /// </summary>
        public void Optimize()
        {
            Lock();
            cancelled = false;
            optimizeProgress = 0;
            occurrenceCount = 0;
            List<DocumentRecord> records;
            lock (sync)
            {
                records = new List<DocumentRecord>(documents.Records);
            }
            Slice slice = new Slice();
            for (int i = 0; i < records.Count; i++)
            {
                if (cancelled)
                    return;
                DocumentRecord d = records[i];
                if (!d.DontIndex)
                    occurrenceCount += slice.Add(new SliceDocument { Uri = d.Uri.AbsoluteUri, Title = d.Title, Description = d.Description, Text = d.Text });
                optimizeProgress = (i + 1) * 100 / records.Count;
            }
            optimizeProgress = 100;
            lock (sync)
            {
                string name = state.NextSlice + Slice.Extension;
                state.NextSlice++;
                state.Save(directory);
                slice.Write(Path.Combine(directory, name));
                string manifest = Path.Combine(directory, Slice.ManifestName);
                File.WriteAllText(manifest + ".new", name + Environment.NewLine);
                File.Copy(manifest + ".new", manifest, true);
                File.Delete(manifest + ".new");
                foreach (string file in Directory.GetFiles(directory, "*" + Slice.Extension))
                {
                    int number;
                    if (Path.GetFileName(file) != name && int.TryParse(Path.GetFileNameWithoutExtension(file), out number))
                        File.Delete(file);
                }
                state.LastIndexBuildDate = DateTime.Now;
                state.ValidForSearching = true;
                state.NumberOfDocuments = records.Count;
                state.ChangedSinceBuild = false;
                state.Save(directory);
                Log.WriteLogEntry("Optimize", "Built " + name + " from " + records.Count + " documents", conf);
                Unlock();
            }
        }

        /// <summary>
        /// Deletes the documents, sources and searchable index; with configToo the settings and
        /// categories go too. The index stays open.
        /// </summary>
        public void DeleteIndex(bool configToo)
        {
            Lock();
            lock (sync)
            {
                documents.Clear();
                foreach (IndexableSourceRecord s in sources.Records.ToArray())
                    sources.Remove(s.ID);
                foreach (string file in Directory.GetFiles(directory))
                {
                    string name = Path.GetFileName(file);
                    int number;
                    bool config = name == ConfigurationManager.SettingsFileName || name == "ContentCategories.xml" || name == "LocationCategories.xml" || name == "SecurityGroups.xml";
                    if (name == Slice.ManifestName || name == DocumentStore.FileName || name == SourceStore.FileName || name == State.FileName
                        || (name.EndsWith(Slice.Extension) && int.TryParse(Path.GetFileNameWithoutExtension(name), out number))
                        || (configToo && config))
                        File.Delete(file);
                }
                int nextSlice = state.NextSlice;
                state.LastIndexBuildDate = DateTime.MinValue;
                state.ValidForSearching = false;
                state.ChangedSinceBuild = false;
                state.NextSlice = nextSlice;
                state.Save(directory);
                documentsChanged = false;
                if (configToo)
                    dataAccess.Open();
            }
        }

        #endregion

        #region Categories

        public LocationCategoryRecord[] GetLocationCategoryRecords()
        {
            return (LocationCategoryRecord[])dataAccess.GetLocationCategories().ToArray(typeof(LocationCategoryRecord));
        }

        public ContentCategoryRecord[] GetContentCategoryRecords()
        {
            return (ContentCategoryRecord[])dataAccess.GetContentCategories().ToArray(typeof(ContentCategoryRecord));
        }

        public SecurityGroupRecordList GetSecurityGroupRecords()
        {
            return dataAccess.GetSecurityGroups();
        }

        public SecurityGroupRecord GetSecurityGroupRecord(string name)
        {
            return dataAccess.GetSecurityGroupRecord(name);
        }

        public void AddLocation(LocationCategoryRecord record)
        {
            dataAccess.AddLocation(record);
        }

        public void AddContent(ContentCategoryRecord record)
        {
            dataAccess.AddContent(record);
        }

        public void AddSecurityGroup(SecurityGroupRecord record)
        {
            dataAccess.AddSecurityGroup(record);
        }

        public bool IsLocationUsed(string name)
        {
            lock (sync)
            {
                return documents.Records.Exists(d => d.LocationCategory != null && d.LocationCategory.Name == name);
            }
        }

        public bool IsContentUsed(string name)
        {
            lock (sync)
            {
                return documents.Records.Exists(d => Contains(d.ContentCategories, name));
            }
        }

        public bool IsSecurityGroupUsed(string name)
        {
            lock (sync)
            {
                return documents.Records.Exists(d => Contains(d.SecurityGroups, name));
            }
        }

        private static bool Contains(ArrayList categories, string name)
        {
            foreach (object category in categories)
            {
                if (category.ToString() == name)
                    return true;
            }
            return false;
        }

        private static void RemoveNamed(ArrayList categories, string name)
        {
            for (int i = categories.Count - 1; i >= 0; i--)
            {
                if (categories[i].ToString() == name)
                    categories.RemoveAt(i);
            }
        }

        public void RemoveLocation(string name)
        {
            RemoveLocation(name, false);
        }

        /// <summary>
        /// Removes the location; its documents are removed too when removeDocuments is set, and
        /// else move to the default location.
        /// </summary>
        public void RemoveLocation(string name, bool removeDocuments)
        {
            Lock();
            lock (sync)
            {
                foreach (DocumentRecord d in documents.Records.FindAll(d => d.LocationCategory != null && d.LocationCategory.Name == name))
                {
                    if (removeDocuments)
                        documents.Remove(d.Uri.AbsoluteUri);
                    else
                        d.LocationCategory = LocationCategoryRecord.CreateDefaultLocationCategoryRecord();
                    documentsChanged = true;
                }
                dataAccess.RemoveLocation(name);
                SaveDocuments();
            }
        }

        public void RemoveContent(string name)
        {
            RemoveContent(name, false);
        }

        /// <summary>
        /// Removes the content category; its documents are removed too when removeDocuments is
        /// set, and else only lose the category.
        /// </summary>
        public void RemoveContent(string name, bool removeDocuments)
        {
            RemoveCategory(name, removeDocuments, d => d.ContentCategories, dataAccess.RemoveContent);
        }

        /// <summary>
        /// Removes a content category or security group (the documents' list of them, and the
        /// call that removes the record) from the documents, or the documents with it.
        /// </summary>
        private void RemoveCategory(string name, bool removeDocuments, Func<DocumentRecord, ArrayList> categories, Action<string> removeRecord)
        {
            Lock();
            lock (sync)
            {
                foreach (DocumentRecord d in documents.Records.FindAll(d => Contains(categories(d), name)))
                {
                    if (removeDocuments)
                        documents.Remove(d.Uri.AbsoluteUri);
                    else
                        RemoveNamed(categories(d), name);
                    documentsChanged = true;
                }
                removeRecord(name);
                SaveDocuments();
            }
        }

        public void RemoveSecurityGroup(string name)
        {
            RemoveSecurityGroup(name, false);
        }

        /// <summary>
        /// Removes the security group; its documents are removed too when removeDocuments is set,
        /// and else only lose the group.
        /// </summary>
        public void RemoveSecurityGroup(string name, bool removeDocuments)
        {
            RemoveCategory(name, removeDocuments, d => d.SecurityGroups, dataAccess.RemoveSecurityGroup);
        }

        /// <summary>
        /// Gives documents the location with the longest root their address starts with; with
        /// onlyUnassigned, only those still at the default location.
        /// </summary>
        public void AutoAssignDocumentLocation(bool onlyUnassigned)
        {
            Lock();
            lock (sync)
            {
                RecordFile<LocationCategoryRecord> locations = dataAccess.XmlLocationTable.File;
                foreach (DocumentRecord d in documents.Records)
                {
                    if (onlyUnassigned && d.LocationCategory != null && d.LocationCategory.ID != 1)
                        continue;
                    d.LocationCategory = locations.Copy(locations.FindByRoot(d.Uri.AbsoluteUri));
                    documentsChanged = true;
                }
                SaveDocuments();
            }
        }

        /// <summary>
        /// Gives documents the security group with the longest root their address starts with;
        /// with onlyUnassigned, only those in no group but the default.
        /// </summary>
        public void AutoAssignDocumentSecurityGroup(bool onlyUnassigned)
        {
            Lock();
            lock (sync)
            {
                RecordFile<SecurityGroupRecord> groups = dataAccess.XmlSecurityGroupTable.File;
                foreach (DocumentRecord d in documents.Records)
                {
                    if (onlyUnassigned && d.SecurityGroups.Count > 0 && !(d.SecurityGroups.Count == 1 && ((SecurityGroupRecord)d.SecurityGroups[0]).ID == 1))
                        continue;
                    d.SecurityGroups.Clear();
                    d.SecurityGroups.Add(groups.Copy(groups.FindByRoot(d.Uri.AbsoluteUri)));
                    documentsChanged = true;
                }
                SaveDocuments();
            }
        }

        /// <summary>
        /// Lets the plug-in assign content categories: it gets the AutoAssignContent action for
        /// each document (with onlyUnassigned, those in no category but the default).
        /// </summary>
        public void AutoAssignDocumentContent(bool onlyUnassigned)
        {
            Lock();
            CentralEventDispatcher dispatcher = conf.CentralEventDispatcher;
            dispatcher.Load();
            try
            {
                lock (sync)
                {
                    foreach (DocumentRecord d in documents.Records)
                    {
                        if (onlyUnassigned && d.ContentCategories.Count > 0 && !(d.ContentCategories.Count == 1 && ((ContentCategoryRecord)d.ContentCategories[0]).ID == 1))
                            continue;
                        dispatcher.RaiseAction(ActionName.AutoAssignContent, new Document(d, conf));
                        documentsChanged = true;
                    }
                    SaveDocuments();
                }
            }
            finally
            {
                dispatcher.Unload();
            }
        }

        #endregion
    }
}
