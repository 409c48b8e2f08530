<%@ Control Language="C#" Inherits="PelteNix.SharePoint.ListFeatures.ListFeatureAdder" %>
<%-- The definitions that can be added to the list, one row each with its Add button. --%>
<p><asp:Label ID="lblPageDescription" runat="server" Text="<%$ Resources:lf, ListFeaturesAddDescription %>" /></p>
<table class="ms-listviewtable" cellpadding="4">
  <tr>
    <th colspan="2"><asp:Literal ID="ltrlNameHeading" runat="server" Text="<%$ Resources:lf, ListFeaturesAddName %>" /></th>
    <th><asp:Literal ID="ltrlStatusHeading" runat="server" /></th>
  </tr>
<asp:Repeater ID="rptrFeatureList" runat="server">
  <ItemTemplate>
    <tr>
      <td><img src="/_layouts/images/<%# Eval("ImageUrl") %>" alt="<%# Eval("ImageAlt") %>" /></td>
      <td><b><%# Eval("Title") %></b><br /><%# Eval("Description") %></td>
      <td><asp:Button ID="btnAddFeature" runat="server" Text="<%$ Resources:lf, ListFeaturesAddButton %>" CommandArgument='<%# Eval("DefinitionId") %>' OnClick="BtnAddFeature_Click" CssClass="ms-ButtonHeightWidth" /></td>
    </tr>
  </ItemTemplate>
</asp:Repeater>
</table>
<asp:Label ID="lblEmptyFeaturesText" runat="server" />
