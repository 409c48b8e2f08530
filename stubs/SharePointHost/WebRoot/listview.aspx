<%@ Page Language="C#" MasterPageFile="~/_layouts/application.master" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.Utilities" %>
<%-- Stand-in for SharePoint: a list's view (the host serves it for the list's URL, with List={id}). --%>
<script runat="server">
  protected SPList List { get { return SPContext.Current.List; } }
  protected string WebUrl(string url) { return SPUrlUtility.CombineUrl(List.ParentWeb.ServerRelativeUrl, url); }
</script>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= SPHttpUtility.HtmlEncode(List.Title) %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= SPHttpUtility.HtmlEncode(List.Title) %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <p><a id="ListFeaturesLink" href="<%= SPHttpUtility.HtmlUrlAttributeEncode(WebUrl("_layouts/ManageListFeatures.aspx?List=" + List.ID)) %>">List features</a></p>
  <table class="ms-listviewtable" cellpadding="4">
    <tr><th>ID</th><th><%= List.BaseTemplate == SPListTemplateType.DocumentLibrary ? "Name" : "Title" %></th></tr>
  <% foreach (SPListItem item in List.Items) { %>
    <tr>
      <td><%= item.ID %></td>
      <td><% if (item.File != null) { %><a href="<%= SPHttpUtility.HtmlUrlAttributeEncode(WebUrl(item.Url)) %>"><%= SPHttpUtility.HtmlEncode(item.Name) %></a><% } else { %><%= SPHttpUtility.HtmlEncode(item.Title) %><% } %></td>
    </tr>
  <% } %>
  </table>
</asp:Content>
