<%@ Page Language="C#" MasterPageFile="~/_layouts/application.master" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.Utilities" %>
<%-- Stand-in for SharePoint: the site's home page, listing its lists. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= SPHttpUtility.HtmlEncode(SPContext.Current.Web.Title) %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= SPHttpUtility.HtmlEncode(SPContext.Current.Web.Title) %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <h3>Lists</h3>
  <ul>
  <% foreach (SPList list in SPContext.Current.Web.Lists) { %>
    <li><a href="<%= SPHttpUtility.HtmlUrlAttributeEncode(list.DefaultViewUrl) %>"><%= SPHttpUtility.HtmlEncode(list.Title) %></a></li>
  <% } %>
  </ul>
</asp:Content>
