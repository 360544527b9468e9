/*
 * Exposes the application's appSettings as a static property read from System.Configuration.
 */
namespace Zallavio.SearchEngine.Admin
{
	public class ConfigurationManagerWrapper
	{
		public static System.Collections.Specialized.NameValueCollection AppSettings
		{
			get
			{
				return System.Configuration.ConfigurationManager.AppSettings;
			}
		}
	}
}
