<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.ImportTestPage" %>
<%@ Register TagPrefix="admin" TagName="OperationLogViewer" Src="OperationLogViewer.ascx" %>
<%@ Register TagPrefix="admin" TagName="ImportTest_GetSampleCtrl" Src="ImportTest_GetSampleCtrl.ascx" %>
<html>
<head><title>Zallavio Search Admin: test a source</title></head>
<body>
<form id="Form1" runat="server">
<h2>The first documents of the source</h2>
<admin:ImportTest_GetSampleCtrl ID="ImportTest_GetSampleCtrl1" runat="server" />
<admin:OperationLogViewer ID="OperationLogViewer1" runat="server" />
<p><a href="javascript:close()">Close</a></p>
</form>
</body>
</html>
