<%@ Control Language="C#" Inherits="Microsoft.SharePoint.WebControls.InputFormSection" %>
<%-- Stand-in for SharePoint: one labelled row of an input form. --%>
<tr>
  <td class="ms-formlabel"><asp:Literal ID="LiteralTitle" runat="server" /></td>
  <td class="ms-formbody"><asp:PlaceHolder ID="PlaceHolderControls" runat="server" /></td>
</tr>
