<%@ Page Language="C#" MasterPageFile="~/_layouts/application.master" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.Utilities" %>
<%@ Register TagPrefix="PelteNix" Namespace="PelteNix.SharePoint.ListFeatures.Controls" Assembly="PelteNix.SharePoint.ListFeatures" %>
<%-- Stand-in for SharePoint: a list's view (the host serves it for the list's URL, with List={id}): its toolbar with the
     Actions and Settings menus, and an item menu per item, which the list features' menu items extend. --%>
<script runat="server">
  protected SPList List { get { return SPContext.Current.List; } }
  protected string WebUrl(string url) { return SPUrlUtility.CombineUrl(List.ParentWeb.ServerRelativeUrl, url); }
  protected string FormUrl(PAGETYPE form, SPListItem item) { return List.Forms[form].ServerRelativeUrl + (item == null ? "" : "?ID=" + item.ID); }

  /// <summary>The item's context, as data- attributes of its menu link, for the client script's item menu.</summary>
  protected string ItemMenuContext(SPListItem item)
  {
    string permMaskH, permMaskL;
    PelteNix.Helpers.Helper.ConvertULongToInt32HexPair((ulong)List.EffectiveBasePermissions, out permMaskH, out permMaskL);
    string[] context = { "toolbar-id", ViewToolBar.ClientID, "list-id", List.ID.ToString("B"), "item-id", item.ID.ToString(),
      "item-url", List.ParentWeb.Url + "/" + item.Url, "site-url", List.ParentWeb.ServerRelativeUrl.TrimEnd('/'),
      "content-type-id", item.ContentType.Id.ToString(), "list-template", ((int)List.BaseTemplate).ToString(),
      "prog-id", item.File == null ? "" : item.File.ProgID, "perm-mask-h", permMaskH, "perm-mask-l", permMaskL,
      "display-form-url", FormUrl(PAGETYPE.PAGE_DISPLAYFORM, item), "edit-form-url", FormUrl(PAGETYPE.PAGE_EDITFORM, item) };
    System.Text.StringBuilder attributes = new System.Text.StringBuilder();
    for (int i = 0; i < context.Length; i += 2) attributes.Append(" data-" + context[i] + "=\"" + HttpUtility.HtmlAttributeEncode(context[i + 1]) + "\"");
    return attributes.ToString();
  }
</script>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= SPHttpUtility.HtmlEncode(List.Title) %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= SPHttpUtility.HtmlEncode(List.Title) %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <p><a id="ListFeaturesLink" href="<%= SPHttpUtility.HtmlUrlAttributeEncode(WebUrl("_layouts/ManageListFeatures.aspx?List=" + List.ID)) %>">List features</a></p>
  <SharePoint:ToolBar ID="ViewToolBar" runat="server">
    <% if (List.BaseTemplate != SPListTemplateType.DocumentLibrary) { %><a class="ms-toolbar" href="<%= SPHttpUtility.HtmlUrlAttributeEncode(FormUrl(PAGETYPE.PAGE_NEWFORM, null)) %>">New Item</a><% } %>
    <SharePoint:RepeatedControls ID="ViewMenus" runat="server">
      <SharePoint:ActionsMenu ID="ActionsMenu" runat="server"><SharePoint:FeatureMenuTemplate ID="ActionsMenuTemplate" runat="server" /></SharePoint:ActionsMenu>
      <SharePoint:SettingsMenu ID="SettingsMenu" runat="server"><SharePoint:FeatureMenuTemplate ID="SettingsMenuTemplate" runat="server">
        <ie:menuitem type="option" text="List features" description="Add, activate and configure the list's features." onMenuClick="window.location = '<%= SPHttpUtility.HtmlUrlAttributeEncode(WebUrl("_layouts/ManageListFeatures.aspx?List=" + List.ID)) %>';"></ie:menuitem>
      </SharePoint:FeatureMenuTemplate></SharePoint:SettingsMenu>
      <PelteNix:ListFeatureStandardMenuItem runat="server" />
    </SharePoint:RepeatedControls>
    <PelteNix:ListFeatureEcbMenuItem runat="server" />
  </SharePoint:ToolBar>
  <table class="ms-listviewtable" cellpadding="4">
    <tr><th>ID</th><th><%= List.BaseTemplate == SPListTemplateType.DocumentLibrary ? "Name" : "Title" %></th></tr>
  <% foreach (SPListItem item in List.Items) { %>
    <tr>
      <td><%= item.ID %></td>
      <td><% if (item.File != null) { %><a href="<%= SPHttpUtility.HtmlUrlAttributeEncode(WebUrl(item.Url)) %>"><%= SPHttpUtility.HtmlEncode(item.Name) %></a><% } else { %><%= SPHttpUtility.HtmlEncode(item.Title) %><% } %>
        <a href="#" class="ms-ecb" title="Item menu" onclick="return OpenItemMenu(this);"<%= ItemMenuContext(item) %>>&#9662;</a></td>
    </tr>
  <% } %>
  </table>
</asp:Content>
