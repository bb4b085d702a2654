<%@ Page Title="Verification Failed" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Verification Failed</h2>
    <p>We could not find an account for this link. Please check that you opened the whole link from our mail.</p>
</asp:Content>
