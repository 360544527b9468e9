/*
 * Runs index optimization on a thread-pool thread and answers the admin page's polling requests
 * about it. StartOptimization loads the configuration from the session's index directory, starts
 * DoOptimization through delegate BeginInvoke and replies "Started" at once. While the worker
 * runs, the open index sits in session under "DocumentIndex" so GetProgress can report its
 * OptimizeProgress percentage; afterwards the worker clears that key and leaves a result in
 * "Status". "currentop" names the running operation, or is absent.
 */
using System;
using System.Collections;
using System.Runtime.Remoting.Messaging;
using System.Web;
using System.Web.SessionState;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Documents;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Index.IndexableSources;
using Zallavio.SearchEngine.Web;

namespace Zallavio.SearchEngine.Admin
{
    public class OptimizeHelper
    {
        private ArrayList loggedUris = new ArrayList();
        private delegate void StartDelegate(Configuration conf);

        private HttpSessionState session;
        private HttpRequest request;

        /// <summary>
        /// Shares the "IndexDirectory" session key with the admin pages and the import helper,
        /// rebinding the stored path to the current request on each read.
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

        public void ProcessRequest(HttpContext ctx)
        {
            ctx.Response.ContentType = "text/plain";
            // Kept on the instance because both IndexDirectory and the background worker reach the
            // session through these fields.
            session = ctx.Session;
            request = ctx.Request;
            
            try
            {
                if (ctx.Request.Params["func"] == "StartOptimization")
                {
                    Configuration conf = new Configuration();
                    ConfigurationManager configurationManager = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
                    configurationManager.RetrieveConfiguration(conf);
                    StartAsyncOptimization(conf);
                    ctx.Response.Write("Started");
                }
                else if (ctx.Request.Params["func"] == "GetProgress")
                {
                    DocumentIndex ix = session["DocumentIndex"] as DocumentIndex;
                    if (ix != null)
                    {
                        // For example, a progress value of 40 is written as "40%".
                        ctx.Response.Write(ix.OptimizeProgress + "%");
                    }
                    else
                    {
                        // No index in session means the worker has finished or never ran; the as
                        // cast gives null instead of throwing when no status was ever stored.
                        ctx.Response.Write(session["Status"] as string);
                    }
                }
                else if (ctx.Request.Params["func"] == "GetCurrentOp")
                {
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
                // Failures come back as text prefixed "~Exception/" rather than as a failed HTTP
                // response.
                ctx.Response.Write("~Exception/" + e.Message +
                    "\n");
            }
            finally
            {
                ctx.Response.Flush();
            }
        }

        private void DoOptimization(Configuration conf)
        {
            session["currentop"] = "optimization";
            String exception = null;
            DocumentIndex docIndex=null;
            try
            {               
                docIndex = new DocumentIndex(conf);
                // Stored before Optimize so progress requests can read the running index.
                session["DocumentIndex"] = docIndex;
                docIndex.Optimize();
            }
            catch (Exception e)
            {
                exception = "Exception: " + e.Message;
            }
            finally
            {
                if (docIndex != null)
                {
                    // Shown while the index closes; overwritten with the final result below.
                    session["Status"] = "Closing...";
                    docIndex.Close();                    
                }
                docIndex = null;
                // Cleared even after a failure, so GetProgress switches from the percentage to the
                // status text.
                session["DocumentIndex"] = null;

                if (exception == null)
                {
                    session["Status"] = "Optimized index successfully.";
                }
                else
                {
                    session["Status"] = exception;
                }
                session["currentop"] = "none";
            }
        }


        private IAsyncResult StartAsyncOptimization(Configuration conf)
        {
            // AsyncEnd runs on completion and calls EndInvoke to finish the asynchronous call.
            return new StartDelegate(this.DoOptimization).BeginInvoke(conf, new AsyncCallback(AsyncEnd), null);
        }

        private void AsyncEnd(IAsyncResult ar)
        {
            StartDelegate del = (StartDelegate)((AsyncResult)ar).AsyncDelegate;
            del.EndInvoke(ar);

        }
    }
}
