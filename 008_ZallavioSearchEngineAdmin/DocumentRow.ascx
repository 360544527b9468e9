<%@ Control Language="C#" Inherits="Zallavio.SearchEngine.Admin.DocumentRow" %>
<%@ Register TagPrefix="admin" Namespace="Zallavio.SearchEngine.Admin" Assembly="ZallavioSearchEngineAdmin" %>
<table>
<tr>
<td colspan="4"><asp:HyperLink ID="HLuri" runat="server" /> (indexed <asp:Label ID="LBlastDateIndexed" runat="server" />)</td>
</tr>
<tr>
<td><asp:CheckBox ID="CBdontIndex" runat="server" Text="Don't index" /></td>
<td>Location<br /><asp:ListBox ID="DDlocations" runat="server" Rows="4" /></td>
<td>Content<br /><admin:ContentListBox ID="LBcontent" runat="server" SelectionMode="Multiple" Rows="4" /></td>
<td>Security groups<br /><admin:SecurityListBox ID="LBsecurity" runat="server" SelectionMode="Multiple" Rows="4" /></td>
<td><asp:CheckBox ID="CBremoveUndo" runat="server" Text="Remove" /></td>
</tr>
</table>
