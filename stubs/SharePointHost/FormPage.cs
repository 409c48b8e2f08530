// Stand-in for the SharePoint server: the base of its item form page, which sets the form mode that SPContext reports.
using System;
using System.IO;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace SharePointHost
{
    /// <summary>The host's DispForm.aspx, EditForm.aspx and NewForm.aspx of every list (see AppHost.Process).</summary>
    public class FormPage : Page
    {
        /// <summary>The mode of the form named in the requested URL.</summary>
        public SPControlMode FormMode
        {
            get
            {
                string form = Path.GetFileNameWithoutExtension(Request.RawUrl.Split('?')[0]);
                return string.Equals(form, "EditForm", StringComparison.OrdinalIgnoreCase) ? SPControlMode.Edit : string.Equals(form, "NewForm", StringComparison.OrdinalIgnoreCase) ? SPControlMode.New : SPControlMode.Display;
            }
        }

        protected override void OnPreInit(EventArgs e)
        {
            Context.Items[SPContext.FormModeKey] = FormMode;
            base.OnPreInit(e);
        }
    }
}
