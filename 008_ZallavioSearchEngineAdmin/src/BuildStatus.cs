using System;
using System.Web;
using Zallavio.SearchEngine.Documents;
using Zallavio.SearchEngine.Index;

namespace Zallavio.SearchEngine.Admin
{
    /// <summary>
    /// Models the current status of the indexation within the background thread.
    /// </summary>
    public class BuildStatus
    {
        /// <summary>
        /// Started and Finished are set by Start and Finish. The Finished setter can change
        /// Finished on its own.
        /// </summary>
        private bool buildStarted;
        private bool buildFinished;
        private DocumentIndex docIndex;
        private String exception;
        
        public bool Started
        {
            get{return buildStarted;}
        }

        public bool Finished
        {
            get { return buildFinished; }
            set { buildFinished = value; }
        }

        public DocumentIndex DocIndex
        {
            get { return docIndex; }
            set { docIndex = value; }
        }

        public String Exception
        {
            get { return exception; }
        }

        /// <summary>
        /// Default class constructor.
        /// </summary>
        public BuildStatus()
        {
            buildStarted = false;
            buildFinished = false;
            docIndex = null;
            exception = null;
        }

        /// <summary>
        /// Methods that marks when the background process has started.
        /// </summary>
        public void Start()
        {
            // Clears the finish flag and any earlier error, so a new run does not report the
            // previous result.
            buildStarted = true;
            buildFinished = false;
            exception = null;
        }

        /// <summary>
        /// Method that marks that the background process has finished.
        /// </summary>
        public void Finish(String exception)
        {
            // A null exception means the build ended without error.
            buildStarted = false;
            buildFinished = true;
            this.exception = exception;
        }

        /// <summary>
        /// Leaves Exception untouched, so after Start it stays null.
        /// </summary>
        public void Finish() //this overload is for the plugin, as it closes index on the UI thread, 
                             //and so wont pass exception to BuildStatus
        {
            buildStarted = false;
            buildFinished = true;
        }

    }
}
