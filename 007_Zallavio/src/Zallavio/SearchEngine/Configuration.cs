using System;
using System.Collections;
using System.Net;
using Zallavio.SearchEngine.Events;
using Zallavio.SearchEngine.Web.ConfigurationEditor;

namespace Zallavio.SearchEngine
{
    /// <summary>
    /// Settings of one index. The properties marked with ConfigurationPropertyAttribute are the
    /// editable settings that ConfigurationManager keeps in the index directory.
    /// </summary>
    public class Configuration
    {
        private string indexDirectory = "";
        private bool logging;
        private string eventHandlerAssemblyPath = "";
        private string smtpMailServer = "";
        private string emailFrom = "";
        private string emailTo = "";
        private readonly Hashtable websiteCredentials = new Hashtable();
        private IWebProxy webProxy;
        private bool webProxySet;
        private CentralEventDispatcher centralEventDispatcher;

        /// <summary>
        /// The folder of the index; relative paths are taken from the current directory.
        /// </summary>
        public string IndexDirectory
        {
            get { return indexDirectory; }
            set { indexDirectory = value; }
        }

        [ConfigurationProperty("Logging", false, "Write the engine's log (log.txt) in the index directory.", ConfigurationPropertyAttribute.DataType.String, null, null, null, null)]
        public bool Logging
        {
            get { return logging; }
            set { logging = value; }
        }

        [ConfigurationProperty("Event handler assembly", "", "Path of a plug-in assembly holding Zallavio.SearchEngine.ExternalEventHandler (relative paths are taken from the index directory). Empty: no plug-in.", ConfigurationPropertyAttribute.DataType.String, null, null, null, null)]
        public string EventHandlerAssemblyPath
        {
            get { return eventHandlerAssemblyPath; }
            set { eventHandlerAssemblyPath = value ?? ""; }
        }

        [ConfigurationProperty("SMTP mail server", "", "The mail server that reports are sent through, as host or host:port. Empty: no mail.", ConfigurationPropertyAttribute.DataType.String, null, null, null, null)]
        public string SmtpMailServer
        {
            get { return smtpMailServer; }
            set { smtpMailServer = value ?? ""; }
        }

        [ConfigurationProperty("Report sender", "", "The address that reports are sent from.", ConfigurationPropertyAttribute.DataType.String, null, null, null, null)]
        public string EmailFrom
        {
            get { return emailFrom; }
            set { emailFrom = value ?? ""; }
        }

        [ConfigurationProperty("Report recipient", "", "The address that reports are sent to.", ConfigurationPropertyAttribute.DataType.String, null, null, null, null)]
        public string EmailTo
        {
            get { return emailTo; }
            set { emailTo = value ?? ""; }
        }

        /// <summary>
        /// Credentials for protected sites: key = a site address (or a prefix of the addresses it
        /// covers), value = a Utils.ResourceCredentials.
        /// </summary>
        public Hashtable WebsiteCredentials
        {
            get { return websiteCredentials; }
        }

        public bool WebProxySet
        {
            get { return webProxySet; }
        }

        /// <summary>
        /// The proxy that crawling goes through; null = direct.
        /// </summary>
        public IWebProxy WebProxy
        {
            get { return webProxy; }
            set
            {
                webProxy = value;
                webProxySet = true;
            }
        }

        /// <summary>
        /// Dispatches the engine's events to the plug-in named by EventHandlerAssemblyPath.
        /// </summary>
        public CentralEventDispatcher CentralEventDispatcher
        {
            get
            {
                lock (websiteCredentials)
                {
                    if (centralEventDispatcher == null)
                        centralEventDispatcher = new CentralEventDispatcher(this);
                    return centralEventDispatcher;
                }
            }
        }
    }
}
