<%@ Page Title="Welcome to RanchBuddy!" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Welcome to RanchBuddy!</h2>
    <p>Your account is made. We have mailed you a link: open it to verify your email address, then <a href="<%= Url.Action("LogOn", "Account") %>">log in</a>.</p>
</asp:Content>
