<%@ Page Language="C#" AutoEventWireup="false" Inherits="briberix.BRABEVIOComponents.CrossTabWizard" %>
<html>
<head>
	<title>Cross-tab wizard</title>
	<script type="text/javascript">
		var arrFields = new Array();
		<%= jsArray %>
		// A field double-clicked: it becomes the next free axis of the opener's cross-tab form.
		function showCriWizard(span) {
			var f = window.opener.document.forms['Form1'];
			var axes = ['yaxis1', 'xaxis1', 'xaxis2'];
			for (var i = 0; i < axes.length; i++) {
				if (f[axes[i]].value == '') { f[axes[i]].value = span.id; return; }
			}
		}
	</script>
</head>
<body>
	<p>Double-click the fields for the rows, the columns and the values, in that order.</p>
	<%= SpanOutput %>
	<p><a href="javascript:window.close()">Done</a></p>
</body>
</html>
