<%@ Page Title="Register" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Register</h2>
    <%= Html.ValidationSummary() %>
    <form method="post" action="<%= Url.Action("Register", "Account") %>">
        <%= Html.TextBoxEx("First name", "firstName") %>
        <%= Html.TextBoxEx("Last name", "lastName") %>
        <%= Html.TextBoxExWithHelp("Zip code", "zipCode", this, 2, 1) %>
        <%= Html.TextBoxEx("Home phone", "homePhone") %>
        <%= Html.TextBoxEx("Work phone", "workPhone") %>
        <%= Html.TextBoxEx("Cell phone", "cellPhone") %>
        <%= Html.TextBoxEx("Birth date", "birthDate") %>
        <%= Html.TextBoxEx("Website", "website") %>
        <%= Html.TextBoxEx("Email", "email") %>
        <%= Html.TextBoxEx("Username", "userName") %>
        <%= Html.PasswordEx("Password", "password") %>
        <p><%= Html.Help(this, 3, 2) %> <%= Html.Help(this, 4, 3) %></p>
        <%= Html.PasswordEx("Confirm password", "confirmPassword") %>
        <%= Html.TextBoxEx("Secret question", "secretQuestion") %>
        <%= Html.TextBoxEx("Secret answer", "secretAnswer") %>
        <%= Html.Hidden("termID") %>
        <p><label for="terms">Member agreement:</label><%= Html.TextArea("terms", new { @readonly = "readonly", rows = 6, cols = 60 }) %></p>
        <p><label for="agreeWithTerms">I agree:</label><input type="checkbox" id="agreeWithTerms" name="agreeWithTerms" value="true" /></p>
        <p><label for="captcha">Type the text:</label><img src="<%= ConfigurationService.GetRoot() %>CaptchaImage.axd" alt="captcha" /></p>
        <%= Html.TextBoxEx("Text in the picture", "captcha") %>
        <p><input type="submit" value="Register" /></p>
    </form>
</asp:Content>
