<%@ Control Language="C#" AutoEventWireup="false" Inherits="briberix.BRABEVIOComponents.paramDateRange" %>
<asp:Label id="Label1" runat="server">From</asp:Label>
<input type="text" name="DateStart" value="<%= cDateStart %>" /> <a href="javascript:openCalendar('DateStart')">...</a>
<asp:Label id="Label2" runat="server">To</asp:Label>
<input type="text" name="DateEnd" value="<%= cDateEnd %>" /> <a href="javascript:openCalendar('DateEnd')">...</a>
<input type="hidden" name="Range" value="<%= cRange %>" /><br />
