<%@ Page Language="C#" MasterPageFile="~/_layouts/application.master" Inherits="PelteNix.SharePoint.ListFeatures.SettingsPage" %>
<%@ Register TagPrefix="PelteNix" Namespace="PelteNix.SharePoint.ListFeatures" Assembly="PelteNix.SharePoint.ListFeatures" %>
<%-- The settings of one list feature instance (List={id}&Feature={id}); SettingsPage writes the body itself. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><asp:Literal runat="server" Text="<%$ Resources:lf, ListFeaturesSettingsPageTitle %>" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><asp:Literal runat="server" Text="<%$ Resources:lf, ListFeaturesSettingsPageTitle %>" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <PelteNix:ListFeatureScripts runat="server" />
  <% RenderAll(); %>
</asp:Content>
