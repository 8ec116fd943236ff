<%@ Application Inherits="briberix.Global" %>
