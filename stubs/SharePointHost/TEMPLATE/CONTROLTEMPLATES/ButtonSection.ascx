<%@ Control Language="C#" Inherits="Microsoft.SharePoint.WebControls.ButtonSection" %>
<%-- Stand-in for SharePoint: the button row of an input form. --%>
<tr>
  <td colspan="2" align="right" class="ms-formbody">
    <SharePoint:RepeatedControls ID="RptControls" runat="server" />
    <asp:PlaceHolder ID="PlaceHolderButtonCancel" runat="server"><input type="button" value="Cancel" class="ms-ButtonHeightWidth" onclick="history.back();" /></asp:PlaceHolder>
  </td>
</tr>
