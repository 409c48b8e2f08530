<%@ Page Language="C#" MasterPageFile="~/_layouts/application.master" Inherits="SharePointHost.FormPage, SharePointHost" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.Utilities" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<%@ Register TagPrefix="PelteNix" Namespace="PelteNix.SharePoint.ListFeatures.Controls" Assembly="PelteNix.SharePoint.ListFeatures" %>
<%-- Stand-in for SharePoint: a list's item forms DispForm.aspx, EditForm.aspx and NewForm.aspx (the host serves it for
     their URLs, with List={id}); plain, they show the item and a toolbar, which the list features' form menu item extends. --%>
<script runat="server">
  protected SPList List { get { return SPContext.Current.List; } }
  protected SPListItem Item { get { return SPContext.Current.ListItem; } }
</script>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= SPHttpUtility.HtmlEncode(List.Title) %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= SPHttpUtility.HtmlEncode(List.Title) %>: <%= FormMode == SPControlMode.New ? "New Item" : FormMode == SPControlMode.Edit ? "Edit Item" : "View Item" %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <SharePoint:ToolBar ID="FormToolBar" runat="server">
    <% if (FormMode == SPControlMode.Display && Item != null) { %><a href="<%= SPHttpUtility.HtmlUrlAttributeEncode(List.Forms[PAGETYPE.PAGE_EDITFORM].ServerRelativeUrl + "?ID=" + Item.ID) %>">Edit Item</a><% } %>
    <a href="<%= SPHttpUtility.HtmlUrlAttributeEncode(List.DefaultViewUrl) %>">Close</a>
    <PelteNix:ListFeatureFormMenuItem runat="server" />
  </SharePoint:ToolBar>
  <% if (Item != null) { %>
  <table>
    <tr><td class="ms-formlabel">ID</td><td class="ms-formbody"><%= Item.ID %></td></tr>
    <tr><td class="ms-formlabel"><%= Item.File != null ? "Name" : "Title" %></td><td class="ms-formbody"><%= SPHttpUtility.HtmlEncode(Item.File != null ? Item.Name : Item.Title) %></td></tr>
  </table>
  <% } %>
</asp:Content>
