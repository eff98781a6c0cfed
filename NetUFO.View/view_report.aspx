<%@ Page Inherits="NetUFO.View.ViewReport" %>
<html>
<head><title>NetUFO: View Report</title></head>
<body>
	<ufo:Header id="header" runat="server" />
	<ufo:Navigation id="navigation" runat="server" />
	<h2><asp:Literal id="ltrlCaption" runat="server" /></h2>
	<h3><asp:Literal id="ltrlReportTitle" runat="server" /></h3>
	<p><asp:Literal id="ltrlDateLoc" runat="server" /></p>
	<p><asp:Literal id="ltrlReport" runat="server" /></p>
	<asp:Repeater id="theFollowups" runat="server">
		<ItemTemplate>
			<p class="followup"><%# Server.HtmlEncode((string)DataBinder.Eval(Container.DataItem, "AgentCodeName")) %>, <%# DataBinder.Eval(Container.DataItem, "Date") %>:<br />
			<%# Server.HtmlEncode((string)DataBinder.Eval(Container.DataItem, "Text")) %></p>
		</ItemTemplate>
	</asp:Repeater>
	<form id="frmAdd" runat="server">
		Followup:<br /><asp:TextBox id="txtFollowup" TextMode="MultiLine" Rows="4" Columns="60" runat="server" />
		<asp:RequiredFieldValidator id="valFollowup" ControlToValidate="txtFollowup" ErrorMessage="Please enter the followup." runat="server" /><br />
		<asp:Button id="btnSubmit" Text="Add Followup" OnClick="SubmitClicked" runat="server" />
	</form>
	<ufo:Footer id="footer" runat="server" />
</body>
</html>
