/*
 * Base page for admin screens. Setup sends a user without the session's validUser flag to
 * loginForm.aspx, then fills the shared Configuration from the configuration stored in the
 * session's index directory. That directory path lives in the session and is created on first use
 * from the "zallavio-search-admin-default-directory" app setting, or "~/IndexDirectory" when the
 * setting is missing or empty. Configuration and DataAccess are created lazily once per page
 * object, and DataAccess wraps that same Configuration instance.
 */
using System;
using System.Web;
using System.Web.UI;

using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Web;
using Zallavio.SearchEngine.Security;

namespace Zallavio.SearchEngine.Admin
{
	public class AdminWebPage : Page
	{
		/// <summary>
		/// Held per page object, so an index path already stored in the session has its resolver
		/// refreshed at most once for this page.
		/// </summary>
		bool haveUpdatedResolver = false;

		protected Zallavio.SearchEngine.DataAccess.XmlDataAccess dataAccess;

		protected FlexiFilePath IndexDirectory 
		{ 
			get
			{
				if (Session["IndexDirectory"] == null)
				{
					string dir = "~/IndexDirectory";
					if (ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"] != null &&
						ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"].Length > 0)
						dir = ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"];

					// Throws here so that no path is built without a page to resolve it against.
					if (this.Page == null)
						throw new System.InvalidOperationException("Can't obtain index directory as Page is null.");
					
					FlexiFilePath path = new FlexiFilePath(
						dir, 
						this.Page);

					Session["IndexDirectory"] = path;
				}
				else
				{

					//may need to update resolver if user has switched to a different index directory since last time
					if (!haveUpdatedResolver)
					{
						((FlexiFilePath)Session["IndexDirectory"]).UpdateResolver(this.Page);
						haveUpdatedResolver = true;
					}
				}
		
				return Session["IndexDirectory"] as FlexiFilePath;
			}
			set
			{
				Session["IndexDirectory"] = value;
			}
		}

		private Configuration _configuration;
		public Configuration Configuration
		{
			get
			{
				if (_configuration == null)
					_configuration = new Configuration();
				return _configuration;
			}
		}

		public XmlDataAccess DataAccess
		{
			get
			{
				if (dataAccess == null)
				{
					dataAccess = new XmlDataAccess(this.Configuration);
				}
				return dataAccess;
			}
		}

		protected void Setup()
		{
			if (!Convert.ToBoolean(Session["validUser"]))
			{
				Response.Redirect("loginForm.aspx",true);
			}

			ConfigurationManager confman = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
			confman.RetrieveConfiguration(Configuration);
		}
	}
}
