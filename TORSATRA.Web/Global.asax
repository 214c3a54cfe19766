<%@ Application Codebehind="Global.asax.cs" Inherits="TORSATRA.Web.MvcApplication" Language="C#" %>
