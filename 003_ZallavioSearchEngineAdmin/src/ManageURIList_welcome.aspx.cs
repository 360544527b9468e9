namespace Zallavio.SearchEngine.Admin
{
  using System;
  using System.Web;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;

  /// <summary>
  /// Landing page for the URI list section. It has no page logic and does not derive from
  /// AdminWebPage.
  /// </summary>
  public class ManageURIList_welcome : System.Web.UI.Page
  {    

    private void Page_Load(object sender, System.EventArgs e)
    {
      // do nothing
    }

    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e)
    {
      //
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      base.OnInit(e);
    }
    
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
    {    
      this.Load += new System.EventHandler(this.Page_Load);
    }
    #endregion

  }
}
