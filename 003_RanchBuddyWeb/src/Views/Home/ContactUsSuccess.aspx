<%@ Page Title="Thank You" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <%= Html.TalkingHorse(this, "Thank you for writing to us! We will answer you soon.") %>
</asp:Content>
