<%@ Control Language="C#" AutoEventWireup="false" Inherits="briberix.BRABEVIOComponents.BRABEVIOCrossTabWizard" %>
<% string[] fields = SpanOutput.Split(new string[] { "^^" }, StringSplitOptions.RemoveEmptyEntries); %>
<table>
	<tr><td colspan="2"><a href="javascript:window.open('CrossTabWizard.aspx?vals=<%= Server.UrlEncode(SpanOutput) %>', 'ctwizard', 'width=400,height=400')">Open the wizard</a></td></tr>
	<% foreach (string axis in new string[] { "yaxis1", "xaxis1", "xaxis2" }) { %>
	<tr><td><%= axis == "yaxis1" ? "Rows" : axis == "xaxis1" ? "Columns" : "Values" %></td><td><select name="<%= axis %>"><option value=""></option>
		<% foreach (string f in fields) { string[] p = f.Split(new string[] { "$$" }, StringSplitOptions.None); %><option value="<%= p[0] %>"><%= p[1] %></option><% } %>
	</select></td></tr>
	<% } %>
	<tr><td>Function</td><td><select name="crTabFunction"><option>Sum</option><option>Count</option><option>Avg</option><option>Min</option><option>Max</option></select></td></tr>
	<tr><td>Row criteria</td><td><input type="text" name="criString" value="" /></td></tr>
	<tr><td>Cell criteria</td><td><input type="text" name="contentCriString" value="" /></td></tr>
</table>
