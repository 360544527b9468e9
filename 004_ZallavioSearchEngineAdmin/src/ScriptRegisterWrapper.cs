/*
 * Registers client script blocks and startup scripts on a page under this wrapper's type, so each
 * key only has to be unique among the scripts registered here.
 */
using System.Web;
using System.Web.UI;

namespace Zallavio.SearchEngine.Admin
{
	public class ScriptRegisterWrapper
	{
		public static void RegisterClientScriptBlock(
			System.Web.UI.Page page,
			string key,
			string script)
		{
			page.ClientScript.RegisterClientScriptBlock(
				typeof(Zallavio.SearchEngine.Admin.ScriptRegisterWrapper),
				key,
				script);

		}

		public static void RegisterStartupScript(
			System.Web.UI.Page page,
			string key,
			string script)
		{
			page.ClientScript.RegisterStartupScript(
				typeof(Zallavio.SearchEngine.Admin.ScriptRegisterWrapper),
				key,
				script);
		}
	}
}
