using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;

namespace PelteNix.SharePoint.ListFeatures.Controls
{
    /// <summary>
    /// Keeps the schedule text in a hidden field and shows it as a link that opens a modal picker
    /// dialog.
    /// </summary>
    public class ScheduleSelector : WebControl, IPostBackEventHandler
    {
        private HiddenField hiddenField;
        private LinkButton linkButton;

        public string ScheduleString
        {
            get
            {
                EnsureChildControls();
                return hiddenField.Value;
            }
            set
            {
                EnsureChildControls();
                hiddenField.Value = value;
                linkButton.Text = hiddenField.Value;
                // The click script is set only in this setter, so the link opens no dialog until
                // ScheduleString is assigned.
                linkButton.OnClientClick = Url;                
            }
        }

        protected string Url
        {
            get
            {
                // Only placeholder {1} is used, and the web argument is ignored. The value is read
                // client side from the hidden field at click time, and encoded for the query string.
                string url = string.Format("ScheduleSelector.aspx?Value={1}", 
                    SPContext.Current.Web, 
                    string.Format("'+encodeURIComponent(document.getElementById('{0}').value)+'", hiddenField.ClientID));

                string options = "dialogWidth:400px;dialogHeight:300px;resizable:yes";
                // When the dialog returns a value, the script writes it into the hidden field and
                // the link text, found by the client IDs they render with.
                string func = string.Format("function(rv){{if(rv){{document.getElementById('{0}').value = rv;document.getElementById('{1}').innerText = rv}}}}", hiddenField.ClientID, linkButton.ClientID);
                return string.Format("commonShowModalDialog('{0}','{1}',{2}, null);return false", url, options, func);
            }
        }


        protected override void CreateChildControls()
        {
            hiddenField = new HiddenField();
            // The hidden field takes the control's own ID so the client script can find it; the
            // link gets the "link" suffix.
            hiddenField.ID = this.ID;
            linkButton = new LinkButton();
            linkButton.ID = this.ID + "link";//A link cannot have duplicate ID's
            Controls.Add(linkButton);
            
            Controls.Add(hiddenField);
        }

        public override void RenderControl(System.Web.UI.HtmlTextWriter writer)
        {
            linkButton.RenderControl(writer);
            hiddenField.RenderControl(writer);
        }

        #region IPostBackEventHandler Members

        public void RaisePostBackEvent(string eventArgument)
        {
            
        }

        #endregion
    }
}
