<%@ Page Language="C#" AutoEventWireup="false" Inherits="briberix.BRABEVIOComponents.cal" %>
<html>
<head><title>Calendar</title></head>
<body>
	<form id="Form1" method="post" runat="server">
		<asp:Calendar id="Calendar1" runat="server" />
	</form>
</body>
</html>
