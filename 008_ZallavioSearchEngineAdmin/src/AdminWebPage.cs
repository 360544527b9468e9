/*
 * Base page for the admin screens, giving them a session-wide index directory, a lazily built
 * configuration and an XML data access object. The directory is created on the first read in a
 * session, from an app setting or a default path, and later reads rebind it to the current page
 * once. Setup checks the login flag in session, then loads the stored configuration from that
 * directory into the Configuration instance that DataAccess is built on.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web.UI;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Web;

namespace Zallavio.SearchEngine.Admin
{
    public class AdminWebPage : System.Web.UI.Page
    {
        /// <summary>
        /// Per page instance, so the session's stored path is rebound to this page at most once,
        /// however often the property is read.
        /// </summary>
        private bool haveUpdatedResolver = false;    
        protected Zallavio.SearchEngine.DataAccess.XmlDataAccess dataAccess;
        protected Zallavio.SearchEngine.Web.FlexiFilePath IndexDirectory
        {
            get
            {
                if (Session["IndexDirectory"] == null)
                {                    
                    String url = "~/IndexDirectory";

                    if (ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"] != null &&
                        ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"].Length > 0)
                    {
                        url = ConfigurationManagerWrapper.AppSettings["zallavio-search-admin-default-directory"];
                    }

                    // The path resolver needs a live page, so reading the property before one
                    // exists fails here rather than caching a path with no resolver.
                    if (this.Page == null)
                    {
                        throw new InvalidOperationException("Can't obtain index directory as Page is null.");
                    }

                    FlexiFilePath ff = new FlexiFilePath(url, this.Page);
                    Session["IndexDirectory"] = ff;                    
                }
                else if (!haveUpdatedResolver) //needed incase session is transferred to another page first, as page resolver will be reference to that page.
                {                    
                    ((FlexiFilePath)Session["IndexDirectory"]).UpdateResolver(this.Page);
                    haveUpdatedResolver = true;
                }
                return (FlexiFilePath)Session["IndexDirectory"];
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
                {
                    _configuration = new Configuration();
                }
                return _configuration;
            }
        }
        public XmlDataAccess DataAccess
        {
            get
            {
                if (dataAccess == null)
                {
                    dataAccess = new XmlDataAccess(Configuration);
                }
                return dataAccess;
            }
        }

        /// <summary>
        /// Sets up the configuration and current index and source that an admin page will use from the
        /// stored configuration.
        /// </summary>
        protected void Setup()
        {
            // Convert.ToBoolean treats a missing session value as false, so a session that never
            // logged in is redirected; passing true ends the response, so the configuration below
            // is only loaded for a valid user.
            if (!Convert.ToBoolean(Session["validUser"]))
            {
                Response.Redirect("loginForm.aspx",true);
            }

            ConfigurationManager configurationManager = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
            configurationManager.RetrieveConfiguration(Configuration);
        }
    }
}
