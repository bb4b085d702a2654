<%@ Page Title="Your Zip Code" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>What is your zip code?</h2>
    <form method="post" action="<%= Url.Action("WhatIsYourZipCode", "Home") %>">
        <%= Html.Hidden("url") %>
        <%= Html.TextBoxExWithHelp("Zip code", "Zipcode", this, 2, 1) %>
        <p><input type="submit" value="Go" /></p>
    </form>
</asp:Content>
