<%@ Page Inherits="NetUFO.View.Search" %>
<html>
<head><title>NetUFO: Search</title></head>
<body>
	<ufo:Header id="header" runat="server" />
	<ufo:Navigation id="navigation" runat="server" />
	<form id="frmSearch" runat="server">
		Keyword: <asp:TextBox id="txtKeyword" runat="server" />
		<asp:RequiredFieldValidator id="valKeyword" ControlToValidate="txtKeyword" ErrorMessage="Please enter a keyword." runat="server" /><br />
		<asp:Button id="btnSearch" Text="Search" OnClick="SearchClicked" runat="server" />
	</form>
	<ufo:Footer id="footer" runat="server" />
</body>
</html>
