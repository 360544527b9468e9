/*
 * Reads and writes an index's editable settings as Setting elements, each with a name attribute
 * and its value as text. Both directions use reflection over Configuration: only properties
 * carrying ConfigurationPropertyAttribute are written and read back. Values are converted with the
 * invariant culture, so a saved value parses back the same on any machine. The proxy is the one
 * setting handled by name, since Configuration.WebProxy carries no attribute and is stored as a
 * proxy address.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml;
using Zallavio.SearchEngine.Web.ConfigurationEditor;

namespace Zallavio.SearchEngine
{
    /// <summary>
    /// Keeps the settings of an index in Settings.xml in its index directory.
    /// </summary>
    public class ConfigurationManager
    {
        internal const string SettingsFileName = "Settings.xml";
        /// <summary>
        /// A fixed address whose proxy is looked up when saving; an IWebProxy can't be written
        /// directly, so the proxy it picks for this address is stored instead.
        /// </summary>
        private const string ProxyProbe = "http://www.example.com/";
        private readonly string indexDirectory;

        public ConfigurationManager(string indexDirectory)
        {
            // Checked once here, so every later read or write assumes the directory exists.
            if (!Directory.Exists(indexDirectory))
                throw new DirectoryNotFoundException("The index directory " + indexDirectory + " does not exist.");
            this.indexDirectory = indexDirectory;
        }

        private string SettingsFile
        {
            get { return Path.Combine(indexDirectory, SettingsFileName); }
        }

        /// <summary>
        /// Fills the configuration from the saved settings (defaults where none are saved) and
        /// points it at this index directory.
        /// </summary>
        public void RetrieveConfiguration(Configuration target)
        {
            target.IndexDirectory = indexDirectory;
            // With no settings file the target keeps its own values; only its directory is set.
            if (!File.Exists(SettingsFile))
                return;
            XmlDocument doc = new XmlDocument();
            doc.Load(SettingsFile);
            foreach (XmlElement setting in doc.DocumentElement.SelectNodes("Setting"))
            {
                string name = setting.GetAttribute("name");
                // An empty saved value restores a direct connection but still marks WebProxySet,
                // so the next save writes the proxy setting again.
                if (name == "WebProxy")
                {
                    target.WebProxy = setting.InnerText.Length == 0 ? null : new WebProxy(setting.InnerText);
                    continue;
                }
                PropertyInfo property = typeof(Configuration).GetProperty(name);
                // Unknown names and unmarked properties are skipped; a value that doesn't convert,
                // such as "yes" for a bool, makes ChangeType throw.
                if (property != null && property.IsDefined(typeof(ConfigurationPropertyAttribute), true))
                    property.SetValue(target, Convert.ChangeType(setting.InnerText, property.PropertyType, CultureInfo.InvariantCulture), null);
            }
        }

        public void SaveSettings(Configuration settings)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Configuration");
            doc.AppendChild(root);
            foreach (PropertyInfo property in typeof(Configuration).GetProperties())
            {
                if (property.IsDefined(typeof(ConfigurationPropertyAttribute), true))
                    AddSetting(root, property.Name, Convert.ToString(property.GetValue(settings, null), CultureInfo.InvariantCulture));
            }
            // A proxy never set writes no WebProxy element, so a later load leaves the proxy
            // unset; a proxy that bypasses the probe is saved as empty, like null.
            if (settings.WebProxySet)
            {
                Uri probe = new Uri(ProxyProbe);
                IWebProxy proxy = settings.WebProxy;
                AddSetting(root, "WebProxy", proxy == null || proxy.IsBypassed(probe) ? "" : proxy.GetProxy(probe).AbsoluteUri);
            }
            // The file is rewritten whole, so settings it held under other names are dropped.
            doc.Save(SettingsFile);
        }

        private static void AddSetting(XmlElement root, string name, string value)
        {
            XmlElement setting = root.OwnerDocument.CreateElement("Setting");
            setting.SetAttribute("name", name);
            setting.InnerText = value;
            root.AppendChild(setting);
        }
    }
}
