<%@ Page Language="C#" AutoEventWireup="false" Inherits="briberix.graph" %>
<html>
<head>
	<title>Graph</title>
	<script type="text/javascript" src="scripts/brabevio.js"></script>
</head>
<body>
	<form id="Form1" method="post" runat="server">
		<asp:Label id="Label1" runat="server" />
		<select id="Select1" size="8" runat="server"></select>
		<span id="ssDescription"></span>
		<asp:Label id="Label3" runat="server" />
		<asp:PlaceHolder id="PlaceHolder1" runat="server" />
		<p><asp:Label id="Label2" runat="server">Parameters</asp:Label></p>
		<asp:PlaceHolder id="Placeholder2" runat="server" />
		<p><input type="submit" id="Submit1" value="Show Graph" runat="server" /></p>
		<asp:DataGrid id="DataGrid1" runat="server" />
	</form>
</body>
</html>
