using System;
using System.Collections.Specialized;
using System.Configuration;

namespace Zallavio.SearchEngine.Admin
{
    /// <summary>
    /// Wraps configurationManager so that when clearing cache for search engine admin,
    /// we can avoid having to clear cache for entire application
    /// </summary>
    public class ConfigurationManagerWrapper
    {
        public static NameValueCollection AppSettings
        {
            get
            {
#pragma warning disable CS0618 // Type or member is obsolete
                return ConfigurationSettings.AppSettings;
#pragma warning restore CS0618 // Type or member is obsolete
            }
        }
    }
}
