<%@ Page Inherits="NetUFO.View.Logout" %>
<html>
<head><title>NetUFO: Logout</title></head>
<body>
	<p>You are logged out. <a href="default.aspx">Home</a></p>
</body>
</html>
