<%@ Page  %>
<html>
<head><title>NetUFO: Start</title></head>
<body>
	<ufo:Header id="header" runat="server" />
	<ufo:Navigation id="navigation" runat="server" />
	<p>Welcome back, agent. File a report, search the reports or list them by location.</p>
	<ufo:Footer id="footer" runat="server" />
</body>
</html>
