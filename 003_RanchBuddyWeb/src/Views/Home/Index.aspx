<%@ Page Title="Home" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2><%= Html.Encode(ViewData["Message"]) %></h2>
    <%= Html.TalkingHorse(this, "Howdy! RanchBuddy brings horse people together: ranches, trainers, events and friends near you.") %>
    <p><a href="<%= Url.Action("WhatIsYourZipCode", "Home") %>">Tell us your zip code</a> to see what is near you.</p>
</asp:Content>
