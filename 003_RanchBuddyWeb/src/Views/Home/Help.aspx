<%@ Page Title="Help" Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Help</h2>
    <p>Click a question mark beside a field to read what it is for. If you are still stuck,
    <a href="<%= Url.Action("ContactUs", "Home") %>">contact us</a>.</p>
</asp:Content>
