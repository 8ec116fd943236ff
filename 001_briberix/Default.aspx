<%@ Page Language="C#" AutoEventWireup="false" Inherits="briberix.WebForm1" %>
