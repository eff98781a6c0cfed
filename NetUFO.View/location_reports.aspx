<%@ Page Inherits="NetUFO.View.LocationReports" %>
<html>
<head><title>NetUFO: Location Reports</title></head>
<body>
	<ufo:Header id="header" runat="server" />
	<ufo:Navigation id="navigation" runat="server" />
	<form id="frmSearchLocation" runat="server">
		Location:<br /><ufo:LocationList id="lstLocation" runat="server" /><br />
		<asp:Button id="btnSearch" Text="List Reports" OnClick="SearchLocationClicked" runat="server" />
	</form>
	<ufo:Footer id="footer" runat="server" />
</body>
</html>
