<%@ Page Title="Edit Account" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage<RanchBuddy.Core.Domain.Account>" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Your Account: <%= Html.Encode(Model.Username) %></h2>
    <%= Html.ValidationSummary() %>
    <form method="post" action="<%= Url.Action("EditAccount", "Account") %>">
        <%= Html.TextBoxEx("First name", "FirstName") %>
        <%= Html.TextBoxEx("Last name", "LastName") %>
        <%= Html.TextBoxEx("Email", "Email") %>
        <%= Html.TextBoxEx("Zip code", "Zipcode") %>
        <%= Html.TextBoxEx("Home phone", "HomePhone") %>
        <%= Html.TextBoxEx("Work phone", "WorkPhone") %>
        <%= Html.TextBoxEx("Cell phone", "CellPhone") %>
        <%= Html.TextBoxEx("Birth date", "Birthdate") %>
        <%= Html.TextBoxEx("Website", "Website") %>
        <%= Html.TextBoxEx("Secret question", "SecretQuestion") %>
        <%= Html.TextBoxEx("Secret answer", "SecretAnswer") %>
        <p><input type="submit" value="Save" /></p>
    </form>
    <p><a href="<%= Url.Action("ChangePassword", "Account") %>">Change your password</a></p>
</asp:Content>
