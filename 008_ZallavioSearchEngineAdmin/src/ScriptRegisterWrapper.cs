/*
 * Static helpers that forward client script registration to the given page's own methods, passing
 * key and script unchanged.
 */
using System;
using System.Web.UI;

namespace Zallavio.SearchEngine.Admin
{
    public class ScriptRegisterWrapper
    {
        public static void RegisterClientScriptBlock(Page page, String key, String script)
        {
            page.RegisterClientScriptBlock(key, script);
        }

        public static void RegisterStartupScript(Page page, String key, String script)
        {
            page.RegisterStartupScript(key, script);
        }
    }
}
