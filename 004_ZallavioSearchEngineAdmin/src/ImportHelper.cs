/*
 * Handler for background requests from the import page. ProcessRequest dispatches on the func
 * parameter to start, poll or stop an import, delete a source, list sources, count their
 * documents, or read back a source's saved parameters, replying in plain text. Imports and deletes
 * run on a thread-pool thread through delegate BeginInvoke and report through session keys.
 * DocumentIndex holds the running index so polls can read progress or cancel it; Status and
 * DeleteStatus hold the final text; currentop names the running operation; exceptionLog gathers
 * reader errors. Each helper loads the configuration from the session's index directory and closes
 * any index it opens.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Index.IndexableSources;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.Web;


namespace Zallavio.SearchEngine.Admin
{
	public class ImportHelper
	{
		/// <summary>
		/// Signatures used only to run DoImport and DoDelete asynchronously through BeginInvoke.
		/// </summary>
		private delegate void StartImportDelegate(Configuration conf, IndexableSourceRecord idxSourceRecord);
		private delegate void StartDeleteDelegate(Configuration conf, string idxSourceRecord);

		/// <summary>
		/// Both are captured by ProcessRequest, so it must run before IndexDirectory or the
		/// background operations are used; the background thread keeps using the captured session.
		/// </summary>
		private HttpSessionState session;
		private HttpRequest request;

		/// <summary>
		/// On first use, builds the path from the default-directory app setting when that setting
		/// is non-empty, otherwise from ~/IndexDirectory, and caches it in the session. Later calls
		/// refresh its resolver with the current request.
		/// </summary>
		protected FlexiFilePath IndexDirectory
		{
			get
			{
				if (session["IndexDirectory"] == null)
				{
					string path = "~/IndexDirectory";
					if (ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"] != null && ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"].Length > 0)
					{
						path = ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"];
					}
					FlexiFilePath fileDir = new FlexiFilePath(path,request);
					session["IndexDirectory"] = fileDir;
				}
				else
				{
					(session["IndexDirectory"] as FlexiFilePath).UpdateResolver(request);
				}
				return session["IndexDirectory"] as FlexiFilePath;
			}
			set
			{
				session["IndexDirectory"] = value;
			}			
		}

		/// <summary>
		/// Loads the configuration from the index directory and opens an index only to look up the
		/// record, closing it in finally.
		/// </summary>
		private IndexableSourceRecord GetIndexableSourceRecordFromSelectedItem(string selected)
		{
			Configuration conf = new Configuration();
			ConfigurationManager cm = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
			cm.RetrieveConfiguration(conf);

			DocumentIndex idx = null;
			IndexableSourceRecord record = null;
			try{
				idx = new DocumentIndex(conf);
				record = GetIndexableSourceRecordFromSelectedItem(idx, selected);
			}
			finally{
				if(idx != null)
					idx.Close();
			}
			return record;
		}


		/// <summary>
		/// Matches the selected text against each stored record's ToString. The text All yields an
		/// AllIndexableSourceRecords; null or no match yields null.
		/// </summary>
		private IndexableSourceRecord GetIndexableSourceRecordFromSelectedItem(DocumentIndex idx, string selected)
		{		
			ArrayList records = idx.GetIndexableSourceRecords();
			IndexableSourceRecord myRecord = null;
			if(selected != null)		
			{	
				if (selected != "All")
				{
					foreach(IndexableSourceRecord record in records)
					{
						if(record.ToString() == selected)
						{
							myRecord = record;
							break;
						}
					}
				}
				else
				{
					myRecord = new AllIndexableSourceRecords();
				}
			}
			return myRecord;
		}


		/// <summary>
		/// Every reply is plain text; func values that match no branch write nothing.
		/// </summary>
		public void ProcessRequest(HttpContext ctx)
		{
			ctx.Response.ContentType = "text/plain";
			this.session = ctx.Session;
			this.request = ctx.Request;
			try{
				if(ctx.Request.Params["func"] == "StartImport" || ctx.Request.Params["func"] == "Reimport")
				{				
					IndexableSourceRecord idxSourceRecord;
					if (ctx.Request.Params["func"] == "StartImport")
					{
						//we're starting a new import
						idxSourceRecord = CreateIndexableSourceRecord(ctx.Request.Params);	
					}
					else
					{
						//we're starting a repeat of an old import
						idxSourceRecord = GetIndexableSourceRecordFromSelectedItem(ctx.Request.Params["listItem"]);
					}
					// A new import starts with an empty reader exception log and forgets the URIs
					// logged by the previous run.
					session["exceptionLog"] = "";
					loggedUris.Clear();

					Configuration conf = new Configuration();
					ConfigurationManager cm = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
					cm.RetrieveConfiguration(conf);						
					StartAsyncImport(conf, idxSourceRecord);
					ctx.Response.Write("Started");
				}
				else if(ctx.Request.Params["func"] == "GetImportProgress")
				{										
					DocumentIndex idx = session["DocumentIndex"] as DocumentIndex;
					// While an index is in the session and not cancelled, the live count is
					// reported. After cancelling, or once DoImport clears the key, the Status text
					// is shown instead.
					if( idx != null && idx.Cancelled == false)
					{
						ctx.Response.Write("Importing: " + idx.ItemsImported + " items imported...");
					}
					else
					{
						ctx.Response.Write(session["Status"] as string);
					}
				}
				else if(ctx.Request.Params["func"] == "StopImport")
				{				
					// Cancel only flags the index; DoImport checks the flag between sources, and
					// the session status tells the page to wait.
					DocumentIndex idx = session["DocumentIndex"] as DocumentIndex;
					if(idx != null)
					{
						idx.Cancel();
						session["Status"] = "Import stopping, please wait...";
					}
					else
					{
						ctx.Response.Write("Doesn't appear to be running, no object in session.");
					}
				}
				else if(ctx.Request.Params["func"] == "GetReaderExceptions")
				{
					ctx.Response.Write(session["exceptionLog"].ToString());
				}
				else if(ctx.Request.Params["func"] == "UpdateSources")
				{
					ctx.Response.Write(GetIndexableSourceRecordsAsString());
				}
				else if(ctx.Request.Params["func"] == "GetCount")
				{
					ctx.Response.Write(GetRecordCount(ctx.Request.Params["listItem"]));
				}
				else if(ctx.Request.Params["func"] == "Delete")
				{
					Configuration conf = new Configuration();
					ConfigurationManager cm = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
					cm.RetrieveConfiguration(conf);
					StartAsyncDelete(conf, ctx.Request.Params["listItem"]);
					ctx.Response.Write("Started");
				}
				else if(ctx.Request.Params["func"] == "GetDeleteProgress")
				{
					DocumentIndex idx = session["DocumentIndex"] as DocumentIndex;
					// Shares the DocumentIndex session key with imports, so it reports whichever
					// operation put its index there.
					if( idx != null)
					{
						ctx.Response.Write("Deleting: " + idx.PercentItemsDeleted + "% deleted...");
					}
					else
					{
						ctx.Response.Write(session["DeleteStatus"].ToString());
					}
				}
				else if(ctx.Request.Params["func"] == "ReadImportParams")
				{	
					ctx.Response.Write(ReadImportParams(ctx.Request.Params["listItem"], ctx.Request.Params["moreOptionsID"]));
				}
				else if(ctx.Request.Params["func"] == "GetCurrentOp")
				{
					string currentOp = session["currentop"] as string;
					if (currentOp == null)
						currentOp = "none";
					ctx.Response.Write (currentOp);
				}
			}
			catch (Exception exce)
			{
				//if something goes wrong, we need to tell the user via. the status textbox
				ctx.Response.Write("~Exception/" + exce.Message + "\n");
			}
			finally 
			{
				ctx.Response.Flush();
			}
		}

		/// <summary>
		/// Stores the record's extension data in the session under moreOptionsID plus _MoreOptions,
		/// the key CreateIndexableSourceRecord reads. Returns query, location, result URL, unique
		/// column and source type joined by backticks.
		/// </summary>
		private string ReadImportParams(string selected, string moreOptionsID)
		{
			IndexableSourceRecord record = GetIndexableSourceRecordFromSelectedItem(selected);
			session[moreOptionsID + "_MoreOptions"] = record.GetExtensionData();
			return record.Query + "`" + record.Location + "`" + record.ResultURL + "`" + record.UniqueColumn + "`" + record.SourceType;
		}


		/// <summary>
		/// Sums the document counts of records whose ToString equals selected, or of every record
		/// when selected is All; null gives 0.
		/// </summary>
		private int GetRecordCount(string selected)
		{
			Configuration conf = new Configuration();
			ConfigurationManager cm = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
			cm.RetrieveConfiguration(conf);

			int recordCount = 0;
			DocumentIndex idx = new DocumentIndex(conf);
			ArrayList records;
			try{
				records = idx.GetIndexableSourceRecords();
				if(selected != null)		
				{
					foreach(IndexableSourceRecord record in records)
					{
						if(record.ToString() == selected || selected == "All")
						{
							recordCount += idx.GetNumberOfDocumentsFromIndexableSource(record);
						}
					}
				}
			}
			finally{
				idx.Close();
			}
			return recordCount;
		}

		/// <summary>
		/// Joins the records' ToString values with a backtick between each pair and none at the
		/// end. Three records a, b and c give a`b`c, and no records give an empty string.
		/// </summary>
		private string GetIndexableSourceRecordsAsString()
		{
			Configuration conf = new Configuration();
			ConfigurationManager cm = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
			cm.RetrieveConfiguration(conf);

			DocumentIndex idx = new DocumentIndex(conf);
			ArrayList records;
			try{
				records = idx.GetIndexableSourceRecords();
			}
			finally{
				idx.Close();
			}
			string allRecords = "";
			int recordCount = 0;
			foreach(IndexableSourceRecord record in records)
			{
				allRecords += record.ToString();
				recordCount++;
				if(recordCount < records.Count)
					allRecords += "`";
			}	
			return allRecords;
		}

		private IndexableSourceRecord CreateIndexableSourceRecord(NameValueCollection formParams)
		{		
			// The type name is parsed ignoring case; an unknown name throws and reaches the client
			// through ProcessRequest's catch.
			SourceType type = (SourceType) Enum.Parse(typeof(SourceType),formParams["type"],true);
			IndexableSourceRecord record = IndexableSourceRecordFactory.CreateRecord(type,formParams["location"],formParams["query"],formParams["uniqueField"],formParams["resultURL"]);
			record.SetExtensionData(session[formParams["moreOptionsID"] + "_MoreOptions"] as Hashtable);
			return record;
		}

		private ArrayList loggedUris = new ArrayList();

		/// <summary>
		/// Raised on the import thread; RecordException updates the session log through the ref
		/// string and uses loggedUris.
		/// </summary>
		private void idx_ExceptionOccurred(object s, Zallavio.SearchEngine.Documents.ReaderExceptionOccurredEventArgs e)
		{
			string log = session["exceptionLog"].ToString();
			ExceptionMessage.RecordException(e, ref log, this.loggedUris);
			session["exceptionLog"] = log;
		}


		/// <summary>
		/// Runs on a thread-pool thread and reports only through the session.
		/// </summary>
		private void DoImport(Configuration conf, IndexableSourceRecord idxSourceRecord)
		{	
			session["currentop"] = "import";
			string error = null;
			DocumentIndex idx = null;
			ArrayList documents = new ArrayList();
			int newItems = 0;
			try
			{							
				idx = new DocumentIndex(conf); 
				// Published in the session so GetImportProgress and StopImport can reach the
				// running index.
				session["DocumentIndex"] = idx;
				idx.ReaderExceptionOccurred += new Zallavio.SearchEngine.Index.ReaderExceptionOccurredEventHandler (idx_ExceptionOccurred);

				// A record whose Location is All imports every stored source in turn, stopping
				// before the next source once cancelled.
				if(idxSourceRecord.Location == "All")
				{
					ArrayList records = idx.GetIndexableSourceRecords();
					foreach(IndexableSourceRecord record in records)
					{
						if(idx.Cancelled)
							break;
						documents.AddRange(idx.Import(record));
					}
				}
				else
				{
					documents = idx.Import(idxSourceRecord);
				}

				if(idx != null)
					newItems += idx.ItemsImported;
			}
			catch(Exception e)
			{
				error = "Exception: " + e.Message;
			}		
			finally
			{				
				// While Close runs, the status says Saving. The session entry is then cleared so
				// polls fall back to the final Status text, which is either the new item count or
				// the error.
				if(idx != null)
				{
					session["Status"] = "Saving...  " + newItems + " new items, please wait...";
					idx.Close();
				}
				idx = null;	
				session["DocumentIndex"] = null;
				if(error == null)
				{
					session["Status"] = "Ended with " + newItems + " new items imported.";
				}
				else
				{
					session["Status"] = error;
				}
				session["currentop"] = "none";
			}
		}


		IAsyncResult StartAsyncImport(Configuration conf, IndexableSourceRecord idxSourceRecord)
		{
			StartImportDelegate caller = new StartImportDelegate(DoImport);			

			// Returns at once; DoImport runs on a thread-pool thread and AsyncImportEnd is called
			// when it finishes.
			return caller.BeginInvoke(conf, idxSourceRecord, new AsyncCallback(AsyncImportEnd), null);
		}


		void AsyncImportEnd(IAsyncResult ar)
		{
			StartImportDelegate caller = (StartImportDelegate)((System.Runtime.Remoting.Messaging.AsyncResult)ar).AsyncDelegate;
			// EndInvoke completes the BeginInvoke call started in StartAsyncImport.
			caller.EndInvoke(ar);
		}



		

		IAsyncResult StartAsyncDelete(Configuration conf, string idxSourceRecord)
		{
			StartDeleteDelegate caller = new StartDeleteDelegate(DoDelete);			

			// Same pattern as StartAsyncImport, with DoDelete and AsyncDeleteEnd.
			return caller.BeginInvoke(conf, idxSourceRecord, new AsyncCallback(AsyncDeleteEnd), null);
		}


		void AsyncDeleteEnd(IAsyncResult ar)
		{
			StartDeleteDelegate caller = (StartDeleteDelegate)((System.Runtime.Remoting.Messaging.AsyncResult)ar).AsyncDelegate;
			caller.EndInvoke(ar);
		}




		/// <summary>
		/// Mirrors DoImport, reporting through DeleteStatus. It finds the record with the already
		/// open index, so All passes an AllIndexableSourceRecords to RemoveSource.
		/// </summary>
		private void DoDelete(Configuration conf, string idxSourceRecord)
		{
			session["currentop"] = "delete";
			string error = null;
			DocumentIndex idx = null;
			try
			{							
				idx = new DocumentIndex(conf); 
				session["DocumentIndex"] = idx;				
				idx.RemoveSource(GetIndexableSourceRecordFromSelectedItem(idx, idxSourceRecord));
			}
			catch(Exception e)
			{
				error = "Exception: " + e.Message;
			}		
			finally
			{					
				if(idx != null)
				{					
					session["DeleteStatus"] = "Please wait...";
					idx.Close();
				}
				idx = null;	
				session["DocumentIndex"] = null;
				if(error == null)
				{
					session["DeleteStatus"] = "Deleted source.";
				}
				else
				{
					session["DeleteStatus"] = error;
				}
				session["currentop"] = "none";
			}
		}
	}
}
