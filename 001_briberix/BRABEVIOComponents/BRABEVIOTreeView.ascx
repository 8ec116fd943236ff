<%@ Control Language="C#" AutoEventWireup="false" Inherits="briberix.BRABEVIOComponents.BRABEVIOTreeView" %>
