/*
 * Base page for the admin screens. It keeps the chosen index directory in session and lazily
 * creates one Configuration and one XmlDataAccess per page instance. Derived pages call Setup at
 * load: it sends users without the validUser session flag to the login form, then fills
 * Configuration from the settings stored in the index directory. DataAccess is built on the same
 * Configuration object that Setup fills, so pages call Setup before using it.
 */
using System;
using System.Configuration;
using System.Web.UI;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Web;

namespace Zallavio.SearchEngine.Admin
{
    public class AdminWebPage : System.Web.UI.Page
    {
        Configuration _configuration;

        protected IDataAccess dataAccess;

        /// <summary>
        /// Provides access to the index directory stored in session state.
        /// </summary>
        protected FlexiFilePath IndexDirectory {
            get {
                // The first request in a session builds the path from the app setting, falling
                // back to ~/IndexDirectory when the setting is missing or empty.
                if (this.Session["IndexDirectory"] == null) 
                { 
                    string defaultDirectory =System.Configuration.ConfigurationSettings.AppSettings["zallavio-search-admin-default-directory"];
                    if (defaultDirectory==null || defaultDirectory.Length<1)
                        defaultDirectory = @"~/IndexDirectory";

                    if (this.Page == null)
                        throw new InvalidOperationException("Can't obtain index directory as Page is null.");

                    this.Session["IndexDirectory"] = new FlexiFilePath(defaultDirectory, this.Page);
                }
                else
                {
                    // Later requests reuse the object held in session but hand it this request's
                    // page, since the stored one was built with an earlier request's page.
                    if (!haveUpdatedResolver)
                    {
                        ((FlexiFilePath)Session["IndexDirectory"]).UpdateResolver(this.Page);

                        haveUpdatedResolver = true;
                    }

                }
                return ((FlexiFilePath)this.Session["IndexDirectory"]);
            }
            set { this.Session["IndexDirectory"] = value; }
        }

        /// <summary>
        /// A page instance serves one request, so the resolver is refreshed at most once per
        /// request.
        /// </summary>
        private bool haveUpdatedResolver = false;

        internal Configuration Configuration
        {
            get
            {
                if (_configuration == null)
                    _configuration = new Configuration();
                return _configuration;
            }
        }

        public IDataAccess DataAccess
        {
            get
            {
                if (this.dataAccess == null)
                {
                    this.dataAccess = new XmlDataAccess(Configuration);
                }

                return this.dataAccess;
            }
        }

        /// <summary>
        /// Response.Redirect with true ends the request, so the configuration is loaded only for a
        /// valid user.
        /// </summary>
        protected void Setup()
        {
            //check session and IndexDirectory stuff:
            if( !Convert.ToBoolean( Session["validUser"] ) )
                Response.Redirect("loginForm.aspx", true);

            //get the settings from the config file, and store them for use everywhere:
            ConfigurationManager cm = new ConfigurationManager(this.IndexDirectory.AbsoluteFilePath);
            cm.RetrieveConfiguration(this.Configuration);
        }
    }
}
