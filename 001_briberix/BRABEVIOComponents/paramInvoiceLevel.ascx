<%@ Control Language="C#" AutoEventWireup="false" Inherits="briberix.BRABEVIOComponents.paramInvoiceLevel" %>
Account level <select id="InvoiceLevel" runat="server"></select>
<input type="hidden" name="AccountStart" value="<%= aStart %>" />
<input type="hidden" name="AccountLength" value="<%= acctLength %>" /><br />
