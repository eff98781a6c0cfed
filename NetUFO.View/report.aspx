<%@ Page Inherits="NetUFO.View.ReportPage" %>
<html>
<head><title>NetUFO: Report</title></head>
<body>
	<ufo:Header id="header" runat="server" />
	<ufo:Navigation id="navigation" runat="server" />
	<form id="frmReport" runat="server">
		Location:<br /><ufo:LocationList id="lstLocation" runat="server" /><br />
		Title: <asp:TextBox id="txtReportTitle" runat="server" />
		<asp:RequiredFieldValidator id="valReportTitle" ControlToValidate="txtReportTitle" ErrorMessage="Please enter a title." runat="server" /><br />
		Sighting:<br /><asp:TextBox id="txtReportText" TextMode="MultiLine" Rows="8" Columns="60" runat="server" />
		<asp:RequiredFieldValidator id="valReportText" ControlToValidate="txtReportText" ErrorMessage="Please describe the sighting." runat="server" /><br />
		<asp:Button id="btnSubmit" Text="File Report" OnClick="SubmitClicked" runat="server" />
	</form>
	<ufo:Footer id="footer" runat="server" />
</body>
</html>
