/*
 * Starts an index build on a background thread and shows its progress by having the browser reload
 * the page every refreshPeriod milliseconds. Build state lives in one BuildStatus held in
 * Application state, so every session and every reload sees the same build. The worker thread
 * calls Start, stores the DocumentIndex there and calls Finish, while each reload reads Started,
 * Finished, progress and Exception. Reader errors raised during the build are collected once per
 * URI into a text list and a URI list, which are copied into session so later reloads can show
 * them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Documents;
using System.Runtime.Remoting.Messaging;

namespace Zallavio.SearchEngine.Admin
{
	/// <summary>
	/// UI of build index page.
	/// </summary>
	public class BuildIndex : AdminWebPage
	{
        /// <summary>
        /// Milliseconds before the browser reloads: 2000 means a poll every two seconds.
        /// </summary>
        private int refreshPeriod = 2000;
        private Builder builder = new Builder();
        internal ArrayList UriAddedToReaderExceptionList = new ArrayList();
		internal string ReaderExceptionList = "";

        private delegate void BuildDelegate();

        protected System.Web.UI.WebControls.Button BuildButton;
        protected System.Web.UI.WebControls.Label BuildProgress;
        protected System.Web.UI.WebControls.Button CancelButton;
        protected System.Web.UI.WebControls.TextBox BuildLogViewerTB;

        /// <summary>
        /// Created on first access and kept in Application state, so it outlives this page instance
        /// and is seen by all sessions.
        /// </summary>
        public BuildStatus BuildStatus
        {
            get 
            { 
                if (this.Application["BuildStatus"] == null)
                    this.Application["BuildStatus"] = new BuildStatus();
                return (BuildStatus)this.Application["BuildStatus"]; 
            }
        }

        private void Page_Load(object sender, System.EventArgs e)
		{
            this.Setup();
            this.BuildButton.Attributes["onClick"] = "blockUnload=true";
            this.CancelButton.Attributes["onClick"] = "blockUnload=true";
			
            if (!Page.IsPostBack)
			{//This is first time page has loaded
                // Prepends buildCancelled=true so the reload timer registered by DelayReload does
                // not replace the page after Cancel is pressed.
                this.CancelButton.Attributes["onclick"] = "buildCancelled=true;" +  this.CancelButton.Attributes["onclick"];
				
                // A first load restores the collected errors from session. When no build is
                // running, the session copies are cleared, but this request still shows the
                // restored values.
                ReaderExceptionList = (string)Session["ReaderExceptionsListStr"];
                UriAddedToReaderExceptionList = (ArrayList)Session["ReaderExceptionURIs"];

                if (!this.BuildStatus.Started)
                {
                    Session["ReaderExceptionsListStr"] = "";
                    Session["ReaderExceptionURIs"] = null;
                }

                
				CancelButton.Enabled = false;
			}
			else
			{ 
                // On postback the fields still hold their initial values, an empty string and a
                // new empty list, and these replace the session copies.
                if (ReaderExceptionList != null)
                    Session["ReaderExceptionsListStr"] = ReaderExceptionList;
                if (UriAddedToReaderExceptionList != null)
                    Session["ReaderExceptionURIs"] = UriAddedToReaderExceptionList;
                
			}
           //The above occurs regardless
            if ((this.BuildStatus != null) && (this.BuildStatus.Started))//This stops a double post back from starting 2 builds!
			{
				//document is being built - start below line of code  polling madness!!
				CancelButton.Enabled = true;
				string buildingMessage;

				int progress = 0;

				// Each reload during a build registers the next timed reload, which keeps the
				// polling going.
				DelayReload();
                if (this.BuildStatus.DocIndex != null)
                    progress = this.BuildStatus.DocIndex.Progress;
             
                // At 100 percent, or once cancelled, the percentage is replaced by a saving
                // message.
                if(progress == 100 || (this.BuildStatus.DocIndex != null && this.BuildStatus.DocIndex.Cancelled))
                {
                    buildingMessage = "Please wait, saving...";
                }
                else
                {
                    buildingMessage = "Please wait, indexing... "
						+ progress
						+ "% done. <br />("
						+ (this.BuildStatus.DocIndex != null ? this.BuildStatus.DocIndex.BuildStatus : "")
						+ ")";
                }

                
                // Draws a bar as two cells whose widths add up to 100 percent: at 40 percent
                // progress the shaded cell is 40% wide and the other 60%.
                BuildLogViewerTB.Text = "<table border='0' width='100%' height='100%'><tr><td valign='middle'><table class='groupTable' border='0' width='100%' height='16'><tr><td width='"
						   + progress
						   + "%' style='background-color:#DBE4F3;'></td><td width='"
						   + (100-progress)
						   + "%' ></td></tr></table></td></tr></table>";

                BuildProgress.Text = buildingMessage;
                
				this.BuildButton.Enabled = false;

			}
            else
            {
                // Finished is reset after it is shown, so the finish message appears on one load
                // only. An Exception text set by Finish(string) replaces the plain message.
                if( (this.BuildStatus != null) && (this.BuildStatus.Finished))
                {
                    this.BuildButton.Enabled = true;
                    this.CancelButton.Enabled = false;
                    this.BuildProgress.Text = "Build finished.";
                    this.BuildStatus.Finished = false;

                    if (this.BuildStatus.Exception != null) 
                        this.BuildProgress.Text = this.BuildStatus.Exception;

                    if (ReaderExceptionList!= "")
                    {
                        this.BuildLogViewerTB.Text += "<br><br><b>During processing, the following web-site errors occurred:</b><br>" + this.ReaderExceptionList;
                    }
                }
            }            
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.BuildButton.Click += new System.EventHandler(this.Button1_Click);
			this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		
		
		/// <summary>
		/// Register startup script tp tell browser to repoll in a sec time.
		/// </summary>
		private void Button1_Click(object sender, System.EventArgs e)
		{
            // Start is called on the worker thread, so Started may still be false when this
            // request ends. The button is disabled here and a reload scheduled so a later poll
            // sees the running build.
            BuildAsync();
			BuildButton.Enabled = false;

			DelayReload();
		}

		private void CancelButton_Click(object sender, System.EventArgs e)
		{
            this.BuildStatus.DocIndex.Cancel();
		}

		/// <summary>
		/// Tells browser to reload after a number of milliseconds specified by <see cref="refreshPeriod" />
		/// </summary>
		private void DelayReload()
		{
            // Registered under the key repost, so it is added once per request even if both
            // Page_Load and the click handler call this; location.replace reloads without adding a
            // history entry.
            Page.RegisterStartupScript("repost",
                "<script>var buildCancelled=false;"
				+ "setTimeout('reloadPage()', " // in X millisecs
				+ refreshPeriod
				+ "); function reloadPage(){blockUnload=true;if(!buildCancelled)location.replace('BuildIndex.aspx');}"
				+ "</script>");
		}

        private IAsyncResult BuildAsync()
        {
            BuildDelegate bd = new BuildDelegate(Build);
            // BeginInvoke runs Build on a thread-pool thread and returns at once, so the request
            // ends while the build goes on; MyBuildCallback runs when Build returns.
            IAsyncResult ar = bd.BeginInvoke(new AsyncCallback(MyBuildCallback), null);
            return (ar);
        }

        private void MyBuildCallback(IAsyncResult ar)
        {
            AsyncResult result = (AsyncResult)ar;
            BuildDelegate bd = (BuildDelegate)result.AsyncDelegate;
            // EndInvoke completes the call and rethrows anything that escaped Build, whose main
            // steps catch their own exceptions.
            bd.EndInvoke(ar);
        }

        /// <summary>
        /// Builds the <see cref="DocumentIndex" />.
        /// </summary>
        private void Build()
        {
            DocumentIndex index = null;
            try
            {
                // Reloaded on the worker thread so the build uses the settings stored when it
                // starts.
                new ConfigurationManager(IndexDirectory.AbsoluteFilePath).RetrieveConfiguration(this.Configuration);
                
                BuildStatus.Start();

                index = new DocumentIndex(this.Configuration);
                // Stored before building so polling requests can read the progress and the Cancel
                // button can reach the index.
                this.BuildStatus.DocIndex = index;

                index.ReaderExceptionOccurred
                    += new ReaderExceptionOccurredEventHandler(this.ReaderExceptionHandler);

                this.builder.Build(index);

                BuildStatus.Finish();
            }
            catch (Exception e)
            {
                // The message is kept in BuildStatus, and the next reload shows it in place of the
                // finished text.
                BuildStatus.Finish("Sorry, an exception has occurred: " + e.Message + "<br>");
            }

            // An exception before the index is created leaves index null, and then there is no
            // handler to remove.
            if (index != null)
                index.ReaderExceptionOccurred
                    -= new ReaderExceptionOccurredEventHandler(this.ReaderExceptionHandler);
        }

        private void ReaderExceptionHandler(object sender, ReaderExceptionOccurredEventArgs e)
        {
            bool alreadyAdded = false;
            // Compares by AbsoluteUri, so an address that fails several times in one build is
            // reported once.
            foreach (Uri i in this.UriAddedToReaderExceptionList)
            {
                if (i.AbsoluteUri == e.Uri.AbsoluteUri)
                {
                    alreadyAdded = true;
                    break;
                }
            }

            if (!alreadyAdded)
            {
                StringBuilder sb = new StringBuilder(this.ReaderExceptionList);
                string[] messageFromHelper = ExceptionMessage.GetResponseWhenReaderExceptionOccurred(e.WebException);
                ExceptionMessage.FormatMessage(sb, messageFromHelper, e);
                this.ReaderExceptionList = sb.ToString();
                this.UriAddedToReaderExceptionList.Add(e.Uri);

                //these are used because FF randomly doesn't retain the values of _ReaderExceptionList between pollings
                this.Session["ReaderExceptionsListStr"] = this.ReaderExceptionList;
                this.Session["ReaderExceptionURIs"] = this.UriAddedToReaderExceptionList;

            }
        }
    }
}
