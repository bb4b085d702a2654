<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" Theme="" %>
<%-- The help dialog's content, loaded by jqModal from Home/Help?partial=true&HelpID=N. --%>
<div class="help" id="help<%= ViewData["HelpMessageID"] %>">
    <a href="#" class="jqmClose">Close</a>
    <p><%= Html.Encode(ViewData["HelpMessage"]) %></p>
</div>
