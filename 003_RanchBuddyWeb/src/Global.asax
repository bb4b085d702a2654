<%@ Application Codebehind="Global.asax.cs" Inherits="RanchBuddy.Web.MvcApplication" Language="C#" %>
