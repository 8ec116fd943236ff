<%@ Control Language="C#" AutoEventWireup="false" Inherits="briberix.BRABEVIOComponents.paramRateCode" %>
Rate code <select id="cRateCodeID" runat="server"></select>
<input type="hidden" name="RateCode" value="<%= startingValue %>" /><br />
