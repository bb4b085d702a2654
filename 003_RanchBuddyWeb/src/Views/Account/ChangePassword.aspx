<%@ Page Title="Change Password" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Change Password</h2>
    <%= Html.ValidationSummary() %>
    <form method="post" action="<%= Url.Action("ChangePassword", "Account") %>">
        <%= Html.PasswordEx("Current password", "currentPassword") %>
        <%= Html.PasswordEx("New password", "newPassword") %>
        <p><%= Html.Help(this, 3, 1) %> <%= Html.Help(this, 4, 2) %></p>
        <%= Html.PasswordEx("Confirm new password", "confirmPassword") %>
        <p><input type="submit" value="Change Password" /></p>
    </form>
</asp:Content>
