/*
 * Wraps one on-disk search index for a desktop design tool. It loads the configuration from the
 * index directory, owns a DocumentIndex, and offers document listing, editing of categories and
 * security groups, importing and deleting sources, optimizing, publishing and resource extraction.
 * Long operations run as thread-pool work items, while a separate polling thread reports progress
 * through caller delegates until a shared ended flag is set. Most writes close the DocumentIndex,
 * create a fresh one through CreateDocumentIndex, which rewires its events, and raise
 * DocumentListInvalidated so views reload. Each GetDocs call uses a short-lived SearcherIO, held
 * in a field so CancelGetDocs can reach it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zallavio.SearchEngine.Index;
using System.Data;
using Zallavio.SearchEngine.Search;
using System.IO;
using System.Collections;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Utils;
using Zallavio.SearchEngine.Documents;
using System.Threading;
using Zallavio.SearchEngine.Web.Design.IMT2.Content.Publish;
using Zallavio.SearchEngine.Index.IndexableSources;
using System.Reflection;
using System.Net;
using System.Windows.Forms;

namespace Zallavio.SearchEngine.Web.Design.IMT2
{
    /// <summary>
    /// Holds one live DocumentIndex at a time, and each reopen replaces the field. Code that first
    /// copies m_DocumentIndex into a local, as GetDocumentsLocationsContents and ReassignCategories
    /// do, keeps using the instance it started with.
    /// </summary>
    public class IndexModel
    {
        /// <summary>
        /// Set true by ExecuteListInvalidated and set false whenever GetDocs starts or
        /// PopulateDocumentsTable completes, so a view can read DocumentListInvalid to learn
        /// whether its rows are stale.
        /// </summary>
        private bool m_DocumentListInvalid = false;
        public bool DocumentListInvalid
        {
            get { return m_DocumentListInvalid; }
        }
        /// <summary>
        /// Loaded from the index directory in the constructor and replaced only by
        /// ApplyConfiguration. It is passed to every DocumentIndex, SearcherIO, SearchAgent and
        /// Document this class creates.
        /// </summary>
        private Configuration m_Config;
        public Configuration Configuration
        {
            get
            {
                return m_Config;
            }
        }
        
        /// <summary>
        /// Replaced after most write operations. Its event handlers are attached in
        /// CreateDocumentIndex, so assigning this field anywhere else would leave the two forwarded
        /// events unsubscribed.
        /// </summary>
        private DocumentIndex m_DocumentIndex;
        /// <summary>
        /// Created once in the constructor. Search and GetDocumentText2 build fresh agents from the
        /// current Configuration and do not use this one.
        /// </summary>
        private SearchAgent m_SearchAgent;
        /// <summary>
        /// Holds the searcher of the GetDocs call in progress so CancelGetDocs, called from another
        /// thread, can stop it. After the call ends the field still refers to the closed searcher.
        /// </summary>
        private SearcherIO m_SearcherIO;

        /// <summary>
        /// Shared by Import's worker, its progress thread and CancelImport. The progress loop keeps
        /// running until this becomes true.
        /// </summary>
        private bool m_ImportEnded = false;
        /// <summary>
        /// Reset at the start of each GetDocs and set by CancelGetDocs. GetDocs and
        /// PopulateDocumentsTable both check it and return an empty result when it is set.
        /// </summary>
        internal bool m_GetDocsCancelled = false;

        public event EventHandler ImportFinished;
        public event EventHandler ImportWebsiteStartURLCannotBeRead;

        /// <summary>
        /// The message callback from the latest Import, reused by CancelImport to report a
        /// cancellation. It stays null until Import has run at least once.
        /// </summary>
        private MessageDelegate m_MessageMethod;

        /// <summary>
        /// Multicast delegate that Import's worker calls with per-source reader, fatal and
        /// index-limit failures. It is changed only through the add and remove methods below.
        /// </summary>
        private ReaderExceptionDelegate m_ReaderExceptionListeners;

        /// <summary>
        /// Target root for ExtractResourceArchive. It is kept apart from
        /// Configuration.IndexDirectory, which ApplyConfiguration can change.
        /// </summary>
        private string m_IndexDir;

        /// <summary>
        /// Listeners added here run on the thread-pool thread of Import's worker, not on the
        /// caller's thread.
        /// </summary>
        internal void AddReaderExceptionListener(ReaderExceptionDelegate value)
        {
            m_ReaderExceptionListeners += value;
        }

        internal void RemoveReaderExceptionListener(ReaderExceptionDelegate value)
        {
            m_ReaderExceptionListeners -= value;
        }

        /// <summary>
        /// Called when there is a problem parsing a file 
        /// </summary>
        public event ReaderExceptionOccurredEventHandler ReaderExceptionOccurred;

        /// <summary>
        /// Loads the stored configuration for indexDir, reads the system proxy the first time, then
        /// opens the document index and a search agent. The order matters because both of them read
        /// m_Config.
        /// </summary>
        public IndexModel(string indexDir)
        {
            m_IndexDir = indexDir;
            m_Config = new Configuration();

            ConfigurationManager configMgr = new ConfigurationManager(indexDir);
            configMgr.RetrieveConfiguration(m_Config);

            if (!m_Config.WebProxySet)
            {
                // first time this instance of tool is run, read proxy settings from IE.
                //
                // call a random web site to cause proxy to be read from IE
                HttpWebRequest myWebRequest = (HttpWebRequest)WebRequest.Create("http://www.microsoft.com");    
                m_Config.WebProxy = myWebRequest.Proxy;
                // BeginGetResponse is given no callback and no state, so whatever response or
                // error comes back is ignored; only the Proxy value read above is kept.
                ThreadPool.QueueUserWorkItem(delegate(object state)
                    {
                        myWebRequest.BeginGetResponse(null, null); // try to establish the webrequest from its own thread to get around being on STA thread of windows.form
                    });
            } 
            
            // CreateDocumentIndex needs m_Config to be filled in first, because the new index is
            // built from it.
            CreateDocumentIndex();

            m_SearchAgent = new SearchAgent("Index.cgi", m_Config);

        }
 
        /// <summary>
        /// Use this method to discover if an index was built 
        /// with a previous version, currently it only 
        /// checks back one major version so this does not guarantee
        /// that the index is up to date, it just makes sure it doesn't 
        /// have upgraded already.
        /// </summary>
        /// <param name="indexDir"></param>
        /// <returns></returns>
        public static bool CheckIndexVersion(string indexDir)
        {
            return Zallavio.SearchEngine.DataAccess.IndexConvertor.IsIndexFormatCurrent(indexDir);
        }

        /// <summary>
        /// Builds two maps keyed by name. Element 0 maps each location category to the absolute
        /// URIs of its documents, and element 1 does the same for content categories. A document is
        /// listed once under its location and once under each of its content categories. Categories
        /// that DataAccess knows but that have no documents are then added with empty lists, so
        /// every category has a key. Example: document A in location X with contents P and Q gives
        /// {X:[A]} and {P:[A], Q:[A]}.
        /// </summary>
        public System.Collections.Hashtable[] GetDocumentsLocationsContents()
        {
            System.Collections.Hashtable[] hts = new Hashtable[2];
            Hashtable docs2Locations = new Hashtable();
            Hashtable docs2Contents = new Hashtable();

            // Local copy so the whole method reads one index, even if another thread reopens
            // m_DocumentIndex meanwhile.
            DocumentIndex DocIndex = m_DocumentIndex;
            foreach (Document doc in DocIndex.GetIndexedDocuments())
            {
                string loc = doc.LocationCategory.Name;
                // Hashtable returns null for a missing key, so null here means this is the first
                // document seen for the location. Once a list is added it is never null.
                if (docs2Locations[loc] == null)
                {
                    ArrayList arr = new ArrayList();
                    arr.Add(doc.Uri.AbsoluteUri);

                    docs2Locations.Add(doc.LocationCategory.Name, arr);
                }
                else
                {
                    ((ArrayList)docs2Locations[loc]).Add(doc.Uri.AbsoluteUri);
                }

                for (int i = 0; i < doc.ContentCategories.Count; i++)
                {
                    string c = ((ContentCategoryRecord)doc.ContentCategories[i]).Name;
                    // Same first-seen test per content category. A document with no content
                    // categories adds nothing to this map.
                    if (docs2Contents[c] == null)
                    {
                        ArrayList arr = new ArrayList();
                        arr.Add(doc.Uri.AbsoluteUri);
                        docs2Contents.Add(c, arr);
                    }
                    else
                    {
                        ((ArrayList)docs2Contents[c]).Add(doc.Uri.AbsoluteUri);
                    }
                }
            }

            // add any new locations where no docs exist use it
            foreach (LocationCategoryRecord loc in DocIndex.DataAccess.GetLocationCategories())
            {
                if (docs2Locations[loc.Name] == null)
                {
                    docs2Locations.Add(loc.Name, new ArrayList());
                }
            } 
            
            // add any new content where no docs exist use it
            foreach (ContentCategoryRecord content in DocIndex.DataAccess.GetContentCategories())
            {
                if (docs2Contents[content.Name] == null)
                {
                    docs2Contents.Add(content.Name, new ArrayList());
                }
            } 
            // Callers read the result by position: 0 holds locations and 1 holds contents.
            hts[0] = docs2Locations;
            hts[1] = docs2Contents;
            return hts;
        }

        /// <summary>
        /// Every replacement of m_DocumentIndex goes through here so both events of the new index
        /// are forwarded. The old instance is not unsubscribed; the callers in this class close it
        /// before calling, except the constructor, which has none.
        /// </summary>
        private void CreateDocumentIndex()
        {
            m_DocumentIndex = new DocumentIndex(m_Config);
            m_DocumentIndex.ReaderExceptionOccurred +=new ReaderExceptionOccurredEventHandler(m_DocumentIndex_ReaderExceptionOccurred);
            m_DocumentIndex.ImportSampleDataTableColumnsFinalized += new EventHandler(m_DocumentIndex_ImportSampleDataTableColumnsFinalized);
        }

        public event EventHandler ImportSampleDataTableColumnsFinalized;
        /// <summary>
        /// Re-raises the index's event with this model as the sender.
        /// </summary>
        private void m_DocumentIndex_ImportSampleDataTableColumnsFinalized(object sender, EventArgs e)
        {
            if (ImportSampleDataTableColumnsFinalized != null)
                ImportSampleDataTableColumnsFinalized(this, e);
        }

        /// <summary>
        /// Returns the index's source records with an UnassignedDocuments entry inserted at
        /// position 0, so that entry is always first in the list.
        /// </summary>
        public ArrayList GetIndexedSources()
        {
            ArrayList sources = m_DocumentIndex.GetIndexableSourceRecords();
            // add unassigned document source so user can see orphaned
            // documents, from sources that were later removed, or all docs
            // if they are using PHP and ASP.
            sources.Insert(0,new UnassignedDocuments());
            return sources;
        }

        /// <summary>
        /// Only the current DocumentIndex is closed; polling threads and work items already started
        /// are not stopped.
        /// </summary>
        public void Close()
        {
            if (m_DocumentIndex != null)
            {
                m_DocumentIndex.Close();
            }
        }

        /// <summary>
        /// Starts a delete and returns at once. A polling thread reports PercentItemsDeleted scaled
        /// by 0.9 every 100 ms. A pool work item removes the record, or every indexable source in
        /// turn for the #ASP/PHP marker, then closes and recreates the index and raises
        /// DocumentListInvalidated. Example: 50 percent deleted is shown as 45, and 100 is sent
        /// only after removal ends. Errors are reported through message and are not rethrown.
        /// </summary>
        public void DeleteSource(IndexableSourceRecord record, UpdateProgressDelegate updateProgress, MessageDelegate message)
        {
            // Captured by both delegates. The worker sets it as its last step on both the success
            // and the error path, which ends the polling loop.
            bool deleteEnded = false;

            Thread updateDeleteProgressThread = new Thread(delegate()
            {
                while (!deleteEnded)
                {
                    if (m_DocumentIndex != null)
                       updateProgress( (int)(m_DocumentIndex.PercentItemsDeleted * 0.9),-1,"");
                    if (!deleteEnded) Thread.Sleep(100);
                }
                // A percent of -1 after the loop tells the caller that progress reporting has
                // ended.
                updateProgress(-1,-1,"");
            });
            updateDeleteProgressThread.Start(); 

            ThreadPool.QueueUserWorkItem(delegate(object state)
                {
                    ArrayList docs = new ArrayList();
                    string msg = "";
                    string urlActuallyNotImported = "";
                    try
                    {
                        // The #ASP/PHP marker means remove every registered source.
                        // urlActuallyNotImported keeps the location currently being removed so an
                        // error message can name it.
                        if (record.Location == "#ASP/PHP")
                        {
                            foreach (IndexableSourceRecord s in m_DocumentIndex.GetIndexableSourceRecords())
                            {
                                urlActuallyNotImported = s.Location;
                                m_DocumentIndex.RemoveSource(s);
                            }
                        }
                        else
                        {
                            m_DocumentIndex.RemoveSource(record);
                        }

                        message("Finishing delete...");
                        // The index is closed and recreated after the removals. The 100 percent
                        // call comes before the reopen, so the bar can fill while the new index is
                        // still opening.
                        m_DocumentIndex.Close();
                        updateProgress(100,-1,"");
                        CreateDocumentIndex();
                        ExecuteListInvalidated();
                        message("Delete finished");
                    }
                    catch (Exception exc)
                    {
                        // Picks the error text. A normal delete names its own location, an
                        // #ASP/PHP delete names the source that failed, and the generic text is
                        // used when the #ASP/PHP branch failed before any source was tried.
                        if (record.Location != "#ASP/PHP")
                        {
                            msg = "Error deleting source '" + record.Location + "', " + exc.Message;
                        }else if (urlActuallyNotImported != "")
                        {
                            msg =
                                "Error deleting source '" + urlActuallyNotImported + "', " + exc.Message;
                        }else
                        {
                            msg = "Error deleting Unassigned Documents, " + exc.Message;
                        }
                        message(msg);  
                    }
                    // Placed after the try and catch so the polling thread stops whether the
                    // delete succeeded or failed.
                    deleteEnded = true;
                });                      
        }

        /// <summary>
        /// Counts through the index directly, without opening a SearcherIO.
        /// </summary>
        public int GetNumberOfDocumentsInSource(IndexableSourceRecord record)
        {
            return m_DocumentIndex.GetNumberOfDocumentsFromIndexableSource(record);
        }

        /// <summary>
        /// The source view shows both the category columns and the group column.
        /// </summary>
        internal DataTable GetDocumentsTable(IndexableSourceRecord source, int from, int to, string filter, bool getCount, out int totalCount)
        {
            ArrayList myDocs = GetDocs(from, to, source, filter, getCount, out totalCount);

            return PopulateDocumentsTable(myDocs,true,true);
        }

        /// <summary>
        /// The group view adds the Group column and leaves out Content and Location.
        /// </summary>
        internal DataTable GetSecurityGroupDocumentTable(SecurityGroupRecord group, int from, int to, string filter, bool getCount, out int totalCount)
        {
            ArrayList myDocs = GetDocs(from, to, group, filter, getCount, out totalCount);

            return PopulateDocumentsTable(myDocs, false, true);
        }

        /// <summary>
        /// The location view shows Content and Location and leaves out Group.
        /// </summary>
        internal DataTable GetLocationDocumentTable(LocationCategoryRecord c, int from, int to, string filter, bool getCount, out int totalCount) 
        {
            ArrayList myDocs = GetDocs(from, to, c, filter, getCount, out totalCount);

            return PopulateDocumentsTable(myDocs,true,false);
        }

        /// <summary>
        /// The content view uses the same layout as the location view.
        /// </summary>
        internal DataTable GetContentDocumentTable(ContentCategoryRecord c, int from, int to, string filter, bool getCount, out int totalCount)
        {
            ArrayList myDocs = GetDocs(from, to, c, filter, getCount, out totalCount);

            return PopulateDocumentsTable(myDocs,true,false);
        }

        /// <summary>
        /// Turns document records into a DataTable whose columns depend on the two flags. URL,
        /// Title, Description, Custom Data and Last Date Indexed are always present, with Group
        /// and/or Content and Location added in between. Location, content and group records with
        /// ID 1 are shown as blank or left out of the joined text. If CancelGetDocs runs while rows
        /// are being added, an empty table is returned. With both flags false, the columns are
        /// created but no branch below adds a row.
        /// </summary>
        private DataTable PopulateDocumentsTable(ArrayList myDocs, bool isGettingCategories, bool isGettingGroup)
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("URL");
            dataTable.Columns.Add("Title");
            dataTable.Columns.Add("Description");
            dataTable.Columns.Add("Custom Data");
            if (isGettingGroup)
                dataTable.Columns.Add("Group");
            if (isGettingCategories)
            {
                dataTable.Columns.Add("Content");
                dataTable.Columns.Add("Location");
            }
            dataTable.Columns.Add("Last Date Indexed");


            //read back out the docs....
        string contents = null;
        // These hold the text of the current row. Each is refilled per document only inside its
        // own branch, and a value whose branch is off is not used in the row.
        string location = null;
        string groups = null;
        bool hadBlank = false;
        foreach(DocumentRecord d in myDocs)
        {
            if (isGettingCategories)
            {
                // A location with ID 1 is shown as an empty cell instead of its name.
                if (d.LocationCategory.ID != 1)
                    location = d.LocationCategory.Name;
                else
                    location = "";
            
                contents = "";
                for (int j = 0; j < d.ContentCategories.Count;j++)
                {
                    ContentCategoryRecord category = d.ContentCategories[j] as ContentCategoryRecord;
                    if (j == 0 && category.ID == 1)
                        hadBlank = true;
                    // Content categories with ID 1 are left out of the text; the others are joined
                    // with comma-and-space separators.
                    if (category.ID != 1)
                    {
                        contents += category.Name;
                        if (j < d.ContentCategories.Count - 1 || !hadBlank)
                            contents += ", ";
                    }
                }
            }

            if (isGettingGroup)
            {
                groups = "";
                for (int j = 0; j < d.SecurityGroups.Count; j++)
                {
                    SecurityGroupRecord sgr = d.SecurityGroups[j] as SecurityGroupRecord;
                    if (j == 0 && sgr.ID == 1)
                        hadBlank = true;
                    if (sgr.ID != 1)
                    {
                        groups += sgr.Name;
                        // A separator follows every group included in the text, except when that
                        // group is the last entry of the list.
                        if (j < d.SecurityGroups.Count - 1)
                            groups += ", ";
                    }
                }
            }


            // Row values must follow the column order built above. Group comes before Content and
            // Location, and Last Date Indexed is always last.
            if (isGettingCategories && !isGettingGroup)
            {
                    dataTable.Rows.Add(new object[]{d.Uri.AbsoluteUri,d.Title,d.Description,d.CustomData,contents,location, d.LastDateIndexed.ToShortDateString()});
            }else if (!isGettingCategories & isGettingGroup)
            {
                dataTable.Rows.Add(new object[] { d.Uri.AbsoluteUri, d.Title, d.Description, d.CustomData, groups, d.LastDateIndexed.ToShortDateString() });
            }else if (isGettingCategories & isGettingGroup)
            {
                dataTable.Rows.Add(new object[] { d.Uri.AbsoluteUri, d.Title, d.Description, d.CustomData, groups, contents, location, d.LastDateIndexed.ToShortDateString() });
            }
            // Checked after each row, so a cancel during a long listing throws away the partial
            // table.
            if (m_GetDocsCancelled)
                return new DataTable();
        }

        // A completed table marks the list as current again.
        m_DocumentListInvalid = false;
        return dataTable;
        }

        public event EventHandler DocumentListInvalidated;
        public event EventHandler SourceListInvalidated;

        private void ExecuteListInvalidated()
        { 
            // The flag is set before the event is raised, so handlers that read
            // DocumentListInvalid see true.
            m_DocumentListInvalid = true;
            if (DocumentListInvalidated != null)
               DocumentListInvalidated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised only by DeleteIndex, in addition to the document-list event.
        /// </summary>
        private void ExecuteSourceListInvalidated()
        {
            if (SourceListInvalidated != null)
                SourceListInvalidated(this, EventArgs.Empty);
        }

        /// <summary>
        /// checks for docs where the source doesn't exist
        /// </summary>
        /// <returns></returns>
        public bool IsUnassignedDocsEmpty()
        {
            // Asks for the range 0 to 1 of the unassigned set with no filter and no count. An
            // empty list means there are no orphaned documents.
            int total;
            return (GetDocs(0, 1, new UnassignedDocuments(), "", false, out total).Count == 0);
        }

        /// <summary>
        /// Runs one paged query on a new SearcherIO and closes it in finally whatever happens. The
        /// runtime type of source picks the overload: indexable source, security group, location or
        /// content category. Any other type gives null with totalCount 0. from, to, filter and
        /// getCount are passed through unchanged. If CancelGetDocs ran during the query, an empty
        /// list replaces the result.
        /// </summary>
        public virtual ArrayList GetDocs(int from, int to, object source, string filter, bool getCount, out int totalCount)
        {
            // Both flags are reset here, so a cancel issued before this call does not affect it.
            m_DocumentListInvalid = false;
            m_GetDocsCancelled = false;
            try
            {
                // create independent searcher that can be closed
                XmlContentTable contentTable;
                XmlLocationTable locationTable;
                XmlSecurityGroupTable groupTable;

                // The searcher goes into the field so CancelGetDocs on another thread can reach
                // it. The three tables come from the current index's DataAccess.
                CreateSearcherIO(out m_SearcherIO, out contentTable, out locationTable, out groupTable);

                ArrayList docs;
                if (source is IndexableSourceRecord)
                {
                    docs = m_SearcherIO.GetMatchingIndexedDocuments(from, to, source as IndexableSourceRecord, filter, getCount, out totalCount);
                }
                else if (source is SecurityGroupRecord)
                {
                    docs = m_SearcherIO.GetMatchingIndexedDocuments(from, to, source as SecurityGroupRecord, filter, getCount, out totalCount);
                }
                else if (source is LocationCategoryRecord)
                {
                    docs = m_SearcherIO.GetMatchingIndexedDocuments(from, to, source as LocationCategoryRecord, filter, getCount, out totalCount);
                }
                else if (source is ContentCategoryRecord)
                {
                    docs = m_SearcherIO.GetMatchingIndexedDocuments(from, to, source as ContentCategoryRecord, filter, getCount, out totalCount);
                }
                else
                {
                    // Any source type other than the four above gives null instead of a list.
                    docs = null;
                    totalCount = 0;
                }

                if (m_GetDocsCancelled)
                    return new ArrayList();

                return docs; 


            }
            finally
            {
                // Closes the searcher even when the query throws; the field still points at the
                // closed instance afterwards.
                CloseSearcherIO(m_SearcherIO);
            }
        }

        private void CloseSearcherIO(SearcherIO searcherIO)
        {
            searcherIO.Close();
        }

        /// <summary>
        /// Reads the XML content, location and group tables from the live index and builds a
        /// SearcherIO over them with the current Configuration. The tables are also handed back to
        /// the caller.
        /// </summary>
        private void CreateSearcherIO(out SearcherIO searcherIO, out XmlContentTable contentTable, out XmlLocationTable locationTable, out XmlSecurityGroupTable groupTable)
        {
            contentTable = m_DocumentIndex.DataAccess.XmlContentTable;
            locationTable = m_DocumentIndex.DataAccess.XmlLocationTable;
            groupTable = m_DocumentIndex.DataAccess.XmlSecurityGroupTable;
            searcherIO = new SearcherIO(Configuration, locationTable, contentTable, groupTable);
        }

        /// <summary>
        /// The flag is set first so GetDocs and PopulateDocumentsTable drop their results even if
        /// the searcher has already finished. Then any searcher still in the field is asked to
        /// stop.
        /// </summary>
        public void CancelGetDocs()
        {
            m_GetDocsCancelled = true;
            if (m_SearcherIO != null)
                m_SearcherIO.CancelGetMatchingIndexedDocuments();
        }

        /// <summary>
        /// Static, so a locked directory can be released before any IndexModel is built on it.
        /// </summary>
        public static void Unlock(string indexDirectory)
        {
            DocumentIndex.UnlockIndexDirectory(indexDirectory);
        }

        /// <summary>
        /// Starts an import and returns at once. A polling thread reports ItemsImported,
        /// ItemsToImportTotal and the current URL every 500 ms until m_ImportEnded is set. The pool
        /// work item imports one source, refreshes every source for the #ASP/PHP marker, or re-adds
        /// each document for UnassignedDocuments. Reader, fatal and index-limit failures go to the
        /// reader-exception listeners. An unreadable start URL raises
        /// ImportWebsiteStartURLCannotBeRead. The finally block always reopens the index, sets
        /// m_ImportEnded, sends a closing message and raises ImportFinished.
        /// </summary>
        internal void Import(IndexableSourceRecord newSourceRecord, UpdateProgressDelegate updateProgress, MessageDelegate message)
        {
            // Views are told to refresh before the import starts, since documents change while it
            // runs.
            ExecuteListInvalidated();
            // Stored so CancelImport can report through the same callback.
            m_MessageMethod = message;
            m_ImportEnded = false;

            // Polling stops when either the worker or CancelImport sets m_ImportEnded. The second
            // check after sleeping skips a report once the import has ended.
            Thread updateLinksProgressThread = new Thread(delegate()
            {
                while (!m_ImportEnded)
                {
                    if (!m_ImportEnded) Thread.Sleep(500);
                    if (m_DocumentIndex != null && !m_ImportEnded)
                        updateProgress(m_DocumentIndex.ItemsImported,
                                        m_DocumentIndex.ItemsToImportTotal,
                                        m_DocumentIndex.CurrentAddingDocumentUrl);
                }
            });
            updateLinksProgressThread.Start();

            ThreadPool.QueueUserWorkItem(delegate(object state)
                {
                    Boolean cancelled = false;
                    Boolean startUrlCannotBeRead = false;

                    ArrayList added = new ArrayList();
                    // Set false again when the work item actually starts running on the pool.
                    m_ImportEnded = false;
                    IndexableSourceRecord record = null;
                    try
                    {
                        record = newSourceRecord;

                        // is Assigned Documents just refresh existing ones.....
                        if (record.Location == "#ASP/PHP")
                        {
                            // Each source is imported inside its own try, so a failing source is
                            // reported and the remaining ones still run. A cancel on the index
                            // stops the loop before the next source.
                            foreach (IndexableSourceRecord r in m_DocumentIndex.GetIndexableSourceRecords())
                            {
                                try
                                {
                                    if (m_DocumentIndex.Cancelled)
                                    {
                                        break;
                                    }
                                    added.AddRange(m_DocumentIndex.Import(r));
                                }
                                catch (ReaderException ex)
                                {
                                    if (m_ReaderExceptionListeners != null)
                                    {
                                       m_ReaderExceptionListeners(this, new ReaderErrors.ReaderErrorEventArgs(ex));
                                    }
                                }
                                catch (ZallavioFatalException ex)
                                {
                                    if (m_ReaderExceptionListeners != null)
                                    {
                                        m_ReaderExceptionListeners(this, new ReaderErrors.ReaderErrorEventArgs(ex));
                                    }
                                }
                                catch (CommunityIndexLimitExceededException ex)
                                {
                                    if (m_ReaderExceptionListeners != null)
                                    {
                                        m_ReaderExceptionListeners(this, new ReaderErrors.ReaderErrorEventArgs(ex));
                                    }
                                }
                            }
                        }
                        else if (record is UnassignedDocuments)
                        {
                            // Each orphaned document is removed and then added again as a new
                            // Document built from its URL. added ends up holding the documents
                            // that were read before removal.
                            ArrayList allDocs = m_DocumentIndex.GetDocumentsFromIndexableSource(record);
                            foreach (Document doc in allDocs)
                            {
                                m_DocumentIndex.RemoveDocument(doc);
                                m_DocumentIndex.AddDocument(new Document(doc.Uri.AbsoluteUri, Configuration));
                            }
                            added = allDocs;
                        }
                        else
                        {
                            // do a specific source rebuild...
                            added = m_DocumentIndex.Import(record);
                        }
                    }
                    catch (StartUrlCannotBeReadException)
                    {
                        // This failure raises the event and also switches the final message to the
                        // cancelled text.
                        if (ImportWebsiteStartURLCannotBeRead != null)
                            this.ImportWebsiteStartURLCannotBeRead(this, EventArgs.Empty);

                        startUrlCannotBeRead = true;
                    }
                    catch (ReaderException ex)
                    {
                        if (m_ReaderExceptionListeners != null)
                        {
                            m_ReaderExceptionListeners(this, new ReaderErrors.ReaderErrorEventArgs(ex));
                        }
                    }
                    catch (ZallavioFatalException ex)
                    {
                        if (m_ReaderExceptionListeners != null)
                        {
                            m_ReaderExceptionListeners(this, new ReaderErrors.ReaderErrorEventArgs(ex));
                        }
                    }
                    catch (CommunityIndexLimitExceededException ex)
                    {
                        if (m_ReaderExceptionListeners != null)
                        {
                            m_ReaderExceptionListeners(this, new ReaderErrors.ReaderErrorEventArgs(ex));
                        }
                    }
                    finally
                    {
                        message("Finishing import...");

                        // The index is closed and recreated after every outcome. This happens
                        // before m_ImportEnded is set, so the progress thread keeps polling until
                        // the new index exists.
                        m_DocumentIndex.Close();

                        CreateDocumentIndex();
                        object[] ms = new object[1];
                        if (added != null)
                            ms[0] = added.Count;
                        if (cancelled)
                            ms[0] = -1;
                        // From here the polling thread exits at its next check.
                        m_ImportEnded = true;
                        if (startUrlCannotBeRead)
                        {
                            message("The start URL cannot be read, import cancelled!");
                        }
                        else
                        {
                            message("Import finished");
                        }
                       
                        // ImportFinished is raised on the pool thread, so Windows Forms handlers
                        // have to marshal to their own thread before touching controls.
                        if (ImportFinished != null)
                            this.ImportFinished(this, EventArgs.Empty); 
                    }

                });

        }

        /// <summary>
        /// handler for the m_DocumentIndex
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_DocumentIndex_ReaderExceptionOccurred(object sender, ReaderExceptionOccurredEventArgs e)
        {
            // Re-raises the index's reader exception with this model as the sender.
            if (this.ReaderExceptionOccurred != null)
            {
                this.ReaderExceptionOccurred(this, e);
            }
        }

        /// <summary>
        /// Asks the index to stop and, if it then reports Cancelled, sends a message through the
        /// callback stored by Import. m_MessageMethod is null before the first Import. Setting
        /// m_ImportEnded stops the progress thread even while the worker is still finishing.
        /// </summary>
        internal void CancelImport()
        {
            if (m_DocumentIndex != null)
            {
                m_DocumentIndex.Cancel();
                if (m_DocumentIndex.Cancelled)
                    m_MessageMethod("Import cancelled!!");
            }
            m_ImportEnded = true;
        }

        internal void GetImportSample(IndexableSourceRecord r, DataSet resultDataSet, int count, LinkBasedImportSampler.InvokeMethod invoker)
        {
           // Passes the source, the target DataSet, the count and the invoker straight through to
           // the index.
           m_DocumentIndex.GetImportSample(r, resultDataSet, count,invoker);
        }

        /// <summary>
        /// Only stops the index's current work. Unlike CancelImport, it neither touches
        /// m_ImportEnded nor sends a message.
        /// </summary>
        internal void CancelIndexing()
        {
            if (m_DocumentIndex != null)
            {
                m_DocumentIndex.Cancel();   
            }
        }

        internal void UpdateIndexableSource(IndexableSourceRecord selectedRecord, IndexableSourceRecord newSourceRecord)
        {
             
                // need to copy over the ID so we can just save it over the old one
                // if they are updating/editing an existing one, otherwise it will save 
                // as a new one...
                newSourceRecord.ID = selectedRecord.ID;

                // The selected record receives the new values in place, and the new record, now
                // carrying the old ID, is what gets saved.
                selectedRecord.CopyFrom(newSourceRecord);
                 m_DocumentIndex.UpdateIndexableSourceRecord(newSourceRecord); 
        }

        /// <summary>
        /// The Uri constructor throws for text that is not an absolute URI, and that exception
        /// reaches the caller.
        /// </summary>
        internal Document GetDocumentByUrl(string docUrl)
        {
           return m_DocumentIndex.GetDocument(new Uri(docUrl));  
        }

        /// <summary>
        /// Uses a fresh SearchAgent built from the current Configuration, not m_SearchAgent.
        /// </summary>
        internal string GetDocumentText2(Document doc)
        {
                SearchAgent agent =
                    new SearchAgent("Index.cgi", Configuration);
                


                return agent.GetDocumentText(doc.Uri.AbsoluteUri);
                
        }

        /// <summary>
        /// Adds the document on a pool thread and reopens the index. It then calls finishedCallback
        /// before raising DocumentListInvalidated, and all three steps run on the pool thread.
        /// </summary>
        internal void AddDocumentFromUrl(string url, FinishedDelegate finishedCallback)
        {

            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                m_DocumentIndex.AddDocument(new Document(url, Configuration));
                ReopenDocumentIndex();
                finishedCallback();
                ExecuteListInvalidated();

            });
            
        }

        /// <summary>
        /// Closes the current index, saves the settings to the new configuration's index directory,
        /// swaps in the new configuration, and opens a new index under it.
        /// </summary>
        internal void ApplyConfiguration(Configuration configuration)
        {
            m_DocumentIndex.Close();

 
             new ConfigurationManager(configuration.IndexDirectory).SaveSettings(configuration);

             m_Config = configuration;
             CreateDocumentIndex();
        }

        /// <summary>
        /// docsLocations maps each document URI to a list: element 0 is the location name and the
        /// later elements are content category names. For each indexed document whose location name
        /// differs, the replacement location record is taken from docs2Contents by that name.
        /// GetNewCategories decides whether the content list changed. Only documents with a change
        /// are written back, and the index is reopened once at the end. Example: arr = [X, P, Q]
        /// for a document already in X with P and Q causes no write.
        /// </summary>
        internal void ReassignCategories(Hashtable docsLocations, Hashtable docs2Contents, Hashtable oldNewContentMap)
        {
            ExecuteListInvalidated();
            DocumentIndex DocIndex = m_DocumentIndex;
            foreach (Document doc in DocIndex.GetIndexedDocuments())
            {
               // Every indexed document needs an entry in docsLocations. A missing URI gives null,
               // and reading arr[0] then throws.
               ArrayList arr = (ArrayList)docsLocations[doc.Uri.AbsoluteUri];
               
               bool anyChange = false;
               if (doc.DocumentRecord.LocationCategory.Name != (string) arr[0])
               {
                   doc.DocumentRecord.LocationCategory = docs2Contents[(string)arr[0]] as LocationCategoryRecord;
                    anyChange = true;
               }

               IList oldContentCategories = doc.ContentCategories;
               ArrayList newContentCategories = GetNewCategories(oldContentCategories, doc, arr, DocIndex, oldNewContentMap);
               
               // An empty result from GetNewCategories counts as no change, so the old list is put
               // back.
               if (newContentCategories.Count > 0)
               {    
                  doc.DocumentRecord.ContentCategories.Clear();
                  doc.DocumentRecord.ContentCategories.AddRange(newContentCategories);
                  anyChange = true;                  
               }else
               {
                   doc.DocumentRecord.ContentCategories.Clear();
                   doc.DocumentRecord.ContentCategories.AddRange(oldContentCategories);
               }

                if (anyChange)
                {
                    DocIndex.UpdateDocumentCategories(doc);
                }
	        }
            ReopenDocumentIndex();
        }

        internal LocationCategoryRecord[] GetLocationCategories()
        {
            return m_DocumentIndex.GetLocationCategoryRecords();
        }

        /// <summary>
        /// Compares a document's content categories with the names from arr[1] onward. They match
        /// when the counts are equal and every old name appears in arr, and then an empty list is
        /// returned. Otherwise the records for arr[1] onward are looked up by name in the map
        /// passed as docs2Contents, which is oldNewContentMap from the caller. Example: old [P, Q]
        /// against arr [X, Q, P] matches. Against arr [X, P] it differs and yields the record for
        /// P.
        /// </summary>
        private ArrayList GetNewCategories(IList oldContentCategories, Document doc, ArrayList arr, DocumentIndex DocIndex, Hashtable docs2Contents)
        {
            ArrayList newCats = new ArrayList();

            bool isCurrent = false;
            int numSameCats = 0;
            bool isDifferent = false;
            if ((arr.Count - 1) == oldContentCategories.Count)
            {
                foreach (ContentCategoryRecord cat in  oldContentCategories)
                {
                    isCurrent = false;
                    for (int i = 1; i < arr.Count; i++)
                    {
                        if (cat.Name == (string)arr[i])
                        {
                            isCurrent = true;
                            break;
                        }
                    }

                    if (isCurrent)
                        numSameCats++;
                }
                if (numSameCats != oldContentCategories.Count)
                    isDifferent = true;
            }
            else
            {
                isDifferent = true;
                
            }
            
            if (isDifferent)
            {
                newCats = new ArrayList();
                for (int i = 1; i < arr.Count; i++)
                {
                    newCats.Add(docs2Contents[(string)arr[i]] as ContentCategoryRecord);
                }
            }
            
            return newCats;   
        }

        internal ContentCategoryRecord[] GetContentCategories()
        {
            return m_DocumentIndex.GetContentCategoryRecords();
        }

        /// <summary>
        /// Raises the invalidation before the write, then reopens the index so the change is read
        /// back. Returns whatever DataAccess reported.
        /// </summary>
        internal bool UpdateLocationCategory(LocationCategoryRecord catRecord)
        {
            ExecuteListInvalidated();
            bool ret = m_DocumentIndex.DataAccess.UpdateLocationCategory(catRecord);
            ReopenDocumentIndex();
            return ret;
        }

        internal Zallavio.SearchEngine.DataAccess.ContentCategoryRecord GetContentCategory(string name)
        {
            return m_DocumentIndex.DataAccess.GetContentCategoryRecord(name);
        }

        /// <summary>
        /// Same steps as UpdateLocationCategory, for a content category.
        /// </summary>
        internal bool UpdateContentCategory(ContentCategoryRecord contentRecord)
        {
            ExecuteListInvalidated();
            bool ret = m_DocumentIndex.DataAccess.UpdateContentCategory(contentRecord);
            ReopenDocumentIndex();
            return ret;
        }

        /// <summary>
        /// Unlike the Update methods, this neither reopens the index nor raises
        /// DocumentListInvalidated.
        /// </summary>
        internal void RemoveContent(string contentName)
        {
            m_DocumentIndex.RemoveContent(contentName); 
        }

        /// <summary>
        /// Same as RemoveContent: there is no reopen and no invalidation here.
        /// </summary>
        internal void RemoveLocation(string locationName)
        {
            m_DocumentIndex.RemoveLocation(locationName);
        }

        internal void AddLocation(LocationCategoryRecord newCat)
        {
            m_DocumentIndex.AddLocation(newCat);
        }

        internal LocationCategoryRecord GetLocationCategory(string name)
        {
            return m_DocumentIndex.DataAccess.GetLocationCategoryRecord(name);
        }

        /// <summary>
        /// Raises the invalidation first, then assigns on a pool thread and calls onFinish there.
        /// The index is not reopened afterwards.
        /// </summary>
        internal void AutoAssignLocations(bool onlyUnassigned, ThreadStart onFinish)
        {
            ExecuteListInvalidated();
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                m_DocumentIndex.AutoAssignDocumentLocation(onlyUnassigned);
                onFinish();
            });
        }

        /// <summary>
        /// Same pattern as AutoAssignLocations, for security groups.
        /// </summary>
        internal void AutoAssignSecurityGroups(bool onlyUnassigned, ThreadStart onFinish)
        {
            ExecuteListInvalidated();
  
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                m_DocumentIndex.AutoAssignDocumentSecurityGroup(onlyUnassigned);
                onFinish();
            });
        }

        internal void AddContent(ContentCategoryRecord newCat)
        {
            m_DocumentIndex.AddContent(newCat);
        }

        /// <summary>
        /// Same pattern as AutoAssignLocations, for content categories.
        /// </summary>
        internal void AutoAssignContent(bool onlyUnassigned, ThreadStart onFinish)
        {
            ExecuteListInvalidated();

            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                m_DocumentIndex.AutoAssignDocumentContent(onlyUnassigned);
                onFinish();
            });
        }

        /// <summary>
        /// Provides a way to store seemingly plain text
        /// </summary>
        /// <param name="strToEncrypt"></param>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public static string Encrypt(string strToEncrypt, string strKey)
        {
            // Derives a 16-byte Triple DES key from the MD5 hash of the ASCII key text. It
            // encrypts the UTF-8 bytes in CBC mode with a fixed IV and returns Base64. Any
            // exception comes back as a string beginning with Wrong Input. instead of being
            // thrown.
            try
            {
                System.Security.Cryptography.TripleDESCryptoServiceProvider objDESCrypto =
                new System.Security.Cryptography.TripleDESCryptoServiceProvider();

                System.Security.Cryptography.MD5CryptoServiceProvider objHashMD5 =
                new System.Security.Cryptography.MD5CryptoServiceProvider();


                byte[] byteHash, byteBuff;

                byteHash = objHashMD5.ComputeHash(System.Text.ASCIIEncoding.ASCII.GetBytes(strKey));

                objDESCrypto.Key = byteHash;

                objDESCrypto.Mode = System.Security.Cryptography.CipherMode.CBC;
                objDESCrypto.IV = new byte[8];
                byteBuff = System.Text.Encoding.UTF8.GetBytes(strToEncrypt);

                return Convert.ToBase64String(objDESCrypto.CreateEncryptor().TransformFinalBlock(byteBuff, 0, byteBuff.Length));

            }
            catch (Exception ex)
            {
                return "Wrong Input. " + ex.Message;
            }
        }

        /// <summary>
        /// Reverses Encrypt with the same key derivation, mode and IV, so the same key text is
        /// needed. Failures such as bad Base64 or invalid padding return the Wrong Input. text
        /// instead of throwing.
        /// </summary>
        public static string Decrypt(string strEncrypted, string strKey)
        {
            try
            {
                System.Security.Cryptography.TripleDESCryptoServiceProvider objDESCrypto =
                new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                System.Security.Cryptography.MD5CryptoServiceProvider objHashMD5 =
                new System.Security.Cryptography.MD5CryptoServiceProvider();

                byte[] byteHash, byteBuff;
                byteHash = objHashMD5.ComputeHash(System.Text.ASCIIEncoding.ASCII.GetBytes(strKey));
                objDESCrypto.Key = byteHash;
                objDESCrypto.Mode = System.Security.Cryptography.CipherMode.CBC;
                objDESCrypto.IV = new byte[8];
                byteBuff = Convert.FromBase64String(strEncrypted);

                string strDecrypted = System.Text.Encoding.UTF8.GetString(objDESCrypto.CreateDecryptor().TransformFinalBlock(byteBuff, 0, byteBuff.Length));


                objDESCrypto = null;
                return strDecrypted;
            }
            catch (Exception ex)
            {
                return "Wrong Input. " + ex.Message;
            }
        }

        /// <summary>
        /// Builds a directory transport from the current index directory to targetFileName and
        /// uploads, passing existingSlices through to Upload.
        /// </summary>
        internal void Publish(string targetFileName, OneStringDelegate updater, bool sendEmail, string[] existingSlices)
        {  
           IndexTransportCore.IRemoteSource uploader = new RemoteIndexTransfer.DirectoryIndexTransport(
                                 m_DocumentIndex.Configuration.IndexDirectory,
                                 targetFileName, updater); 

           uploader.Upload(existingSlices);
        }

        internal void Publish(string server, int port, string remoteFolder, string user, string pass, OneStringDelegate updater, bool sendEmail, string[] existingSlices)
        {
            IndexTransportCore.IRemoteSource uploader = new FTPUploader(
                                 server +
                                 ":" +
                                 port +
                                 "/" +
                                 remoteFolder, m_DocumentIndex.Configuration.IndexDirectory, user, pass, updater);

            uploader.Upload(existingSlices);
        }

        /// <summary>
        /// Stores directory publish settings as newline-separated fields: Directory, target, 1 or 0
        /// for email, and test URL. The text is encrypted with Encrypt and a constant key string,
        /// so ReadPublishCfgInfo returns them in these positions.
        /// </summary>
        public void SavePublishCfgInfo(string targetFileName, bool sendEmail, string testURL)
        {
            SaveLinesToFile(Encrypt("Directory\n" + targetFileName + "\n" + (sendEmail ? "1" : "0") + "\n" + testURL, "publish.cfg"));
        }

        /// <summary>
        /// The FTP variant has eight fields in order: FTP, server, port, folder, user, password,
        /// email flag, test URL. Element 0 tells a reader which layout it has.
        /// </summary>
        public void SavePublishCfgInfo(string server, int port, string remoteFolder, string user, string pass, bool sendEmail, string testURL)
        {
            SaveLinesToFile(Encrypt("FTP\n" + server + "\n" + port.ToString() + "\n" + remoteFolder + "\n" + user + "\n" + pass + "\n" + (sendEmail ? "1" : "0") + "\n" + testURL, "publish.cfg"));


        }

        /// <summary>
        /// Overwrites publish.cfg in the index directory. WriteLine adds a line break after the
        /// Base64 text, and Convert.FromBase64String skips that whitespace when the file is read
        /// back.
        /// </summary>
        private void SaveLinesToFile(string lines)
        {
            
                using (StreamWriter écritureFichier = new StreamWriter(Path.Combine(Configuration.IndexDirectory, "publish.cfg"), false))
                {
                    écritureFichier.WriteLine(lines);
                  
                }
             
        }

        /// <summary>
        /// Returns the decrypted fields split on newline, or null when the file is missing or
        /// cannot be read. A decryption failure comes back as the Wrong Input. text split on
        /// newlines.
        /// </summary>
        internal string[] ReadPublishCfgInfo()
        {
            string lines;
            try
            {
                using (StreamReader lectureFichier = new StreamReader(Path.Combine(Configuration.IndexDirectory, "publish.cfg")))
                {
                    lines = lectureFichier.ReadToEnd();
                    return Decrypt(lines,"publish.cfg").Split(new char[]{'\n'}); 
                }
            }catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Recursively copies src into dest, creating subdirectories and overwriting files, and
        /// reports each file name through updater. Entries whose lowercased names start with temp
        /// or publish, or contain lucene, are skipped at every level along with their subtrees.
        /// Example: Publish.cfg and lucene_data are skipped, index.cfg is copied. dest itself must
        /// already exist, since only subdirectories are created.
        /// </summary>
        public static void CopyDirectory(string src, string dest, OneStringDelegate updater)
        {
            DirectoryInfo directory = new DirectoryInfo(src);

            FileSystemInfo[] infos = directory.GetFileSystemInfos();
            foreach (FileSystemInfo info in infos)
            {
                if (!info.Name.ToLower().StartsWith("temp")
                    && !info.Name.ToLower().StartsWith("publish")
                    && !info.Name.ToLower().Contains("lucene"))
                {
                    string destination = Path.Combine(dest, info.Name);

                    if (info is FileInfo)
                    {
                        updater("Copying " + info.Name);
                        File.Copy(info.FullName, destination, true);
                    }
                    else
                    {
                        Directory.CreateDirectory(destination);
                        IndexModel.CopyDirectory(info.FullName, destination, updater);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the dispatcher's problem text into problems and returns whether it finished
        /// initializing.
        /// </summary>
        internal bool GetInitializationStatus(ref string problems)
        {
            problems = Configuration.CentralEventDispatcher.InitializationProblems;
            return Configuration.CentralEventDispatcher.Initialized;
        }
 

        /// <summary>
        /// Extracts a zip resource embedded in the executing assembly into m_IndexDir. The resource
        /// name starts with the first dot-separated part of the Configuration assembly's full name,
        /// followed by a fixed path, includePhp and version. ExtractFiles fills parallel lists of
        /// offset pairs and file names and returns one stream holding the file bodies back to back.
        /// Each non-empty file is written in list order, web.config and zallavio_index.php then get
        /// two text replacements, and a failing file asks the user whether to continue.
        /// </summary>
        internal void ExtractResourceArchive(string version, string includePhp)
        {
            Assembly assembly = Assembly.GetAssembly(typeof(Configuration));
            string searchEngineName = assembly.FullName;
            // The first dot ends the name part. A full name without a dot would make IndexOf
            // return -1, and Substring would then throw.
            int index = searchEngineName.IndexOf('.');
            searchEngineName = searchEngineName.Substring(0, index);
           
            
            ZipExtractor zipExtractor = new ZipExtractor(Assembly.GetExecutingAssembly()
                                    .GetManifestResourceStream(searchEngineName
                                                                + ".Web.Design.IMT2.published."+includePhp+
                                                                version + ".zip"));
             

            ArrayList startPositions = new ArrayList(10);
            ArrayList fileNames = new ArrayList(10);

            int i = 0;

            // The filter passed here accepts every file in the archive.
            Stream cleanStream = zipExtractor.ExtractFiles(delegate(string file)
            {
                return true;
            }, startPositions, fileNames);

            // startPos[0] and startPos[1] bound one file's bytes. i keeps fileNames in step with
            // startPositions and is advanced for empty and failed entries too.
            foreach (long[] startPos in startPositions)
            {
                {
                    try
                    {
                        if (startPos[1] - startPos[0] > 0)
                        {
                            string[] paths = Path.GetDirectoryName(fileNames[i].ToString()).Split(new char[] { '/' });

                            foreach (string s in paths)
                            {
                                if (!Directory.Exists(Path.Combine(m_IndexDir, s)))
                                {
                                    Directory.CreateDirectory(Path.Combine(m_IndexDir, s));
                                }
                            }

                            using (FileStream fs =
                                new FileStream(
                                    (Path.Combine(m_IndexDir, ((string)fileNames[i]))),
                                    FileMode.Create))
                            {
                                // The buffer length is the end offset minus the start offset. The
                                // shared stream is read sequentially, so files have to be handled
                                // in the order ExtractFiles listed them.
                                byte[] buffer = new byte[startPos[1] - startPos[0]];

                                cleanStream.Read(buffer, 0, buffer.Length);

                                fs.Write(buffer, 0, buffer.Length);
                            }

                            // Only these two files are read back after writing and have their URL
                            // and version text replaced.
                            if (((string)fileNames[i]).Contains("web.config") || ((string)fileNames[i]).Contains("zallavio_index.php"))
                            {
                                string cleanedFile;
                                using (StreamReader lectureFichier =
                                    new StreamReader(Path.Combine(m_IndexDir, (((string)fileNames[i])))))
                                {
                                    cleanedFile = lectureFichier.ReadToEnd();
                                    cleanedFile = cleanedFile.Replace("http://www.example.com/publish", "https://www.example.com/publish");

                                    // Builds the replacement version text from this assembly's
                                    // version. Text of four or fewer characters gets .0 appended,
                                    // so 4.1 becomes 4.1.0, while longer text has its dashes
                                    // turned into dots.
                                    string ver = assembly.GetName().Version.ToString();

                                    if (ver.Length > 4)
                                        ver = ver.Replace('-', '.');
                                    else if (ver == "4.0")
                                        ver += ".0";
                                    else
                                        ver += ".0";

                                    cleanedFile = cleanedFile.Replace("v4.3.0.0", "v" + ver);

                                }
                                using (StreamWriter écritureFichier =
                                    new StreamWriter(Path.Combine(m_IndexDir, (((string)fileNames[i]))), false))
                                {
                                    écritureFichier.Write(cleanedFile);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DialogResult res =
                            MessageBox.Show(
                                "There was an exception copying a file to the publishing directory, the exception was: " +
                                e.Message + ".  Would you like to try to carry on anyway?", "Error publishing",
                                MessageBoxButtons.YesNo);
                        // A No answer stops extraction of the remaining files; Yes moves on to the
                        // next entry.
                        if (res == DialogResult.No)
                        {
                            break;
                        }
                    }
                }

                i++;
            }
        }

        internal Search.SearchResult Search(string query)
        {
            // Runs the query through a fresh SearchAgent built from the current Configuration,
            // passing 1 and 25 as the last two arguments.
            SearchAgent agent = new SearchAgent("Index.cgi", Configuration);
            return agent.Search(query, null, 1, 25);
        }

        /// <summary>
        /// Lists the bare file names of the .cfg files directly inside the index directory, leaving
        /// out any path that contains PHP\. The name is cut after the last backslash, and the
        /// extension must equal cfg exactly. Example: idx\a.cfg gives a.cfg, while a.config is not
        /// listed.
        /// </summary>
        internal List<string> GetSliceFileNames()
        {
            List<string> outfiles = new List<string>(10);
            foreach (string file in Directory.GetFiles(Configuration.IndexDirectory))
            {
                if (file.LastIndexOf('.') > -1 && file.Substring(file.LastIndexOf('.') + 1) == "cfg" && !file.Contains(@"PHP\"))
                {
                    outfiles.Add(file.Substring(file.LastIndexOf('\\') + 1));
                }
            }

            return outfiles;
        }

        internal string ReadIndexFile(string file)
        {
            using (StreamReader lectureFichier =
                    new StreamReader(File.OpenRead(Path.Combine(Configuration.IndexDirectory, file))))
            {
                 return lectureFichier.ReadToEnd();
            }
        }

        /// <summary>
        /// The name is combined with the index directory; per Path.Combine, a rooted name replaces
        /// the directory part instead.
        /// </summary>
        internal void DeleteIndexFile(string file)
        {
            File.Delete(Path.Combine(Configuration.IndexDirectory, file));
        }

        /// <summary>
        /// Deletes through the index and reopens it. It then raises both the source-list and the
        /// document-list events so every view reloads.
        /// </summary>
        internal void DeleteIndex(bool keepConfig)
        { 
            m_DocumentIndex.DeleteIndex(keepConfig);
            ReopenDocumentIndex();
            ExecuteSourceListInvalidated();
            ExecuteListInvalidated();
        }

        /// <summary>
        /// Optimizes synchronously on the caller's thread, unlike the overload below.
        /// </summary>
        internal void OptimizeIndex()
        {
            m_DocumentIndex.Optimize();
        }

        /// <summary>
        /// Optimizes on a pool thread. When updateProgress is given, a polling thread reports
        /// OptimizeProgress every 500 ms until the worker sets ended. Afterwards the worker reports
        /// 100 and the text Optimize completed. Either callback may be null, and both run on non-UI
        /// threads.
        /// </summary>
        internal void Optimize(UpdateProgressDelegate updateProgress, MessageDelegate message)
        {
            bool ended = false;
            if (updateProgress != null)
            {
                new System.Threading.Thread(delegate()
                {
                    while (!ended)
                    {
                        if (!ended) Thread.Sleep(500);
                        if (m_DocumentIndex != null && !ended)
                            updateProgress(m_DocumentIndex.OptimizeProgress, -1, "");
                    }
                }).Start();
            }


            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                ended = false;

                m_DocumentIndex.Optimize();
                ended = true;
                if (updateProgress != null) updateProgress(100,-1,"");
                if (message != null) message("Optimize completed");
            });
        }

         
        /// <summary>
        /// Removes each URL, then reopens the index and raises the invalidation once for the whole
        /// batch.
        /// </summary>
        internal void RemoveDocuments(List<string> urls)
        {
            foreach (string url in urls)
            {
                m_DocumentIndex.RemoveDocument(url);
            }

            ReopenDocumentIndex();
            ExecuteListInvalidated();
        }

        /// <summary>
        /// Switches between paused and running based on the index's current IsPaused state.
        /// </summary>
        internal void TogglePause()
        {
            if (m_DocumentIndex.IsPaused)
                m_DocumentIndex.Resume();
            else
                m_DocumentIndex.Pause();
        }

        internal SecurityGroupRecordList GetSecurityGroups()
        {
            return m_DocumentIndex.GetSecurityGroupRecords();
        }

        internal SecurityGroupRecord GetSecurityGroup(string name)
        {
            return m_DocumentIndex.GetSecurityGroupRecord(name);
        }

        internal void AddSecurityGroup(SecurityGroupRecord newCat)
        {
            m_DocumentIndex.AddSecurityGroup(newCat);
        }

        /// <summary>
        /// Same steps as the category updates: invalidate, write through DataAccess, reopen, return
        /// the DataAccess result.
        /// </summary>
        internal bool UpdateSecurityGroup(SecurityGroupRecord catRecord)
        {
             ExecuteListInvalidated();

            bool ret = m_DocumentIndex.DataAccess.UpdateSecurityGroup(catRecord);

            ReopenDocumentIndex();

            return ret;
        }

        /// <summary>
        /// Removes the group by name only. Documents that list the group are not changed here;
        /// RemoveSecurityGroupFromDocuments does that.
        /// </summary>
        internal void RemoveSecurityGroup(SecurityGroupRecord record)
        {
            m_DocumentIndex.RemoveSecurityGroup(record.Name);
        }

        internal void SaveDocumentCategoryChanges(Document doc)
        {
            m_DocumentIndex.UpdateDocumentCategories(doc);
            ExecuteListInvalidated();
        }

        internal bool IsSecurityGroupUsed(SecurityGroupRecord record)
        {
            return m_DocumentIndex.IsSecurityGroupUsed(record.Name);
        }

        /// <summary>
        /// Fetches every document in the group, using int.MaxValue as the upper bound and no
        /// filter. It removes the group from each record and saves it through
        /// UpdateDocumentSecurityGroups, so each save raises its own invalidation. IList.Remove
        /// finds the group by the record's equality.
        /// </summary>
        internal void RemoveSecurityGroupFromDocuments(SecurityGroupRecord record)
        {
            int totalDocuments;
            string urlContains = "";
            foreach (DocumentRecord doc in GetDocs(0, int.MaxValue, record, urlContains, false, out totalDocuments))
            {
                doc.SecurityGroups.Remove(record);
                UpdateDocumentSecurityGroups(new Document(doc,Configuration));
            }
            ExecuteListInvalidated();
        }

        /// <summary>
        /// Same loop for a content category, with each document saved through
        /// SaveDocumentCategoryChanges.
        /// </summary>
        internal void RemoveContentFromDocuments(ContentCategoryRecord record)
        {
            int totalDocuments;
            string urlContains = "";
            foreach (DocumentRecord doc in GetDocs(0, int.MaxValue, record, urlContains, false, out totalDocuments))
            {
                doc.ContentCategories.Remove(record);
                SaveDocumentCategoryChanges(new Document(doc,Configuration));
            }
            ExecuteListInvalidated();
        }

        internal bool IsLocationUsed(LocationCategoryRecord record)
        {
            return m_DocumentIndex.IsLocationUsed(record.Name);
        }

        internal bool IsContentUsed(ContentCategoryRecord record)
        {
            return m_DocumentIndex.IsContentUsed(record.Name);
        }

        /// <summary>
        /// Moves every document of the given location to the default location. The default is
        /// looked up by its name so the stored record, with its ID, is assigned.
        /// </summary>
        internal void ReassignLocationDocuments(LocationCategoryRecord record)
        {
            LocationCategoryRecord cr = GetLocationCategory(LocationCategoryRecord.CreateDefaultLocationCategoryRecord().Name);

            int totalDocuments;
            string urlContains = "";
            foreach (DocumentRecord doc in GetDocs(0, int.MaxValue, record, urlContains, false, out totalDocuments))
            {
                doc.LocationCategory = cr;
                SaveDocLocations(new Document(doc,Configuration));
            }
            ExecuteListInvalidated();
        }

        /// <summary>
        /// UpdateDocumentCategories also stores the document's location, so location changes use
        /// the same index call.
        /// </summary>
        private void SaveDocLocations(Document document)
        {
            m_DocumentIndex.UpdateDocumentCategories(document);
            ExecuteListInvalidated();
        }

        /// <summary>
        /// Writes the document's group list and raises the invalidation.
        /// RemoveSecurityGroupFromDocuments calls it once per document.
        /// </summary>
        internal void UpdateDocumentSecurityGroups(Document document)
        {
            m_DocumentIndex.UpdateDocumentSecurityGroups(document);
            ExecuteListInvalidated();
        }

        internal void CreateEmptyIndexFile()
        {
            // File.Create creates the file or truncates an existing one, so the file ends up empty
            // either way.
            Stream newFile = File.Create(Path.Combine(Configuration.IndexDirectory, "ReimportCategories.cfg"));

            newFile.Close();
        }

        /// <summary>
        /// internal method for importing via app startup, because we don't want to read stylesheets anymore in configurationform
        /// </summary>
        internal void ReimportIndexableSources()
        {
            // The invalidation is raised before the reimport starts, and the index is reopened
            // once it completes.
            ExecuteListInvalidated();
            m_DocumentIndex.ReimportIndexableSources();
            ReopenDocumentIndex();
        }

        /// <summary>
        /// Used after writes throughout this class. The new instance is opened with the current
        /// m_Config and gets its events rewired in CreateDocumentIndex.
        /// </summary>
        internal void ReopenDocumentIndex()
        {
            m_DocumentIndex.Close();
            CreateDocumentIndex();
        }

        public delegate void FinishedDelegate();
        public delegate void MessageDelegate(string message);
        public delegate void OneStringDelegate(string text);
        internal delegate void ReaderExceptionDelegate(object sender, ReaderErrors.ReaderErrorEventArgs e);
        /// <summary>
        /// The meaning of the arguments depends on the caller. Delete and optimize pass a percent
        /// with -1 as totalItems, and the delete poller sends -1 as percent at the end. Import
        /// passes the count imported and the total to import instead.
        /// </summary>
        public delegate void UpdateProgressDelegate(int percent, int totalItems, string progress);
    }
}
