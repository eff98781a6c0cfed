<%@ Page Inherits="NetUFO.View.Login" %>
<html>
<head><title>NetUFO: Login</title></head>
<body>
	<ufo:Header id="header" runat="server" />
	<ufo:Navigation id="navigation" runat="server" />
	<form id="frmLogin" runat="server">
		Code name: <asp:TextBox id="txtAgentCodeName" runat="server" />
		<asp:RequiredFieldValidator id="valAgentCodeName" ControlToValidate="txtAgentCodeName" ErrorMessage="Please enter your code name." runat="server" /><br />
		Password: <asp:TextBox id="txtPassword" TextMode="Password" runat="server" />
		<asp:RequiredFieldValidator id="valPassword" ControlToValidate="txtPassword" ErrorMessage="Please enter your password." runat="server" /><br />
		<asp:Button id="btnSubmit" Text="Login" OnClick="SubmitClicked" runat="server" />
	</form>
	<ufo:Footer id="footer" runat="server" />
</body>
</html>
