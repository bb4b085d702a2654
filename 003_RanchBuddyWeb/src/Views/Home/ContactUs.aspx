<%@ Page Title="Contact Us" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Contact Us</h2>
    <form method="post" action="<%= Url.Action("ContactUs", "Home") %>">
        <%= Html.TextBoxExWithHelp("Email", "Email", this, 1, 1) %>
        <%= Html.TextBoxEx("First name", "FirstName") %>
        <%= Html.TextBoxEx("Last name", "LastName") %>
        <%= Html.TextBoxEx("Phone", "Phone") %>
        <%= Html.TextBoxEx("Subject", "Subject") %>
        <p><label for="Body">Message:</label><%= Html.TextArea("Body") %></p>
        <p><input type="submit" value="Send" /></p>
    </form>
</asp:Content>
