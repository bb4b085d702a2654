<%@ Page Title="Password Sent" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Password Sent</h2>
    <p>We have mailed you your password. <a href="<%= Url.Action("LogOn", "Account") %>">Log in</a></p>
</asp:Content>
