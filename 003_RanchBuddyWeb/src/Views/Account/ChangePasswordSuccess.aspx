<%@ Page Title="Password Changed" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Password Changed</h2>
    <p>Your password is changed. <a href="<%= Url.Action("EditAccount", "Account") %>">Back to your account</a></p>
</asp:Content>
