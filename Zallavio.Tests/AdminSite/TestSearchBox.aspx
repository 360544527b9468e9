<%@ Page Language="C#" %>
<%@ Import Namespace="Zallavio.SearchEngine.Web" %>
<%-- Test only: the search box as default.aspx adds it, which refuses to run under the Lite licence. --%>
<script runat="server">
void Page_Load(object sender, EventArgs e)
{
    SearchBox searchBox = new SearchBox();
    PlaceHolder1.Controls.Add(searchBox);
    searchBox.ResultPageURL = "TestSearchResults.aspx";
}
</script>
<html><body><form id="Form1" runat="server"><asp:PlaceHolder ID="PlaceHolder1" runat="server" /></form></body></html>
