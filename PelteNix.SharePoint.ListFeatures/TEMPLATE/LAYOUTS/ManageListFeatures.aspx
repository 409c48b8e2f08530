<%@ Page Language="C#" MasterPageFile="~/_layouts/application.master" Inherits="Microsoft.SharePoint.WebControls.LayoutsPageBase" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.Utilities" %>
<%@ Register TagPrefix="PelteNix" Namespace="PelteNix.SharePoint.ListFeatures" Assembly="PelteNix.SharePoint.ListFeatures" %>
<%@ Register TagPrefix="PelteNix" TagName="ListFeatureActivator" Src="~/_controltemplates/ListFeatureActivator.ascx" %>
<%-- The list features of one list (List={id}): their state, activation, settings, and the way to add one. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><asp:Literal runat="server" Text="<%$ Resources:lf, ListFeaturesManageTitle %>" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">
  <asp:Literal runat="server" Text="<%$ Resources:lf, ListFeaturesManageTitle %>" />:
  <a href="<%= SPHttpUtility.HtmlUrlAttributeEncode(SPContext.Current.List.DefaultViewUrl) %>"><%= SPHttpUtility.HtmlEncode(SPContext.Current.List.Title) %></a>
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <PelteNix:ListFeatureScripts runat="server" />
  <PelteNix:ListFeatureActivator ID="ListFeatureActivator" runat="server" />
</asp:Content>
