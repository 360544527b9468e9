<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.ManageURIList" %>
<%@ Register TagPrefix="admin" TagName="DocumentRow" Src="DocumentRow.ascx" %>
<html>
<head><title>Documents</title></head>
<body>
<form id="Form1" runat="server">
<asp:DataList ID="DocList" runat="server">
<HeaderTemplate><b>Documents</b> (don't index, location, content categories, security groups, remove)</HeaderTemplate>
<ItemTemplate><admin:DocumentRow ID="dataRow" runat="server" DocRec='<%# (Zallavio.SearchEngine.Documents.Document)Container.DataItem %>' /></ItemTemplate>
</asp:DataList>
<p><asp:Label ID="NoDocLabel" runat="server" /></p>
<p>
<asp:Button ID="SaveBT" runat="server" Text="Save" OnClick="Save" />
<asp:Label ID="statusLB" runat="server" />
</p>
</form>
</body>
</html>
