<%@ Control Language="C#" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The rendering templates of the list-features framework. --%>
<SharePoint:RenderingTemplate ID="ListFeatureInformation" runat="server">
  <Template>
    <table cellpadding="0" cellspacing="0" width="100%">
      <tr>
        <td class="ms-formlabel"><asp:Literal runat="server" Text="<%$ Resources:lf, ListFeaturesSettingsTitle %>" /></td>
        <td class="ms-formbody">
          <asp:TextBox ID="tbTitle" runat="server" />
          <asp:Button ID="btnActivateFeature" runat="server" Visible="false" UseSubmitBehavior="false" CssClass="ms-ButtonHeightWidth" Text="<%$ Resources:lf, ListFeaturesSettingsInactive %>" />
          <asp:Button ID="btnDeactivateFeature" runat="server" Visible="false" UseSubmitBehavior="false" CssClass="ms-ButtonHeightWidth" Text="<%$ Resources:lf, ListFeaturesSettingsActive %>" />
          <asp:Button ID="btnErrorFeature" runat="server" Visible="false" UseSubmitBehavior="false" Enabled="false" CssClass="ms-ButtonHeightWidth" Text="<%$ Resources:lf, ListFeaturesSettingsError %>" />
        </td>
      </tr>
      <tr><td class="ms-descriptiontext" colspan="2"><asp:Literal ID="litTypeText" runat="server" /></td></tr>
      <tr><td class="ms-descriptiontext" colspan="2"><asp:Literal ID="litDescriptionText" runat="server" /></td></tr>
    </table>
  </Template>
</SharePoint:RenderingTemplate>
<SharePoint:RenderingTemplate ID="ListFeatureScripts" runat="server">
  <Template>
    <style type="text/css">
      .inactiveText, .inactiveText td { color: #999999; }
    </style>
    <script type="text/javascript">
      // A text box that still shows its default (the watermark) is greyed; typing in it makes it plain.
      function setfocus(box, watermark) {
        box.className = "";
      }
      function setblur(box, watermark) {
        if (box.value == "") box.value = watermark;
        box.className = box.value == watermark ? "inactiveText" : "";
      }
      // A state button (Active, Inactive) shows the action it takes while the mouse is over it.
      function rollover(button, text) {
        if (button.stateText == null) button.stateText = button.value;
        button.value = text;
      }
      function rollout(button) {
        if (button.stateText != null) button.value = button.stateText;
      }
    </script>
  </Template>
</SharePoint:RenderingTemplate>
