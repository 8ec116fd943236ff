<%@ Control Language="C#" AutoEventWireup="false" Inherits="briberix.BRABEVIOComponents.paramRateGroup" %>
Rate group <select id="cRateGroupID" runat="server"></select>
<input type="hidden" name="RateGroup" value="<%= startingValue %>" /><br />
