<%@ WebHandler Language="C#" Class="OptimizeHelperHandler" %>
using System.Web;
using System.Web.SessionState;

// The build page's AJAX calls (func=StartOptimization, GetProgress, GetCurrentOp), with the session.
public class OptimizeHelperHandler : IHttpHandler, IRequiresSessionState
{
	public bool IsReusable { get { return false; } }

	public void ProcessRequest(HttpContext context)
	{
		new Zallavio.SearchEngine.Admin.OptimizeHelper().ProcessRequest(context);
	}
}
