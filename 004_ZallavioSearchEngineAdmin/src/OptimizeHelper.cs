/*
 * Plain-text endpoint for optimizing the index in the background and polling that work. A func of
 * StartOptimization loads configuration from the session's index directory and runs DoOptimization
 * through an asynchronous delegate. While that runs, the DocumentIndex sits in the session so
 * GetProgress can report its percentage; once it is cleared, GetProgress returns the final Status
 * text instead. GetCurrentOp reports the session's currentop, or "none" when unset. Any exception
 * while handling a request is written back as "~Exception/" followed by its message.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Collections;

using System.Web;
using System.Web.SessionState;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Web;
using Zallavio.SearchEngine.Security;

namespace Zallavio.SearchEngine.Admin
{
	/// <summary>
	/// Runs index optimization asynchronously, as it
	/// takes a long time to complete, and reports its progress
	/// through the session.
	/// </summary>
	public class OptimizeHelper
	{
		ArrayList loggedUris = new ArrayList();

		private HttpSessionState session;
		private HttpRequest request;
		/// <summary>
		/// Unlike the page version, this refreshes the stored path's resolver on every access.
		/// </summary>
		protected FlexiFilePath IndexDirectory 
		{ 
			get
			{
				if (session["IndexDirectory"] == null)
				{
					string dir = "~/IndexDirectory";
					if (ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"] != null &&
						ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"].Length > 0)
						dir = ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"];
					
					FlexiFilePath path = new FlexiFilePath(
						dir, 
						request);

					session["IndexDirectory"] = path;
				}
				else
				{
					((FlexiFilePath)session["IndexDirectory"]).UpdateResolver(request);
				}
		
				return session["IndexDirectory"] as FlexiFilePath;
			}
			set
			{
				session["IndexDirectory"] = value;
			}
		}

		public void ProcessRequest( HttpContext ctx )
		{
			ctx.Response.ContentType = "text/plain";

			// Kept in fields because IndexDirectory and the background optimization read them
			// after this call returns.
			session = ctx.Session;
			request = ctx.Request;

			try
			{
				if ( ctx.Request.Params["func"] == "StartOptimization" )
				{
					Configuration conf = new Configuration();
					ConfigurationManager confman = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
					confman.RetrieveConfiguration(conf);
					StartAsyncOptimization(conf);
					ctx.Response.Write("Started");
				}
				else if ( ctx.Request.Params["func"] == "GetProgress" )
				{
					DocumentIndex docIndex = session["DocumentIndex"] as DocumentIndex;
					if (docIndex != null)
						ctx.Response.Write(docIndex.OptimizeProgress + "%");
					else
						ctx.Response.Write(session["Status"] as string);
				}
				else if ( ctx.Request.Params["func"] == "GetCurrentOp" )
				{
					string currentop = session["currentop"] as string;
					if (currentop == null) currentop = "none";
					ctx.Response.Write(currentop);
				}
			}
			catch (Exception ex)
			{
				ctx.Response.Write("~Exception/"+ex.Message + "\n");				
			}
			finally
			{
				ctx.Response.Flush();
			}
		}

		private delegate void StartDelegate(Configuration conf);
		
		private void DoOptimization(Configuration conf)
		{
			session["currentop"] = "optimization";
			string exception = null;
			DocumentIndex docIndex = null;
			try
			{
				docIndex = new DocumentIndex(conf);
				// Published to the session so GetProgress can read OptimizeProgress while Optimize
				// runs.
				session["DocumentIndex"] = docIndex;
				
				docIndex.Optimize();
			}
			catch (Exception e)
			{
				exception = "Exception: " + e.Message;
			}
			finally
			{
				// Status is set only after DocumentIndex is cleared, so GetProgress moves from the
				// percentage to the status text.
				if (docIndex != null)
				{
					session["Status"] = "Closing...";
					docIndex.Close();
				}
				docIndex = null;
				session["DocumentIndex"] = null;

				if (exception == null)
					session["Status"] = "Optimized index successfully.";
				else
					session["Status"] = exception;


				session["currentop"] = "none";
			}
		}

		private IAsyncResult StartAsyncOptimization(Configuration conf)
		{
			StartDelegate d = new StartDelegate(this.DoOptimization);
			
			// BeginInvoke runs DoOptimization asynchronously and calls AsyncEnd when it completes.
			return d.BeginInvoke(conf,new AsyncCallback(this.AsyncEnd),null);
		}

		private void AsyncEnd( IAsyncResult ar )
		{
			StartDelegate d;
			
			AsyncResult asyncResult = (AsyncResult)ar;
			d = (StartDelegate) asyncResult.AsyncDelegate;

			// EndInvoke finishes the call begun by BeginInvoke and rethrows any exception that
			// escaped DoOptimization.
			d.EndInvoke( ar );
		}
	}
}
