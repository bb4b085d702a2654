<%@ Page Title="Email Verified" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Email Verified</h2>
    <p>Thank you, your email address is verified. <a href="<%= Url.Action("LogOn", "Account") %>">Log in</a></p>
</asp:Content>
