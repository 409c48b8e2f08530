<%@ Page Language="C#" MasterPageFile="~/_layouts/application.master" Inherits="Microsoft.SharePoint.WebControls.LayoutsPageBase" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.Utilities" %>
<%@ Register TagPrefix="PelteNix" TagName="ListFeatureAdder" Src="~/_controltemplates/ListFeatureAdder.ascx" %>
<%-- The list feature definitions that can be added to one list (List={id}). --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><asp:Literal runat="server" Text="<%$ Resources:lf, ListFeaturesAddTitle %>" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">
  <asp:Literal runat="server" Text="<%$ Resources:lf, ListFeaturesAddTitle %>" />: <%= SPHttpUtility.HtmlEncode(SPContext.Current.List.Title) %>
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <PelteNix:ListFeatureAdder ID="ListFeatureAdder" runat="server" />
  <p><a href="ManageListFeatures.aspx?List=<%= SPContext.Current.ListId %>"><asp:Literal runat="server" Text="<%$ Resources:lf, ListFeaturesAddBack %>" /></a></p>
</asp:Content>
