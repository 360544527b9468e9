/*
 * Application class whose one working handler, Application_End, records why ASP.NET shut the
 * application down. It reads the private HttpRuntime singleton and that object's shutdown message
 * and stack through reflection, then writes both as one Error entry to the Windows Application
 * event log. The other handlers are empty.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using Zallavio.SearchEngine.Web;


namespace Zallavio.SearchEngine.Admin
{
	public class Global : System.Web.HttpApplication
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Creates the components container when the application object is constructed.
		/// </summary>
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

		protected void Application_Error(Object sender, EventArgs e)
		{

		}

		protected void Session_End(Object sender, EventArgs e)
		{

		}

		protected void Application_End(Object sender, EventArgs e)
		{
            // A SecurityException from the reflection or event log calls ends the handler
            // silently; other exceptions are not caught here.
            try
            {
                // get the HttpRuntime
                HttpRuntime runtime = (HttpRuntime)typeof(HttpRuntime).InvokeMember("_theRuntime",
                          System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.Static, null, null, null);

                // If the runtime field reads as null, nothing is logged.
                if (runtime != null)
                {
                    string shutDownMessage = (string)runtime.GetType().InvokeMember("_shutDownMessage",
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.Instance, null, runtime, null);

                    string shutDownStack = (string)runtime.GetType().InvokeMember("_shutDownStack",
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.Instance, null, runtime, null);

                    // Entries are written under the .NET Runtime source, which is first registered
                    // in the Application log if it does not exist.
                    string eventSourceName = ".NET Runtime";

                    if (!System.Diagnostics.EventLog.SourceExists(eventSourceName))
                    {
                        System.Diagnostics.EventLog.CreateEventSource(eventSourceName, "Application");
                    }

                    System.Diagnostics.EventLog log = new System.Diagnostics.EventLog();
                    log.Source = eventSourceName;
                    log.WriteEntry(string.Format("\r\n\r\n_shutDownMessage={0}\r\n\r\n_shutDownStack={1}", shutDownMessage, shutDownStack), System.Diagnostics.EventLogEntryType.Error);
                }
            }
            catch (System.Security.SecurityException)
            {
            }
        }

		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
