using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using Zallavio.SearchEngine.Admin;

namespace Zallavio.SearchEngine.Admin
{
	public class Global : System.Web.HttpApplication
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public Global()
		{
			InitializeComponent();
		}	
		
		protected void Application_Start(Object sender, EventArgs e)
		{

		}
 
		protected void Session_Start(Object sender, EventArgs e)
		{

		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Writes the last unhandled error, plus the inner exception's message and stack, to the
		/// Application log as an Error under the ".NET Runtime" source.
		/// </summary>
		protected void Application_Error(Object sender, EventArgs e)
		{
			try
			{
				Exception ex = Server.GetLastError();

				string s = ex.ToString();
				Exception inner = ex.InnerException;
				string InnerMsg = "";
				if (inner != null)
				{
					InnerMsg = inner.Message + " " + inner.StackTrace;
				}

				if (!System.Diagnostics.EventLog.SourceExists(".NET Runtime"))
					System.Diagnostics.EventLog.CreateEventSource(".NET Runtime","Application");
        
				System.Diagnostics.EventLog log = new System.Diagnostics.EventLog();
				log.Source = ".NET Runtime";
				// ex.ToString() already includes the stack trace, so the outer stack appears twice
				// in the entry.
				log.WriteEntry(s +" "+ ex.StackTrace + " \r\n\r\nInner: "+ InnerMsg,
							   System.Diagnostics.EventLogEntryType.Error);
			}
			catch (System.Security.SecurityException)
			{
				// This error is thrown if the web application does not have
				// the correct permissions to either:
				// 1. Find the Event Source (i.e. ".NET Runtime")
				// 2. Register a new Event Source (if it did not exist)
				// 3. Write to the Event Log
				// As when creating it, the Windows User Account
				// deploying the web application needs permissions to create
				// new Event Sources when running locally.
			}
		}

		protected void Session_End(Object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Logs the hosting environment's shutdown reason with the current call stack as an Error
		/// entry.
		/// </summary>
		protected void Application_End(Object sender, EventArgs e)
		{
			try
			{
				//Mono keeps no shutdown message or stack: record the reason it gives and the stack here.
				string shutDownMessage = System.Web.Hosting.HostingEnvironment.ShutdownReason.ToString();
				// This is the stack of this handler call, not of whatever triggered the shutdown.
				string shutDownStack = Environment.StackTrace;

				if (!System.Diagnostics.EventLog.SourceExists(".NET Runtime"))
					System.Diagnostics.EventLog.CreateEventSource(".NET Runtime","Application");
        
				System.Diagnostics.EventLog log = new System.Diagnostics.EventLog();
				log.Source = ".NET Runtime";
				log.WriteEntry( 
					String.Format("\r\n\r\n_shutDownMessage={0}\r\n\r\n_shutDownStack={1}",   
					shutDownMessage,    
					shutDownStack), System.Diagnostics.EventLogEntryType.Error);
			}
			catch (System.Security.SecurityException)
			{
				// This error is thrown if the web application does not have
				// the correct permissions to either:
				// 1. Find the Event Source (i.e. ".NET Runtime")
				// 2. Register a new Event Source (if it did not exist)
				// 3. Write to the Event Log
				// As when creating it, the Windows User Account
				// deploying the web application needs permissions to create
				// new Event Sources when running locally.
			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
