<%@ Control Language="C#" Inherits="Zallavio.SearchEngine.Admin.OperationLogViewer" %>
<div id="operationLog"></div>
