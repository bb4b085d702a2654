<%@ Page Language="C#" Inherits="RanchBuddy.Web._Default" Theme="" %>
<%-- The site root: _Default hands the request to MVC, which routes it to Home/Index. --%>
