<%@ Control Language="C#" Inherits="PelteNix.SharePoint.ListFeatures.ListFeatureActivator" %>
<%-- The list's list features, one row each, with their Activate/Deactivate and Settings buttons. --%>
<p><asp:Button ID="btnAdd" runat="server" Text="<%$ Resources:lf, ListFeaturesManageAdd %>" OnClick="BtnAdd_Click" CssClass="ms-ButtonHeightWidth" /></p>
<table class="ms-listviewtable" cellpadding="4">
<asp:Repeater ID="repeater" runat="server">
  <ItemTemplate>
    <tr class="<%# Eval("ClassName") %>">
      <td><img src="/_layouts/images/<%# Eval("ImageUrl") %>" alt="<%# Eval("ImageAlt") %>" /></td>
      <td>
        <b><%# Eval("Title") %></b><br />
        <%# Eval("Description") %>
        <asp:Label runat="server" CssClass="ms-error" Visible='<%# Convert.ToBoolean(Eval("Error")) %>' Text='<%# Eval("ErrorDescription") %>' />
      </td>
      <td>
        <asp:Button ID="btnActivate" runat="server" Text="<%$ Resources:wss, ManageFeatures_Activate %>" Visible='<%# Convert.ToBoolean(Eval("Inactive")) %>' CommandArgument='<%# Eval("FeatureId") %>' OnClick="BtnActivateFeature_Click" CssClass="ms-ButtonHeightWidth" />
        <asp:Button ID="btnDeactivate" runat="server" Text="<%$ Resources:wss, ManageFeatures_Deactivate %>" Visible='<%# Convert.ToBoolean(Eval("Active")) %>' CommandArgument='<%# Eval("FeatureId") %>' OnClick="BtnActivateFeature_Click" CssClass="ms-ButtonHeightWidth" />
        <asp:Button ID="btnSettings" runat="server" Text="<%$ Resources:lf, ListFeaturesManageSettings %>" CommandArgument='<%# Eval("FeatureId") %>' OnClick="BtnSettings_Click" CssClass="ms-ButtonHeightWidth" />
      </td>
    </tr>
  </ItemTemplate>
</asp:Repeater>
</table>
<asp:Label ID="lblEmpty" runat="server" />
