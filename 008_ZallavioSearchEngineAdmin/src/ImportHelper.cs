/*
 * Handles the admin page's polling requests for importing, reimporting and deleting index sources,
 * and for reading source lists, counts and import settings. ProcessRequest dispatches on the
 * "func" parameter; start requests load the configuration from the session's index directory, run
 * DoImport or DoDelete on a thread-pool thread through delegate BeginInvoke, and reply "Started"
 * at once. The worker and later requests share state only through session keys: "DocumentIndex"
 * holds the open index while work runs, "Status", "DeleteStatus" and "exceptionLog" hold results,
 * and "currentop" names the running operation. Progress, stop and status requests read those keys,
 * so they must come from the same session as the start request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Cache;
using System.Runtime.Remoting.Messaging;
using System.Web;
using System.Web.SessionState;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Documents;
using Zallavio.SearchEngine.Index.IndexableSources;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.Web;

namespace Zallavio.SearchEngine.Admin
{
    public class ImportHelper
    {
        /// <summary>
        /// URIs already written to the exception log; cleared whenever an import starts, so each
        /// failing URI is logged once per run.
        /// </summary>
        private ArrayList loggedUris = new ArrayList();
        private delegate void StartImportDelegate(
            Configuration conf,
            IndexableSourceRecord idxSourceRecord);
        /// <summary>
        /// The delete worker receives the list item text and resolves it to a source record itself,
        /// on the index it opens.
        /// </summary>
        private delegate void StartDeleteDelegate(Configuration conf, string idxSourceRecord);//string is to allow dataaccess to generate source from selected listbox item

        /// <summary>
        /// Set at the start of every ProcessRequest call and also used by the background worker
        /// after the request has returned.
        /// </summary>
        private HttpSessionState session;
        private HttpRequest request;

        /// <summary>
        /// Uses the same session key as the admin pages but resolves through the request, and
        /// rebinds the stored path to the current request on every read.
        /// </summary>
        protected Zallavio.SearchEngine.Web.FlexiFilePath IndexDirectory
        {
            get
            {
                if (session["IndexDirectory"] == null)
                {
                    String url = "~/IndexDirectory";
                    if (ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"] != null &&
                        ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"].Length > 0)
                    {
                        url = ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"];
                    }

                    FlexiFilePath ff = new FlexiFilePath(url, this.request);
                    session["IndexDirectory"] = ff;                    
                }
                else
                {
                    ((FlexiFilePath)session["IndexDirectory"]).UpdateResolver(request);
                }
                return (FlexiFilePath)session["IndexDirectory"];
            }
            set
            {
                session["IndexDirectory"] = value;
            }
        }

        /// <summary>
        /// Opens a separate index just for the lookup and closes it in the finally, even when the
        /// lookup throws.
        /// </summary>
        private IndexableSourceRecord GetIndexableSourceRecordFromSelectedItem(string selected)
        {
            Configuration conf = new Configuration();
            ConfigurationManager configurationManager = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
            configurationManager.RetrieveConfiguration(conf);

            DocumentIndex docIndex = null;
            IndexableSourceRecord source = null;
            try
            {
                docIndex = new DocumentIndex(conf);
                source = GetIndexableSourceRecordFromSelectedItem(docIndex, selected);
            }
            finally
            {
                if (docIndex != null)
                {
                    docIndex.Close();
                }
            }
            return source;
        }

        /// <summary>
        /// Returns null for a null selection or when no stored source's ToString matches; "All"
        /// yields a new AllIndexableSourceRecords rather than a stored source.
        /// </summary>
        private IndexableSourceRecord GetIndexableSourceRecordFromSelectedItem(DocumentIndex idx, string selected)
        {
            ArrayList sourceList = idx.GetIndexableSourceRecords();
            IndexableSourceRecord source = null;
            if (selected != null)
            {
                if (selected != "All")
                {
                    foreach (IndexableSourceRecord currentSourceRecord in sourceList)
                    {
                        if (currentSourceRecord.ToString() == selected)
                        {
                            source = currentSourceRecord;
                            break;
                        }
                    }
                }
                else
                {
                    source = new AllIndexableSourceRecords();
                }
            }
            return source;
        }

        public void ProcessRequest(HttpContext ctx)
        {
            // Every reply is plain text; failures are written as "~Exception/" followed by the
            // message instead of a failed HTTP response.
            ctx.Response.ContentType = "text/plain";
            session = ctx.Session;
            request = ctx.Request;
            
            try
            {
                if (ctx.Request.Params["func"] == "StartImport" ||
                    ctx.Request.Params["func"] == "Reimport")
                {
                    IndexableSourceRecord source;
                    // StartImport builds a new source from the form fields; Reimport looks up an
                    // existing one by its list text, which gives null if nothing matches.
                    if (ctx.Request.Params["func"] == "StartImport")
                    {
                        source = CreateIndexableSourceRecord(ctx.Request.Params);
                    }
                    else
                    {
                        source = GetIndexableSourceRecordFromSelectedItem(ctx.Request.Params["listItem"]);
                    }

                    // Reset before the worker starts so the exception handler always finds a
                    // string to append to.
                    session["exceptionLog"] = "";
                    loggedUris.Clear();
                        Configuration conf = new Configuration();
                        ConfigurationManager configurationManager = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
                        configurationManager.RetrieveConfiguration(conf);
                        // Returns without waiting; the import keeps running after this response is
                        // flushed.
                        StartAsyncImport(conf, source);
                        ctx.Response.Write("Started");
                    
                }
                else if (ctx.Request.Params["func"] == "GetImportProgress")
                {   
                    DocumentIndex ix = session["DocumentIndex"] as DocumentIndex;
                    // A cancelled index still in session is being wound down, so the status text
                    // set by StopImport or the worker is shown instead of the item count.
                    if (ix != null && !ix.Cancelled)
                    {
                        ctx.Response.Write("Importing: " + ix.ItemsImported + " items imported...");
                    }
                    else
                    {
                        // Before any import has stored a status this value is null, so ToString
                        // throws and the catch below sends an exception reply.
                        ctx.Response.Write(session["Status"].ToString());
                    }
                }
                else if (ctx.Request.Params["func"] == "StopImport")
                {
                    DocumentIndex ix = session["DocumentIndex"] as DocumentIndex;
                    if (ix != null)
                    {
                        // The worker checks Cancelled between sources, and its finally block
                        // replaces this status once it ends.
                        ix.Cancel();
                        session["Status"] = "Import stopping, please wait...";
                    }
                    else
                    {
                        ctx.Response.Write("Doesn't appear to be running, no object in session.");
                    }
                }
                else if (ctx.Request.Params["func"] == "GetReaderExceptions")
                {
                    ctx.Response.Write(session["exceptionLog"].ToString());
                }
                else if (ctx.Request.Params["func"] == "UpdateSources")
                {
                    ctx.Response.Write(GetIndexableSourceRecordsAsString());
                }
                else if (ctx.Request.Params["func"] == "GetCount")
                {
                    ctx.Response.Write(GetRecordCount(ctx.Request.Params["listItem"]));
                }
                else if (ctx.Request.Params["func"] == "Delete")
                {
                        Configuration conf = new Configuration();
                        ConfigurationManager configurationManager = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
                        configurationManager.RetrieveConfiguration(conf);
                        // Returns before deletion finishes; progress is polled with
                        // GetDeleteProgress.
                        StartAsyncDelete(conf, ctx.Request.Params["listItem"]);
                        ctx.Response.Write("Started");
                    
                }
                else if (ctx.Request.Params["func"] == "GetDeleteProgress")
                {
                    DocumentIndex ix = session["DocumentIndex"] as DocumentIndex;
                    if (ix != null)
                    {
                        // Read from the shared index while the worker runs; once it finishes the
                        // index is removed from session and the final DeleteStatus text is shown.
                        ctx.Response.Write("Deleting: " + ix.PercentItemsDeleted + "% deleted...");
                    }
                    else
                    {
                        ctx.Response.Write(session["DeleteStatus"].ToString());
                    }
                }
                else if (ctx.Request.Params["func"] == "ReadImportParams")
                {
                    ctx.Response.Write(ReadImportParams(ctx.Request.Params["listItem"],ctx.Request.Params["moreOptionsID"]));
                }
                else if (ctx.Request.Params["func"] == "GetCurrentOp")
                {
                    // Lets the client find out whether an import or delete is running; an absent
                    // value reports "none".
                    string currentop = session["currentop"] as string;
                    if (currentop == null)
                    {
                        currentop = "none";
                    }
                    ctx.Response.Write(currentop);
                }
            }
            catch (Exception e)
            {
                ctx.Response.Write("~Exception/" + e.Message +
                    "\n");
            }
            finally
            {
                ctx.Response.Flush();
            }
        }

        /// <summary>
        /// Get the import parameters of the index source passed.
        /// 
        /// Note: ajax methods only accept string results, so this method
        /// returns string.
        /// </summary>
        /// <param name="selected"></param>
        /// <param name="moreOptionsID">The Client ID of the control that handles IndexableSource.
        /// This is used to map the hashtable containing the more options stored </param>
        /// <returns></returns>
        private String ReadImportParams(string selected, String moreOptionsID)
        {
            // The source's extension data is stored in session under the control id plus
            // "_MoreOptions", where CreateIndexableSourceRecord reads it back when an import is
            // started from the same control.
            IndexableSourceRecord idx = GetIndexableSourceRecordFromSelectedItem(selected);
            session[moreOptionsID + "_MoreOptions"] = idx.GetExtensionData();

            // Five fields joined by backticks in a fixed order: query, location, result URL,
            // unique column, source type, giving for example "Q`L`R`U`T".
            return idx.Query + '`' + idx.Location + '`' + idx.ResultURL + '`' + idx.UniqueColumn + '`' + idx.SourceType;
            
        }

        private int GetRecordCount(string selected){
            Configuration conf = new Configuration();
            ConfigurationManager configurationManager = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
            configurationManager.RetrieveConfiguration(conf);
            //get all the index sources currently used by the running index
            ArrayList idxSources;

            // Stays 0 for a null selection; "All" adds up every source's document count, any other
            // value counts only the source whose ToString matches.
            int count=0;
            DocumentIndex docIndex = new DocumentIndex(conf);
            try
            {
                idxSources = docIndex.GetIndexableSourceRecords();

                if (selected != null)
                {
                    foreach (IndexableSourceRecord a in idxSources)
                    {
                        if (a.ToString() == selected || selected == "All")
                        {
                            count += docIndex.GetNumberOfDocumentsFromIndexableSource(a);
                        }
                    }
                }


            }
            finally
            {
                docIndex.Close();
            }
            return count;
        }

        private string GetIndexableSourceRecordsAsString()
        {
            Configuration conf = new Configuration();
            ConfigurationManager configurationManager = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
            configurationManager.RetrieveConfiguration(conf);
            //get all the index sources currently used by the running index
            ArrayList idxSources;

            DocumentIndex docIndex = new DocumentIndex(conf);
            try
            {
                // The list is read while the index is open and only walked after it is closed.
                idxSources = docIndex.GetIndexableSourceRecords();                
            }
            finally
            {
                docIndex.Close();
            }

            // Joins source names with backticks and no trailing separator: sources a, b and c give
            // "a`b`c", no sources give an empty string.
            string s = "";
            int count=0;
            foreach (IndexableSourceRecord a in idxSources)
            {
                s+=a.ToString();
                count++;
                if (count < idxSources.Count)
                {
                    s += "`";
                }
            }
            return s;
        }

        private IndexableSourceRecord CreateIndexableSourceRecord(System.Collections.Specialized.NameValueCollection formParams)
        {
            
            // Parsing ignores case, and an unknown or missing type throws, which ProcessRequest
            // reports as an exception reply.
            SourceType type = (SourceType)Enum.Parse(typeof(SourceType), formParams["type"], true);
            IndexableSourceRecord idx = IndexableSourceRecordFactory.CreateRecord(type, formParams["location"], formParams["query"], formParams["uniqueField"], formParams["resultURL"]);
            //set the more options to be the same as set during user selection by ajax method on same control that set import params (moreOptionsID holds control id)
            idx.SetExtensionData(session[formParams["moreOptionsID"] + "_MoreOptions"] as Hashtable);
            return idx;
        }

        private void idx_ExceptionOccurred(object s, ReaderExceptionOccurredEventArgs e)
        {
            // Runs on the import worker for each reader failure: reads the current log, appends
            // through RecordException and writes the result back.
            String Log = session["exceptionLog"].ToString();
            ExceptionMessage.RecordException(e, ref Log, loggedUris);
            session["exceptionLog"] = Log;
        }

        private void DoImport(Configuration conf,IndexableSourceRecord idxSourceRecord)
        {
            session["currentop"] = "import";
            String exception=null;
            DocumentIndex docIndex=null;
            ArrayList Imported=new ArrayList();
            ArrayList sourceList;
            int totalImported=0;
            try
            {
                docIndex = new DocumentIndex(conf);
                // Stored in session before importing so progress and stop requests can reach this
                // index while it runs.
                session["DocumentIndex"] = docIndex;
                docIndex.ReaderExceptionOccurred += new ReaderExceptionOccurredEventHandler(idx_ExceptionOccurred);

                // A record whose Location is "All" means importing every stored source in turn;
                // Cancelled is checked before each one, so a stop takes effect between sources.
                if (idxSourceRecord.Location == "All")
                {
                    sourceList = docIndex.GetIndexableSourceRecords();

                    foreach (IndexableSourceRecord currentSourceRecord in sourceList)
                    {
                        if (docIndex.Cancelled)
                        {
                            break;
                        }
                        Imported.AddRange(docIndex.Import(currentSourceRecord));
                    }
                }
                else
                {
                    Imported = docIndex.Import(idxSourceRecord);
                }

                if (docIndex != null)
                {
                    // The total comes from the index's own counter, not from the returned list.
                    totalImported+=docIndex.ItemsImported;
                }
            }
            catch (Exception e)
            {
                exception = "Exception: " + e.Message;
            }
            finally
            {
                if (docIndex != null)
                {
                    // Shown while Close runs; replaced below once closing is done.
                    session["Status"] = "Saving...  " + totalImported + " new items, please wait...";
                    docIndex.Close();                    
                }
                docIndex = null;
                // Clearing the index makes progress requests fall back to the status text, and
                // happens even when the import threw.
                session["DocumentIndex"] = null;

                if (exception == null)
                {
                    // For example, 12 items give "Ended with 12 new items imported."; a failure
                    // shows the "Exception: " text instead.
                    session["Status"] = "Ended with " + totalImported + " new items imported.";
                }
                else
                {
                    session["Status"] = exception;
                }
                session["currentop"] = "none";
            }
        }


        private IAsyncResult StartAsyncImport(Configuration conf, IndexableSourceRecord idxSourceRecord)
        {
            // Delegate BeginInvoke runs DoImport on a thread-pool thread and calls AsyncImportEnd
            // when it finishes.
            return new StartImportDelegate(this.DoImport).BeginInvoke(conf, idxSourceRecord, new AsyncCallback(AsyncImportEnd), null);
        }

        private void AsyncImportEnd(IAsyncResult ar)
        {
            // EndInvoke completes the asynchronous call and rethrows anything DoImport let escape;
            // DoImport catches exceptions from the import itself.
            StartImportDelegate del = (StartImportDelegate)((AsyncResult)ar).AsyncDelegate;
            del.EndInvoke(ar);

        }

        private IAsyncResult StartAsyncDelete(Configuration conf, string idxSourceRecord)
        {
            return new StartDeleteDelegate(this.DoDelete).BeginInvoke(conf, idxSourceRecord, new AsyncCallback(AsyncDeleteEnd), null);
        }

        private void AsyncDeleteEnd(IAsyncResult ar)
        {
            StartDeleteDelegate del = (StartDeleteDelegate)((AsyncResult)ar).AsyncDelegate;
            del.EndInvoke(ar);

        }

        private void DoDelete(Configuration conf, string idxSourceRecord)
        {
            session["currentop"] = "delete";
            String exception=null;
            DocumentIndex docIndex = null;
            try
            {
                docIndex = new DocumentIndex(conf);
                session["DocumentIndex"] = docIndex;
                // Uses the overload that searches this already open index instead of opening a
                // second one; an unmatched selection passes null to RemoveSource.
                docIndex.RemoveSource(GetIndexableSourceRecordFromSelectedItem(docIndex,idxSourceRecord));
            }
            catch (Exception e)
            {
                exception = "Exception: " + e.Message;
            }
            finally
            {
                if (docIndex != null)
                {
                    session["DeleteStatus"] = "Please wait...";
                    docIndex.Close();
                }
                docIndex = null;
                session["DocumentIndex"] = null;

                if (exception == null)
                {
                    session["DeleteStatus"] = "Deleted source.";
                }
                else
                {
                    session["DeleteStatus"] = exception;
                }
                session["currentop"] = "none";
            }
        }
    }
}
