<%@ Application Inherits="Zallavio.SearchEngine.Admin.Global" %>
