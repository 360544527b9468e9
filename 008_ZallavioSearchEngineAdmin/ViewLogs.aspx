<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.ViewLogs" %>
<html>
<head><title>Zallavio Search Admin: logs</title></head>
<body>
<form id="Form1" runat="server">
<h2>Logs</h2>
<asp:Label ID="Label1" runat="server" Text="The log files of the index directory:" />
<asp:PlaceHolder ID="LogListPlaceHolder" runat="server" />
<p><asp:TextBox ID="LogViewTextBox" runat="server" TextMode="MultiLine" Rows="20" Columns="100" ReadOnly="true" /></p>
<p><asp:Button ID="DeleteBT" runat="server" Text="Delete this log" OnClick="DeleteBT_Click" />
<asp:Label ID="deleteLabel" runat="server" ForeColor="Red" /></p>
<p><asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="default.aspx">Back to the start page</asp:HyperLink></p>
</form>
</body>
</html>
