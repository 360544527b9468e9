<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.FramesHost" %>
<html>
<head><title>Zallavio Search Admin: documents</title></head>
<frameset cols="30%,70%">
<frame name="left" src="Directories.aspx" />
<frame name="right2" src="ManageURIList_welcome.aspx" />
</frameset>
</html>
