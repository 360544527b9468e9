/*
 * Admin page whose Button2 handler converts the index at IndexDirectory.AbsoluteFilePath with
 * IndexConvertor.Convertv2010 and then shows "Index converted." in ErrLabel; loading the page does
 * nothing.
 */
namespace DaldaTix{
	using Zallavio.SearchEngine.DataAccess;

	/// <summary>
	/// Summary description for UpgradeIndex.
	/// </summary>
	public class UpgradeIndex : Zallavio.SearchEngine.Admin.AdminWebPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.Image Image1;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Button Button2;
		protected System.Web.UI.WebControls.Label ErrLabel;
	
		protected void Page_Load(object sender, System.EventArgs e)
		{
		}
        protected void Button2_Click(object sender, System.EventArgs e)
        {
            IndexConvertor.Convertv2010(IndexDirectory.AbsoluteFilePath);
            // Reached only when Convertv2010 returns; an exception from it leaves ErrLabel
            // unchanged.
            ErrLabel.Text = "Index converted.";
        }
	}
}
