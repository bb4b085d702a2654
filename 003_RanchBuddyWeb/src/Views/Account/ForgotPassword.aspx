<%@ Page Title="Forgot Password" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Forgot your password?</h2>
    <%= Html.ValidationSummary() %>
    <p>Give your email or your username, and we will mail you your password.</p>
    <form method="post" action="<%= Url.Action("ForgotPassword", "Account") %>">
        <%= Html.TextBoxEx("Email", "Email") %>
        <%= Html.TextBoxEx("Username", "Username") %>
        <p><input type="submit" value="Send" /></p>
    </form>
</asp:Content>
