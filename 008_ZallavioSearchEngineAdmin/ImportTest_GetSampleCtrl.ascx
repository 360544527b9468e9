<%@ Control Language="C#" Inherits="Zallavio.SearchEngine.Admin.ImportTest_GetSampleCtrl" %>
<p><asp:Label ID="MessageLabel" runat="server" /> <asp:Label ID="ErrorMessageLabel" runat="server" ForeColor="Red" /></p>
<asp:Button ID="StartTestButton" runat="server" Text="Test" Visible="false" />
<asp:DataGrid ID="DataGrid1" runat="server" CellPadding="3" />
