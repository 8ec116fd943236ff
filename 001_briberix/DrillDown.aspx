<%@ Page Language="C#" AutoEventWireup="false" Inherits="briberix.DrillDown" %>
<html>
<body>
	<form id="Form1" method="post" runat="server">
		<asp:DataGrid id="DataGrid1" runat="server" />
	</form>
</body>
</html>
