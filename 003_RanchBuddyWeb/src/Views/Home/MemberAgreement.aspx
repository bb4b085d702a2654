<%@ Page Title="Member Agreement" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Member Agreement</h2>
    <p>By joining RanchBuddy you agree to give true details about yourself, to treat other members with
    respect, and not to post anything unlawful or that you have no right to share. We may close an
    account that breaks this agreement.</p>
</asp:Content>
