// Stand-in for SharePoint: the web controls and page base classes that the project's pages and controls use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode { Invalid, Display, Edit, New }

    public class UnsecuredLayoutsPageBase : Page { }

    public class LayoutsPageBase : UnsecuredLayoutsPageBase { }

    /// <summary>The dialog master page: its OK button is the control with ID "BtnOK".</summary>
    public class DialogMaster : MasterPage
    {
        public Button OkButton { get { return (Button)FindControl("BtnOK"); } }
    }

    public abstract class InputFormSection : UserControl { }

    public abstract class ButtonSection : UserControl { }

    public class RepeatedControls : Control, INamingContainer { }

    /// <summary>A toolbar: its parts in a block with the toolbar's client ID, where scripts add further parts.</summary>
    public class ToolBar : RepeatedControls
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"" + ClientID + "\" class=\"ms-toolbar\">");
            RenderChildren(writer);
            writer.Write("</div>");
        }
    }

    /// <summary>The Actions menu: a link that opens the menu of its FeatureMenuTemplate.</summary>
    public class ActionsMenu : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(MenuButton.Link(this, "Actions"));
            RenderChildren(writer);
        }
    }

    /// <summary>The Settings menu: a link that opens the menu of its FeatureMenuTemplate.</summary>
    public class SettingsMenu : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(MenuButton.Link(this, "Settings"));
            RenderChildren(writer);
        }
    }

    internal static class MenuButton
    {
        /// <summary>The link that opens, through the client script's OpenMenu, the menu built from the menu's FeatureMenuTemplate.</summary>
        internal static string Link(Control menu, string text)
        {
            foreach (Control child in menu.Controls)
                if (child is FeatureMenuTemplate)
                    return "<a href=\"#\" class=\"ms-menubutton\" onclick=\"return OpenMenu('" + child.ClientID + "', this);\">" + text + "</a>";
            return text;
        }
    }

    /// <summary>A menu's entries: a hidden block with the template's client ID holding ie:menuitem elements.</summary>
    public class FeatureMenuTemplate : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"" + ClientID + "\" style=\"display:none\">");
            RenderChildren(writer);
            writer.Write("</div>");
        }
    }

    /// <summary>Holds an instantiated template; it belongs to the page of the request even before it is added to it.</summary>
    public class TemplateContainer : Control, INamingContainer
    {
        public TemplateContainer()
        {
            if (HttpContext.Current != null) Page = HttpContext.Current.Handler as Page;
        }
    }

    /// <summary>A named template, looked up by SPControlTemplateManager from the .ascx files under /_controltemplates.</summary>
    [ParseChildren(true)]
    public class RenderingTemplate : Control
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(TemplateContainer))]
        public ITemplate Template { get; set; }
    }

    public static class SPControlTemplateManager
    {
        /// <summary>The template of the RenderingTemplate with that ID in any .ascx under /_controltemplates, or null.</summary>
        public static ITemplate GetTemplateByName(string templateName)
        {
            HttpContext context = HttpContext.Current;
            Page page = context.Handler as Page ?? new Page();
            string folder = context.Server.MapPath("~/_controltemplates");
            foreach (string file in Directory.GetFiles(folder, "*.ascx"))
            {
                Control control = page.LoadControl("~/_controltemplates/" + Path.GetFileName(file));
                foreach (Control child in control.Controls)
                {
                    RenderingTemplate template = child as RenderingTemplate;
                    if (template != null && template.ID == templateName) return template.Template;
                }
            }
            return null;
        }
    }

    public class TemplateBasedControl : Control
    {
        protected virtual string DefaultTemplateName { get { return null; } }

        protected override void CreateChildControls()
        {
            ITemplate template = SPControlTemplateManager.GetTemplateByName(DefaultTemplateName);
            if (template == null) return;
            TemplateContainer container = new TemplateContainer();
            template.InstantiateIn(container);
            Controls.Add(container);
        }
    }

    /// <summary>Shows its content only to a user who holds the permissions it names.</summary>
    public class SPSecurityTrimmedControl : WebControl
    {
        public SPSecurityTrimmedControl() { }
        protected SPSecurityTrimmedControl(HtmlTextWriterTag tag) : base(tag) { }

        public PermissionContext PermissionContext { get; set; }
        public PermissionMode PermissionMode { get; set; }
        public string PermissionsString { get; set; }

        protected bool HasRights
        {
            get
            {
                if (string.IsNullOrEmpty(PermissionsString)) return true;
                SPBasePermissions permissions = (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), PermissionsString);
                SPContext context = SPContext.Current;
                return RightsSensitiveVisibilityHelper.UserHasRights(PermissionContext, permissions, PermissionMode, context == null ? null : context.List);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (HasRights) base.Render(writer);
        }
    }

    /// <summary>A toolbar link with an image.</summary>
    public class FormButton : SPSecurityTrimmedControl
    {
        public FormButton() : base(HtmlTextWriterTag.A) { }

        public string Text { get; set; }
        public string ImageUrl { get; set; }
        public string NavigateUrl { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Href, NavigateUrl);
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(ImageUrl))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Src, ImageUrl);
                writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
                writer.RenderBeginTag(HtmlTextWriterTag.Img);
                writer.RenderEndTag();
            }
            writer.WriteEncodedText(Text ?? "");
        }
    }
}
