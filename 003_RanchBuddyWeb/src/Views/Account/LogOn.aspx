<%@ Page Title="Log In" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Log In</h2>
    <%= Html.ValidationSummary() %>
    <form method="post" action="<%= Url.Action("LogOn", "Account") %>">
        <%= Html.Hidden("returnUrl", Request.QueryString["returnUrl"]) %>
        <%= Html.TextBoxEx("Username", "userName") %>
        <%= Html.PasswordEx("Password", "password") %>
        <p><label for="rememberMe">Remember me:</label><%= Html.CheckBox("rememberMe") %></p>
        <p><input type="submit" value="Log In" /></p>
    </form>
    <p><a href="<%= Url.Action("ForgotPassword", "Account") %>">Forgot your password?</a>
    New here? <a href="<%= Url.Action("Register", "Account") %>">Register</a>.</p>
</asp:Content>
