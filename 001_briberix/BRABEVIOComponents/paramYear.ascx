<%@ Control Language="C#" AutoEventWireup="false" Inherits="briberix.BRABEVIOComponents.paramYear" %>
Year <select id="ReportYear" runat="server"></select>
<input type="hidden" name="DateStart" value="<%= cDateStart %>" />
<input type="hidden" name="DateEnd" value="<%= cDateEnd %>" /><br />
