<%@ Application Codebehind="Global.asax.cs" Inherits="IXREMEX.WebClient.MvcApplication" Language="C#" %>
