<%@ Page Language="C#" MasterPageFile="~/_layouts/dialog.master" %>
<%@ Import Namespace="Microsoft.SharePoint.Utilities" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<%-- The schedule picker of a timer job (ScheduleSelector.aspx?Value={schedule}); OK hands the schedule typed to the opener through window.returnValue. --%>
<script runat="server">
  protected void Page_Load(object sender, EventArgs e)
  {
    ((DialogMaster)Master).OkButton.Click += Ok;
    if (!IsPostBack) txtSchedule.Text = Request.QueryString["Value"];
  }

  private void Ok(object sender, EventArgs e)
  {
    ClientScript.RegisterStartupScript(GetType(), "OkAndClose", "<script>window.returnValue='" + SPHttpUtility.EcmaScriptStringLiteralEncode(txtSchedule.Text) + "';doCancel();</" + "script>");
  }
</script>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogHeaderPageTitle" runat="server">Schedule</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogTitle" runat="server">Schedule</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogDescription" runat="server">
  When the timer job runs, for example "every 5 minutes between 0 and 59", "hourly between 0 and 59" or "daily at 15:00:00".
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogBodySection" runat="server">
  <asp:TextBox ID="txtSchedule" runat="server" Columns="40" />
</asp:Content>
