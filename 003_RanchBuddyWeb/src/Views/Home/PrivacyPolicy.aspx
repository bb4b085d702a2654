<%@ Page Title="Privacy Policy" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Privacy Policy</h2>
    <p>We keep the details you give us to run the site and to answer you. We do not sell them or give
    them to others, and we send you mail only about your account or when you ask us to.</p>
</asp:Content>
