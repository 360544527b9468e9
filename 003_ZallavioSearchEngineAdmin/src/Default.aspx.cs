/*
 * Admin home page. It rejects Lite installations, embeds a test search box and lets the user
 * choose the index directory unless an app setting turns that off. It also shows the state of the
 * index in that directory. SetState loads the configuration from the current directory, asks a
 * DocumentIndex for its State and writes the status icon and message. It runs on each load and
 * again after the chooser changes the directory, falling back to priorIndexDirectory when the new
 * one does not exist.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Web;

namespace Zallavio.SearchEngine.Admin
{
	public class _default : AdminWebPage
	{
        public string directory;
        protected System.Web.UI.WebControls.HyperLink HLLocationCatgories;
        protected System.Web.UI.WebControls.HyperLink HLLocationCategories;
        protected System.Web.UI.WebControls.HyperLink HLBuildIndex;
        protected System.Web.UI.WebControls.HyperLink HLCrawl;
        protected System.Web.UI.WebControls.HyperLink HLconfiguration;
        protected System.Web.UI.WebControls.HyperLink Hyperlink1;
        protected System.Web.UI.WebControls.Label IdxMessage;
        protected System.Web.UI.WebControls.PlaceHolder StatusPlaceHolder;
        protected System.Web.UI.WebControls.HyperLink HLUri;
        protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
        protected System.Web.UI.WebControls.Button Button1;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Button Button2;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.HyperLink Hyperlink2;
        protected System.Web.UI.WebControls.Panel operationsPanel;
        protected IndexDirectoryChooser Chooser;
        private System.Web.UI.WebControls.Image statusImage;

        private string priorIndexDirectory;


		private void Page_Load(object sender, System.EventArgs e)
		{
            // Throws rather than redirecting, so a Lite level stops every request to this page.
            LicenseLevel level = new LicenseLevel();
            if (level.Level == LicenseType.Lite)
            {
                throw new Exception("The Zallavio Search Admin web app. cannot be used with Search Lite installed, please uninstall Search Lite, and install Search Pro.");
            }

            SearchBox box = new SearchBox();
            this.PlaceHolder1.Controls.Add(box);
            box.ResultPageURL = "TestSearchResults.aspx";

            // Only the value false, in any letter case, hides the chooser. A missing or other
            // value keeps it and subscribes to its change event.
            if (ConfigurationSettings.AppSettings["zallavio-search-admin-allow-select-directory"] != null
                    && ConfigurationSettings.AppSettings["zallavio-search-admin-allow-select-directory"].ToLower() == "false")
            {
                this.Chooser.Visible = false;
            }
            else
            {
                this.Chooser.ChangeIndexDirectory += new EventHandler(Chooser_ChangeIndexDirectory);
            }
            //check session and variables:
            if (!Convert.ToBoolean(Session["validUser"]))
            {
                Response.Redirect("loginForm.aspx", true);
            }
            else
            { 
                this.SetState();
            }
		}

        private void SetState()
        {
            this.Chooser.Warning = "";
            try
            {
                ConfigurationManager cm = new ConfigurationManager(this.IndexDirectory.AbsoluteFilePath);
                cm.RetrieveConfiguration(this.Configuration);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // Reverts to the path saved in Chooser_ChangeIndexDirectory, the only place
                // priorIndexDirectory is assigned.
                this.IndexDirectory.SetFlexiPath(this.priorIndexDirectory);
                this.Chooser.Warning = "Please specify a directory that exists on the server.";
            }

            // On first load the chooser shows the session's directory; on postback it keeps what
            // the user entered.
            if (!IsPostBack)
                this.Chooser.IndexDirectoryPath = this.IndexDirectory.FlexiPath;
            //update the text of the IdxMessage to contain the build time and date

            this.statusImage = new System.Web.UI.WebControls.Image();

            // If the the index has been built need to inform user that database already exists
            DocumentIndex documentIndex = new DocumentIndex(this.Configuration);
            State state = documentIndex.GetState();

            if (!state.Locked)
            {
                // The date is written as day number, full month name and year, and is followed by
                // the document count.
                DateTime lastBuildDate = state.LastIndexBuildDate;
                if (state.ValidForSearching)
                {
                    this.statusImage.ImageUrl = "Images/ok.png";
                    this.IdxMessage.Text = "The index was last built on: " + lastBuildDate.Day + " "
                        + lastBuildDate.ToString("MMMM") + " "
                        + lastBuildDate.Year + ". ";
                }
                else
                {
                    this.statusImage.ImageUrl = "Images/warning.png";
                    this.IdxMessage.Text = "";
                }

                this.IdxMessage.Text += "The number of documents known to the index is "+state.NumberOfDocuments+".";
            }
            else
            {
                // A locked index opens a red bold tag in both branches; only the icon follows
                // ValidForSearching.
                if (state.ValidForSearching)
                {
                    this.statusImage.ImageUrl = "Images/ok.png";
                    this.IdxMessage.Text = "<b style='color:red;'>";
                }
                else
                {
                    this.statusImage.ImageUrl = "Images/warning.png";
                    this.IdxMessage.Text = "<b style='color:red;'>";
                }
            }
            // The state's information message is added in every case, and for a locked index the
            // bold tag is closed after it.
            this.IdxMessage.Text += "<br>" + state.GetInformationMessage();

            if( state.Locked )
                this.IdxMessage.Text += "</b>";

            // Clearing first keeps a single icon when SetState runs more than once in a request,
            // as it does when the chooser's change handler calls it too.
            this.StatusPlaceHolder.Controls.Clear();
            this.StatusPlaceHolder.Controls.Add(this.statusImage);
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
            this.Load += new System.EventHandler(this.Page_Load);

        }

		#endregion

        private void Chooser_ChangeIndexDirectory(object sender, EventArgs e)
        {
            // The current path is saved before switching so SetState can revert to it if the new
            // directory is missing.
            this.priorIndexDirectory = IndexDirectory.FlexiPath;

            this.IndexDirectory.SetFlexiPath(this.Chooser.IndexDirectoryPath); 
            this.SetState();
        }
    }
}
