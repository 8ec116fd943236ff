<%@ Control Language="C#" AutoEventWireup="false" Inherits="briberix.pieChart" %>
