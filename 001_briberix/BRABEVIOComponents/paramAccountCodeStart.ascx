<%@ Control Language="C#" AutoEventWireup="false" Inherits="briberix.BRABEVIOComponents.paramAccountCodeStart" %>
Accounts from <select id="cboAccountCodeStart" runat="server"></select>
to <select id="cboAccountCodeEnd" runat="server"></select>
<input type="hidden" name="AccountCodeStart" value="<%= cAccountCodeStart %>" />
<input type="hidden" name="AccountCodeEnd" value="<%= cAccountCodeEnd %>" /><br />
