<%@ Page Language="C#" AutoEventWireup="false" Inherits="briberix.BRABEVIOImage" %>
