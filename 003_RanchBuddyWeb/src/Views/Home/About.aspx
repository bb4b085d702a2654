<%@ Page Title="About" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>About RanchBuddy</h2>
    <p>RanchBuddy is a community site for horse owners, riders, ranches and trainers. Members find
    stables, events and services near them and keep in touch with each other.</p>
</asp:Content>
