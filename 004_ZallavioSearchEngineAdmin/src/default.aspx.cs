/*
 * Admin home page. It refuses to run under a Lite license, adds a quick search box, and hides or
 * wires up the index directory chooser according to an app setting. It sends users without the
 * validUser session flag to the login form, then shows index status. SetState loads the
 * configuration from the current index directory, redirecting to the upgrade page when the index
 * format is not current. It reads the index state, treating InvalidOperationException as a locked
 * index, and picks a status image and message. A directory change remembers the prior path so
 * SetState can restore it when the new one does not exist.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Admin;
using Zallavio.SearchEngine.Crawler;
using Zallavio.SearchEngine.Web;
using Zallavio.SearchEngine.License;

namespace Zallavio.SearchEngine.Admin
{
	public class _default : AdminWebPage
	{
		public string directory;		
		
		protected System.Web.UI.HtmlControls.HtmlForm Form1;		
		protected System.Web.UI.WebControls.HyperLink HLLocationCatgories;
		protected System.Web.UI.WebControls.HyperLink HLLocationCategories;
		protected System.Web.UI.WebControls.HyperLink HLBuildIndex;
		protected System.Web.UI.WebControls.HyperLink HLCrawl;
		protected System.Web.UI.WebControls.HyperLink HLconfiguration;
		protected System.Web.UI.WebControls.HyperLink Hyperlink1;
		protected System.Web.UI.WebControls.Label IdxMessage;
		protected System.Web.UI.WebControls.HyperLink HLUri;
		protected System.Web.UI.WebControls.Panel operationsPanel;		
        protected System.Web.UI.WebControls.Button Button1;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Button Button2;
        protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.HyperLink Hyperlink2;		
		protected IndexDirectoryChooser Chooser;
		private System.Web.UI.WebControls.Image statusImage;

		/// <summary>
		/// Set only by the chooser handler, just before the index directory is switched.
		/// </summary>
		private string priorIndexDirectory;

		protected PlaceHolder PlaceHolder1;
		protected PlaceHolder StatusPlaceHolder;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			LicenseLevel license = new LicenseLevel();
			if(license.Level == LicenseType.Lite)
			{
				throw new Exception("The Zallavio Search Admin web app. cannot be used with SearchUnit Lite installed, please uninstall SearchUnit Lite, and install SearchUnit Pro.");
			}
			SearchBox fastQueryBox = new SearchBox();
			PlaceHolder1.Controls.Add( fastQueryBox );
			fastQueryBox.ResultPageURL = "TestSearchResults.aspx";			

			// Only the value false, in any case, hides the chooser; a missing or other value keeps
			// it and subscribes to its change event.
			if(ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-allow-select-directory"] != null && ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-allow-select-directory"].ToLower() == "false")
			{
				Chooser.Visible = false;
			}
			else
			{
				Chooser.ChangeIndexDirectory += new System.EventHandler(Chooser_ChangeIndexDirectory);
			}

			// Convert.ToBoolean of a missing session value gives false, so users who never logged
			// in are redirected.
			bool valid = Convert.ToBoolean(Session["validUser"]);
			if(!valid)
			{
				Response.Redirect("loginForm.aspx", true);
				return;
			}			
			SetState();
		}

		private void SetState()
		{
			Chooser.Warning = "";
			ConfigurationManager cm;
			try{
				if(!Zallavio.SearchEngine.DataAccess.IndexConvertor.IsIndexFormatCurrent(IndexDirectory.AbsoluteFilePath))
				{					
					Response.Redirect("UpgradeIndex.aspx");
					return;
				}
				cm = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
				cm.RetrieveConfiguration(Configuration);
			}
			catch(System.IO.DirectoryNotFoundException)
			{		
				IndexDirectory.SetFlexiPath(priorIndexDirectory);
				Chooser.Warning = "Please specify a directory that exists on the server, and that the ASP.NET user (eg IIS_IUSRS) has permission to write to.";
			}
				
			// Only the first load fills the chooser, so a postback keeps what the user entered.
			if(!IsPostBack)
				Chooser.IndexDirectoryPath = IndexDirectory.FlexiPath;

			statusImage = new System.Web.UI.WebControls.Image();
			DateTime previousBuild;
			DocumentIndex idx = null;
			State state = null;	
			bool locked = false;
			try
			{
				idx = new DocumentIndex(Configuration);
				state = idx.GetState();
			}
			catch(InvalidOperationException)
			{
				locked = true;
			}
			finally
			{
				if(idx != null)
					idx.Close();
			}

			if(!locked)
			{
				previousBuild = state.LastIndexBuildDate;
				if(state.ValidForSearching)
				{					
					statusImage.ImageUrl = "Images/ok.png";
					// Shows the build date as the day number, full month name and year.
					IdxMessage.Text = "The index was last built on: " + previousBuild.Day + " " + previousBuild.ToString("MMMM") + " " + previousBuild.Year + ". ";
				}
				else
				{
					statusImage.ImageUrl = "Images/warning.png";
					IdxMessage.Text = "";
				}
				IdxMessage.Text += "The number of documents known to the index is " + state.NumberOfDocuments + ".";
				
				
			}	
			else if(state != null && state.ValidForSearching)
			{
				statusImage.ImageUrl = "Images/ok.png";
				IdxMessage.Text = "<b style='color:red;'>";				
			}
			else
			{
				statusImage.ImageUrl = "Images/warning.png";
				IdxMessage.Text = "<b style='color:red;'>";
			}

			// A locked index gets the lock text inside the red bold tag opened above, which is
			// closed just after.
			if(state != null)
				IdxMessage.Text += "<br>" + state.GetInformationMessage();
			else if(locked)
				IdxMessage.Text += "The index is currently locked, this normally means an operation is in progress - check the Import page.";
            
			if(locked)
				IdxMessage.Text += "</b>";
            
			// SetState can run twice in one request, once from Page_Load and again from the
			// chooser event, so the old image is removed before the new one is added.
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
		/// Remembers the current path before switching, then recomputes the status for the new
		/// directory.
		/// </summary>
		private void Chooser_ChangeIndexDirectory(object sender, System.EventArgs e)
		{	
			
			priorIndexDirectory = IndexDirectory.FlexiPath;						
			IndexDirectory.SetFlexiPath(Chooser.IndexDirectoryPath);
			
			SetState();			
		}
	}
}
