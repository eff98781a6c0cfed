<%@ Page Inherits="NetUFO.View.SearchResults" %>
<html>
<head><title>NetUFO: Search Results</title></head>
<body>
	<ufo:Header id="header" runat="server" />
	<ufo:Navigation id="navigation" runat="server" />
	<ufo:ReportGrid id="theGrid" runat="server" />
	<ufo:Footer id="footer" runat="server" />
</body>
</html>
