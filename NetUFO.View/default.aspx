<%@ Page  %>
<html>
<head><title>NetUFO: Home</title></head>
<body>
	<ufo:Header id="header" runat="server" />
	<ufo:Navigation id="navigation" runat="server" />
	<p>Welcome to NetUFO, the sighting reports of the agency. Agents, please log in.</p>
	<ufo:Footer id="footer" runat="server" />
</body>
</html>
