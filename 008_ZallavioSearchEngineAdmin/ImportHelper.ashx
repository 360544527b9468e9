<%@ WebHandler Language="C#" Class="ImportHelperHandler" %>
using System.Web;
using System.Web.SessionState;

// The import page's AJAX calls (func=StartImport, GetImportProgress, ...), with the session.
public class ImportHelperHandler : IHttpHandler, IRequiresSessionState
{
	public bool IsReusable { get { return false; } }

	public void ProcessRequest(HttpContext context)
	{
		new Zallavio.SearchEngine.Admin.ImportHelper().ProcessRequest(context);
	}
}
