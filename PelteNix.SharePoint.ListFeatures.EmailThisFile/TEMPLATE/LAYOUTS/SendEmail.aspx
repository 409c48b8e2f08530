<%@ Page Language="C#" MasterPageFile="~/_layouts/dialog.master" Inherits="PelteNix.SharePoint.ListFeatures.EmailThisFile.SendEmail" %>
<%-- Mails the file of one item (List={id}&ID={item}&Feature={instance}); the dialog's OK button sends. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogHeaderPageTitle" runat="server">E-mail this file</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogTitle" runat="server">E-mail this file</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogBodySection" runat="server">
  <div class="ms-error"><asp:Literal ID="litError" runat="server" /></div>
  <table cellpadding="0" cellspacing="0" width="100%">
    <tr>
      <td class="ms-formlabel">File</td>
      <td class="ms-formbody"><asp:Literal ID="litFileName" runat="server" /></td>
    </tr>
    <tr>
      <td class="ms-formlabel">From</td>
      <td class="ms-formbody"><asp:TextBox ID="txtSender" runat="server" Columns="50" ReadOnly="true" /> <span class="ms-error"><asp:Literal ID="litSender" runat="server" /></span></td>
    </tr>
    <tr>
      <td class="ms-formlabel">To</td>
      <td class="ms-formbody"><asp:TextBox ID="txtRecipient" runat="server" Columns="50" /> <span class="ms-error"><asp:Literal ID="litRecipient" runat="server" /></span></td>
    </tr>
    <tr>
      <td class="ms-formlabel">Subject</td>
      <td class="ms-formbody"><asp:TextBox ID="txtSubject" runat="server" Columns="50" /></td>
    </tr>
    <tr>
      <td class="ms-formlabel">Message</td>
      <td class="ms-formbody"><asp:TextBox ID="txtBody" runat="server" TextMode="MultiLine" Rows="8" Columns="50" /></td>
    </tr>
  </table>
</asp:Content>
