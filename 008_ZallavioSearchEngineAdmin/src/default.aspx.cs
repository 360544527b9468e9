/*
 * The admin home page. It refuses to run under the Lite license, adds a search box, checks that
 * the session holds a valid user, and reports on the current index directory. SetState reads the
 * configuration from that directory, redirects to the upgrade page when the index format is old,
 * and shows an ok or warning image with the build date, document count or a lock notice. When the
 * chooser raises ChangeIndexDirectory, the new path is stored and SetState runs again, reverting
 * to the prior path if that directory is not found.
 */
namespace Zallavio.SearchEngine.Admin {
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
    using Zallavio.SearchEngine.Index;
    using Zallavio.SearchEngine.Web;

	/// <summary>
	/// Summary description for _default.
	/// </summary>
	public class _default : AdminWebPage {

        protected HtmlForm Form1;
        protected HyperLink HLLocationCatgories;
        protected HyperLink HLLocationCategories;
        protected HyperLink HLBuildIndex;
        protected HyperLink HLCrawl;
        protected HyperLink HLconfiguration;
        protected HyperLink Hyperlink1;
        protected Label IdxMessage;
        protected HyperLink HLUri;
        protected Button Button1;
        protected Label Label1;
        protected Button Button2;
        protected Label Label2;
        protected HyperLink Hyperlink2;
        protected Panel operationsPanel;
        protected IndexDirectoryChooser Chooser;
        protected PlaceHolder StatusPlaceHolder;
        protected PlaceHolder PlaceHolder1;

        public string directory;
        private Image statusImage;

        /// <summary>
        /// Holds the path from before a chooser change, so SetState can restore it when the new
        /// directory doesn't exist. It is set only inside the change handler.
        /// </summary>
        string priorIndexDirectory;
        
		protected void Page_Load(object sender, System.EventArgs e) {
            LicenseLevel licenseLevel = new LicenseLevel();
            if (licenseLevel.Level == LicenseType.Lite)
            {
                throw new Exception("The Zallavio Search Admin web app. cannot be used with Search Lite installed, please uninstall Search Lite, and install Search Pro.");
            }

            SearchBox searchBox = new SearchBox();
            this.PlaceHolder1.Controls.Add(searchBox);
            searchBox.ResultPageURL = "TestSearchResults.aspx";

            // An app value of false, in any case, hides the chooser. Otherwise the handler is
            // wired here, ahead of the change event the control raises later in the postback.
            if (ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-allow-select-directory"] != null &&
                ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-allow-select-directory"].ToLower() == "false")
            {
                Chooser.Visible = false;
            }
            else
            {
                Chooser.ChangeIndexDirectory += new EventHandler(Chooser_ChangeIndexDirectory);
            }

            // A missing or false validUser session value sends the user to the login form and ends
            // the response.
            bool validUser=Convert.ToBoolean(Session["validUser"]);
			if(!validUser){
				Response.Redirect("loginForm.aspx",true);
				return;
			}
            
            this.SetState();
		}
		
        /// <summary>
        /// Clears Chooser.Warning first, so a warning left by an earlier call in the same request
        /// does not linger.
        /// </summary>
        private void SetState() {
            this.Chooser.Warning = "";
            ConfigurationManager cm;
            try
            {
                // Response.Redirect ends the response, so an index in an older format never
                // reaches the configuration load.
                if (!Zallavio.SearchEngine.DataAccess.IndexConvertor.IsIndexFormatCurrent(this.IndexDirectory.AbsoluteFilePath))
                {
                    Response.Redirect("UpgradeIndex.aspx");
                    return;
                }

                cm = new ConfigurationManager(this.IndexDirectory.AbsoluteFilePath);
                cm.RetrieveConfiguration(this.Configuration);
                
            }
            catch (System.IO.DirectoryNotFoundException){
                // A missing directory restores the prior path and shows a warning, and the
                // configuration is not reloaded.
                this.IndexDirectory.SetFlexiPath(this.priorIndexDirectory);
                //stop user trying to access information from nonexistant directory
                this.Chooser.Warning = "Please specify a directory that exists on the server, and that the ASP.NET user (eg IIS_IUSRS) has permission to write to.";
                
            }
            // The chooser is filled only on the first request, so a path the user typed survives
            // postbacks.
            if (!this.IsPostBack)
                this.Chooser.IndexDirectoryPath = this.IndexDirectory.FlexiPath;

            statusImage = new Image();

            DocumentIndex index = null;
            Zallavio.SearchEngine.Index.State state = null;
            bool locked = false;
            // An InvalidOperationException from opening the index or reading its state is treated
            // as the index being locked. The index is closed in finally whenever it was opened.
            try
            {
                index = new DocumentIndex(this.Configuration);
                state = index.GetState();
            }
            catch (InvalidOperationException)
            {
                locked = true;
            }
            finally
            {
                if (index != null)
                    index.Close();
            }

            if (!locked)
            {

                // When the index is not locked and is valid for searching, the message gives the
                // build date as day, full month name and year; otherwise it gives the not-valid
                // text. Both are followed by the document count.
                DateTime builtDate = state.LastIndexBuildDate;
                if (state.ValidForSearching)
                {
                    statusImage.ImageUrl = "Images/ok.png";
                    IdxMessage.Text = "The index was last built on: " + builtDate.Day + " " + builtDate.ToString("MMMM") + " " + builtDate.Year + ". ";
                }
                else
                {
                    statusImage.ImageUrl = "Images/warning.png";
                    IdxMessage.Text =Zallavio.SearchEngine.Index.State.NOT_VALID + " ";
                }
                IdxMessage.Text += "The number of documents known to the index is " + state.NumberOfDocuments + ".";
                
            }
            else if (state != null && state.ValidForSearching)
            {
                statusImage.ImageUrl = "Images/ok.png";
                // When locked, the message opens a red bold tag that is closed below after the
                // lock notice. The Label renders this text as markup.
                IdxMessage.Text = "<b style='color:red;'>";
            }
            else
            {
                statusImage.ImageUrl = "Images/warning.png";
                IdxMessage.Text = "<b style='color:red;'>";
            }
            if (state != null)
            {
                IdxMessage.Text += "<br>" + state.GetInformationMessage();
            }
            else if (locked)
            {
                IdxMessage.Text += "The index is currently locked, this normally means an operation is in progress - check the Import page.";
            }
            if (locked)
            {
                IdxMessage.Text += "</b>";
            }
            // SetState can run twice in one request, from Page_Load and from the chooser handler,
            // so the placeholder is cleared before the new image is added.
            StatusPlaceHolder.Controls.Clear();
            StatusPlaceHolder.Controls.Add(statusImage);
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}
		#endregion

        /// <summary>
        /// Saves the current path, switches to the chooser's path and rebuilds the status display.
        /// </summary>
        private void Chooser_ChangeIndexDirectory(object sender, System.EventArgs e)
        {
            this.priorIndexDirectory = this.IndexDirectory.FlexiPath;
            this.IndexDirectory.SetFlexiPath(this.Chooser.IndexDirectoryPath);
            this.SetState();
        }
	}
}
