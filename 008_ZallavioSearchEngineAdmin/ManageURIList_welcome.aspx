<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.ManageURIList_welcome" %>
<html>
<head><title>Documents</title></head>
<body>
<h3>Documents</h3>
<p>Choose a directory on the left to see and edit the documents the index holds from it.</p>
</body>
</html>
