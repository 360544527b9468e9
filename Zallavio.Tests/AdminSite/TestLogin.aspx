<%@ Page Language="C#" %>
<%-- Test only: the tests copy this page into the admin site to begin behind the licence check. --%>
<script runat="server">
void Page_Load(object sender, EventArgs e)
{
    Session["validUser"] = true;
    Response.Write("logged in");
}
</script>
