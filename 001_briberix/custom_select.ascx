<%@ Control Language="C#" AutoEventWireup="false" Inherits="briberix.custom_select" %>
<div id="DIV1" runat="server"></div>
<select id="CurSelect1" runat="server"></select>
<% if (criteria) { %>
<span id="<%= cID %>_cond" style="display:none">
	<select name="<%= cID %>_op"><option>=</option><option>&lt;&gt;</option><option>&gt;</option><option>&lt;</option></select>
	<input type="text" name="<%= cID %>_val" />
</span>
<script type="text/javascript">function show<%= cID %>(select) { showCondition('<%= cID %>', select); }</script>
<% } %>
