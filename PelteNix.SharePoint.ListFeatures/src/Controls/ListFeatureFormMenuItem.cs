/*
 * Adds list feature custom actions to a SharePoint list form toolbar by writing client script, not
 * by adding server controls to the toolbar. BeforeAddControls finds the enclosing ToolBar,
 * registers an embedded script library and starts an empty script buffer. Each action is then
 * built as a FormButton, filtered against the current item's registration and trimmed by rights.
 * The button is rendered to HTML and becomes addFormSeparator and addFormItem calls aimed at the
 * toolbar's client ID. AfterAddControls registers the whole buffer as one startup script. The
 * toolbar location is chosen from the current form mode.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using PelteNix.SharePoint.Helpers;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;
using PelteNix.SharePoint.ListFeatures.Elements;
using Microsoft.SharePoint.Utilities;
using System.IO;
using PelteNix.Helpers;
using PelteNix.Controls;
using System.Reflection;

namespace PelteNix.SharePoint.ListFeatures.Controls
{
    public class ListFeatureFormMenuItem : ListFeatureMenuItem
    {
        /// <summary>
        /// Null until Location is first read; after that it holds the cached result.
        /// </summary>
        private string location;
        /// <summary>
        /// Client ID of the enclosing ToolBar; every generated script call targets it.
        /// </summary>
        private string currentToolBarId = string.Empty;

        public override string Location
        {
            get
            {
                // The form mode is read once per object, so later reads return the cached value.
                if (string.IsNullOrEmpty(location))
                {
                    // Edit gives "EditFormToolbar" and New gives "NewFormToolbar". Any other mode,
                    // Display included, gives "DisplayFormToolbar".
                    SPControlMode mode = SPContext.Current.FormContext.FormMode;
                    switch (mode)
                    {
                        case SPControlMode.Edit:
                            location = "EditFormToolbar";
                            break;
                        case SPControlMode.New:
                            location = "NewFormToolbar";
                            break;
                        default:
                            location = "DisplayFormToolbar";
                            break;
                    }
                }
                return location;
            }
        }

        public ToolBar ToolBar
        {
            get
            {
                // Null when Menu is not a ToolBar, because of the as cast.
                return Menu as ToolBar;
            }
        }

        /// <summary>
        /// Script buffer created in BeforeAddControls, so that method must run before AddControl
        /// and AfterAddControls.
        /// </summary>
        StringBuilder stringBuilder;

        /// <exclude />
        protected override void BeforeAddControls()
        {
            // Precondition: this control sits inside a ToolBar. If it does not, the ClientID read
            // on the next line fails on null.
            Control toolbar = ControlHelper.GetClosestParent<ToolBar>(this);
            
            currentToolBarId = toolbar.ClientID;
            stringBuilder = new StringBuilder();
            
            ClientScriptManager cs = Page.ClientScript;
            
            if (!cs.IsClientScriptBlockRegistered(this.GetType(), "LF.Form.ScriptLib"))
            {
                string writeScript = Helper.GetAssemblyResource("PelteNix.SharePoint.ListFeatures.Resources.Form.ScriptLib.js", 
                    Assembly.GetExecutingAssembly());

                // The script tags are added here because the registration below passes false for
                // addScriptTags.
                writeScript = string.Format("<script type=\"text/javascript\">{0}</script>\n", writeScript);
                // ASP.NET keeps only the first startup script registered under a given type and
                // key, so several menu items on one page share one copy of the library.
                cs.RegisterStartupScript(this.GetType(), "LF.Form.ScriptLib", writeScript, false);
            }
        }

        /// <exclude />
        protected override void AddControl(Control control, int index, ListFeatureCustomActionElement customAction)
        {
            // BuildControl returns null when the item does not match the action's registration,
            // and such actions add no script.
            if (control != null)
            {
                // Example: index 0 gives a separator, then a button. Index 3 gives a separator, a
                // button, then a separator. All three calls use the same index.
                CreateJsSeparator(index);
                CreateJsButton(control, index);
                if (index > 0)
                {
                    CreateJsSeparator(index);
                }
            }
        }

        private void CreateJsSeparator(int nextIndex)
        {
            stringBuilder.AppendLine("addFormSeparator(");
            stringBuilder.AppendFormat("       '{0}', {1});\n", currentToolBarId, nextIndex);
        }

        private void CreateJsButton(Control control, int nextIndex)
        {
            StringBuilder sbLink = new StringBuilder();
            HtmlTextWriter htmlWriter = new HtmlTextWriter(new StringWriter(sbLink));
            // The server control is rendered to HTML text here, because only its markup reaches
            // the page, through the script.
            control.RenderControl(htmlWriter);

            // Single quotes are escaped with JavascriptHelper.EscapeChar because the markup is
            // placed inside a single-quoted JavaScript string below.
            string escapedLink = JavascriptHelper.EscapeChar(sbLink.ToString(), '\'');
            stringBuilder.AppendLine("addFormItem(");
            stringBuilder.AppendFormat("       '{0}',\n", escapedLink);
            stringBuilder.AppendFormat("       '{0}', {1});\n", currentToolBarId, nextIndex);
        }

        /// <exclude />
        protected override void AfterAddControls()
        {
            // "addFormSeparator(" alone is 17 characters, so any appended call passes this check.
            // An empty buffer, with no actions added, registers nothing.
            if (stringBuilder.ToString().Length > 8)
            {
                // A fresh GUID key keeps each instance's script instead of letting one replace
                // another under the same key. Passing true lets ASP.NET add the script tags.
                Page.ClientScript.RegisterStartupScript(GetType(), Guid.NewGuid().ToString(), stringBuilder.ToString(), true);
            }
        }

        /// <exclude />
        protected override Control BuildControl(ListFeatureCustomActionElement customAction)
        {
            SPSecurityTrimmedControl ctrl = null;
            // A null result here means the action is skipped by AddControl.
            if (DoesListItemComplyToRegistration(customAction))
            {
                ctrl = new FormButton();
                ((FormButton)ctrl).Text = customAction.ParsedTitle;
                // ImageUrl is copied only when present. NavigateUrl is set only when Url is
                // present, but its value comes from ParsedUrl.
                if (customAction.ImageUrl != null) ((FormButton)ctrl).ImageUrl = customAction.ImageUrl;
                if (customAction.Url != null) ((FormButton)ctrl).NavigateUrl = customAction.ParsedUrl;
                // With Rights set, the button is security trimmed: the user needs every listed
                // right on the current list. Without Rights, no permission settings are applied.
                if (customAction.Rights != null)
                {
                    ctrl.PermissionsString = customAction.Rights;
                    ctrl.PermissionMode = PermissionMode.All;
                    ctrl.PermissionContext = PermissionContext.CurrentList;
                }
            }
            return ctrl;
        }

        /// <exclude />
        private static bool DoesListItemComplyToRegistration(ListFeatureCustomActionElement customAction)
        {
            // Null when the form shows no list item; in that case every action matches.
            SPListItem item = SPContext.Current.ListItem;

            bool returnValue = true;
            // A missing item, registration type or registration id leaves the result true.
            if (item != null && !string.IsNullOrEmpty(customAction.RegistrationType) && !string.IsNullOrEmpty(customAction.RegistrationId))
            {
                if (customAction.RegistrationType == "ContentType")
                {
                    // Prefix match on the content type ID text. A registered parent ID such as
                    // "0x0101" therefore also matches content types derived from it, whose IDs
                    // start with it.
                    returnValue = item.ContentType.Id.ToString().StartsWith(customAction.RegistrationId);
                }
                else if (customAction.RegistrationType == "List")
                {
                    // Compares the text of the template enum value, for example "DocumentLibrary".
                    returnValue = item.ParentList.BaseTemplate.ToString() == customAction.RegistrationId;
                }
                else if (customAction.RegistrationType == "FileType")
                {
                    returnValue = false;
                    string url = item.Url;
                    // Example: "Shared Documents/Report.DOCX" gives "docx", which is compared with
                    // the lowercased RegistrationId. No dot, or a dot only at position 0, leaves
                    // the result false.
                    int delimPos = url.LastIndexOf('.');
                    if (delimPos > 0)
                    {
                        url = url.Substring(delimPos + 1).ToLower();
                        returnValue = url == customAction.RegistrationId.ToLower();
                    }
                }
                else if (customAction.RegistrationType == "ProgId")
                {
                    // Items without a file never match a ProgId registration.
                    returnValue = false;
                    if (item.File != null)
                    {
                        returnValue = item.File.ProgID == customAction.RegistrationId;
                    }
                }
            }
            // A RegistrationType other than the four handled values keeps the result true.
            return returnValue;
        }
    }
}
