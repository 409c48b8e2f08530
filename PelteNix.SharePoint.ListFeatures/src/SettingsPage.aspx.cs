/*
 * Renders the settings page of one list feature by writing straight to Response.Output, and
 * handles the page's postbacks. RenderAll writes an information block from a control template,
 * then a table with settings, customizable timer jobs, menu items and buttons. Each input's ID is
 * set to that object's identity key from ConvertKey, so SaveRequestedChanges reads the posted
 * values from Request.Params under the same keys. OnInit branches on __EVENTTARGET; the two
 * activation buttons act and return, and every other postback redirects to ManageListFeatures.aspx
 * for the parent list.
 */
namespace PelteNix.SharePoint.ListFeatures
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Web;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using Microsoft.SharePoint;
  using Microsoft.SharePoint.Administration;
  using Microsoft.SharePoint.Utilities;
  using Microsoft.SharePoint.WebControls;
  using PelteNix.SharePoint.Controls;
  using PelteNix.SharePoint.ListFeatures;
  using PelteNix.SharePoint.ListFeatures.Controls;
  using PelteNix.SharePoint.ListFeatures.Elements;
  using PelteNix.SharePoint.Helpers;

  public class SettingsPage : FixedLayoutsPageBase {
    private ListFeature listFeature;

    /// <summary>
    /// Read from ListFeature.Current once, then cached for the rest of the request.
    /// </summary>
    protected ListFeature ListFeature {
      get {
        if (listFeature == null) {
          listFeature = ListFeature.Current;
        }
        return listFeature;
      }
    }

    protected void RenderAll() {
      RenderGeneralInformation();
      RenderCustomizations();
    }

    protected void RenderCustomizations() {
      // Every render method wraps Response.Output in its own writer, so output appears in call
      // order. The rows written by the calls below land between this table's opening and closing
      // tags.
      var writer = new HtmlTextWriter(Response.Output);
      writer.WriteLine("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">");

      RenderSettings();

      // The element sections appear only when the definition reports customizable elements; the
      // buttons are rendered either way.
      if (ListFeature.Definition.HasCustomizableElements) {
        RenderSectionTitle(GetGlobalResourceObject("lf", "ListFeaturesSettingsTitleElements").ToString());
        RenderSpacing();
        RenderTimerJobs();
        RenderSpacing();
        RenderMenuItems();
        RenderSpacing();
      }

      RenderButtons();

      writer.WriteLine("</table>");
    }

    protected void RenderGeneralInformation() {
      var writer = new HtmlTextWriter(Response.Output);

      // If no template has this name, the whole information block is left out.
      var templateObj = SPControlTemplateManager.GetTemplateByName("ListFeatureInformation");
      if (templateObj != null) {
        var container = new TemplateContainer();
        templateObj.InstantiateIn(container);

        // A missing definition shows only the error button, with a tooltip; otherwise the shown
        // button matches the current state. Its ID is one of the two strings OnInit checks.
        if (ListFeature.Definition.Exists) {
          if (ListFeature.IsActive) {
            var button = container.FindControl("btnDeactivateFeature") as Button;
            button.Visible = true;
            button.Attributes["onmouseover"] = string.Format("rollover(this, '{0}');", GetGlobalResourceObject("wss", "ManageFeatures_Deactivate"));
            button.Attributes["onmouseout"] = "rollout(this);";
          } else {
            var button = container.FindControl("btnActivateFeature") as Button;
            button.Visible = true;
            button.Attributes["onmouseover"] = String.Format("rollover(this, '{0}');", GetGlobalResourceObject("wss", "ManageFeatures_Activate"));
            button.Attributes["onmouseout"] = "rollout(this);";
          }
        } else {
          var button= container.FindControl("btnErrorFeature") as Button;
          button.Visible = true;
          button.ToolTip = HttpContext.GetGlobalResourceObject("lf", "ListFeaturesErrorNotInstalledNotActive").ToString();
        }

        // The box shows the feature's own title, with the definition's title as watermark. Its ID
        // becomes the Title identity key, under which SaveRequestedChanges reads it back.
        var textbox = container.FindControl("tbTitle") as TextBox;
        textbox.Text = ListFeature.GetTitle(SPHelper.CurrentCultureInfo);
        textbox.Columns = 60;
        MakeWatermark(textbox, ListFeature.Definition.GetTitle(SPHelper.CurrentCultureInfo));
        textbox.ID = ListFeature.ConvertKey(ListFeature.Keys.Title, RetrievalMethod.Identity);

        var literal = container.FindControl("litTypeText") as Literal;
        // Fills the type text with "title version", for example "Tasks 1.0", and with a link to
        // the parent list's default view whose URL and title are encoded.
        literal.Text = string.Format(GetGlobalResourceObject("lf", "ListFeaturesSettingsTypeText").ToString(), string.Format("{0} {1}", ListFeature.Definition.GetTitle(SPHelper.CurrentCultureInfo), ListFeature.Definition.Version), string.Format("<a href=\"{0}\" title=\"{1}\">{1}</a>", SPHttpUtility.HtmlUrlAttributeEncode(ListFeature.ParentList.DefaultViewUrl), SPHttpUtility.HtmlEncode(ListFeature.ParentList.Title)));

        literal = container.FindControl("litDescriptionText") as Literal;
        literal.Text = ListFeature.Definition.GetDescription(SPHelper.CurrentCultureInfo);

        container.RenderControl(writer);
      }
    }

    protected void RenderSettings() {
      List<ListFeatureSetting> settings = ListFeature.Settings.Get();
      if (settings.Count > 0) {
        RenderSectionTitle(GetGlobalResourceObject("lf", "ListFeaturesSettingsTitleSettings").ToString());
        RenderSpacing();
        foreach (var setting in settings) {
          RenderSetting(setting);
        }
        RenderSpacing();
      }
    }

    protected void RenderSetting(ListFeatureSetting setting) {
      var writer = new HtmlTextWriter(Response.Output);
      
      // Each setting gets a freshly loaded InputFormSection; if it can't be loaded as one, the
      // setting is left out.
      var section = Page.LoadControl("/_controltemplates/InputFormSection.ascx") as InputFormSection;
      if (section != null) {
        var literal = section.FindControl("LiteralTitle") as Literal;
        literal.Text = setting.Name;

        var ph = section.FindControl("PlaceHolderControls") as PlaceHolder;
        var textbox = new TextBox();
        textbox.Columns = 60;
        textbox.ID = setting.ConvertKey(ListFeatureSetting.Keys.Value, RetrievalMethod.Identity);
        textbox.Text = setting.Value;
        MakeWatermark(textbox, setting.DefaultValue);
        ph.Controls.Add(textbox);

        section.RenderControl(writer);
      }
    }

    /// <summary>
    /// Writes nothing when no setting has this name.
    /// </summary>
    protected void RenderSetting(string name) {
      ListFeatureSetting setting = ListFeature.Settings.Get(name);
      if (setting != null) {
        RenderSetting(setting);
      }
    }

    protected void RenderTimerJobs() {
      List<ListFeatureTimerJobElement> timerJobs = ListFeature.Elements.Get<ListFeatureTimerJobElement>();

      foreach (var timerJob in timerJobs) {
        RenderTimerJob(timerJob);
      }
    }

    private void RenderTimerJob(ListFeatureTimerJobElement timerJob) {
      var writer = new HtmlTextWriter(Response.Output);

      var section = Page.LoadControl("/_controltemplates/InputFormSection.ascx") as InputFormSection;
      if (section != null) {
        var litTitle = section.FindControl("LiteralTitle") as Literal;
        litTitle.Text = timerJob.Title;

        var placeholder = (section.FindControl("PlaceHolderControls") as PlaceHolder);
        var literal = new LiteralControl();
        literal.Text = GetGlobalResourceObject("lf", "ListFeaturesSettingsTimerJobDescription").ToString();
        placeholder.Controls.Add(literal);

        // The list holds an empty first entry, then the farm's application-role servers.
        // ServerString must be empty or one of those names, since SelectedValue throws for a value
        // not among the items.
        var ddl = new DropDownList();
        ddl.ID = timerJob.ConvertKey(ListFeatureTimerJobElement.Keys.ServerString, RetrievalMethod.Identity);
        ddl.Items.Add(string.Empty);
        foreach (SPServer server in SPFarm.Local.Servers) {
          if (server.Role == SPServerRole.Application) {
            ddl.Items.Add(server.Name);
          }
        }
        ddl.SelectedValue = timerJob.ServerString;
        placeholder.Controls.Add(ddl);

        literal = new LiteralControl();
        literal.Text = "<br />";
        placeholder.Controls.Add(literal);

        // Its ID is the ScheduleString identity key, under which SaveRequestedChanges reads the
        // chosen schedule.
        var scheduleSelector = new ScheduleSelector();
        scheduleSelector.ID = timerJob.ConvertKey(ListFeatureTimerJobElement.Keys.ScheduleString, RetrievalMethod.Identity);
        scheduleSelector.ScheduleString = timerJob.ScheduleString;
        placeholder.Controls.Add(scheduleSelector);

        section.RenderControl(writer);
      }
    }

    protected void RenderMenuItems() {
      List<ListFeatureCustomActionElement> customActions = ListFeature.Elements.Get<ListFeatureCustomActionElement>();

      foreach (var customAction in customActions) {
        RenderMenuItem(customAction);
      }
    }

    private void RenderMenuItem(ListFeatureCustomActionElement customAction) {
      var writer = new HtmlTextWriter(Response.Output);

      var section = Page.LoadControl("/_controltemplates/InputFormSection.ascx") as InputFormSection;
      if (section != null) {
        // The XML attribute's default title is used both in the section heading and as the
        // watermark; the box holds the current Title.
        var defaultTitle = customAction.GetDefaultAttribute(ListFeatureCustomActionElement.Keys.Title);

        var literal = section.FindControl("LiteralTitle") as Literal;
        literal.Text = string.Format(GetGlobalResourceObject("lf", "ListFeaturesSettingsCustomActionTitle").ToString(), defaultTitle);

        var ph = section.FindControl("PlaceHolderControls") as PlaceHolder;
        var textbox = new TextBox();
        textbox.Columns = 60;
        textbox.ID = customAction.ConvertKey(ListFeatureCustomActionElement.Keys.Title, RetrievalMethod.Identity);
        textbox.Text = customAction.Title;
        MakeWatermark(textbox, defaultTitle);
        ph.Controls.Add(textbox);

        section.RenderControl(writer);
      }
    }

    private void RenderButtons() {
      var writer = new HtmlTextWriter(Response.Output);

      // Delete, then ToggleActivation only when the definition exists, then Ok and Cancel. OnInit
      // matches the first three as "RptControls$" plus the ID. Cancel's ID is its localized text,
      // which matches no branch, so it only redirects. The section's own cancel placeholder is
      // emptied so that these buttons stand alone.
      var section = Page.LoadControl("/_controltemplates/ButtonSection.ascx") as ButtonSection;
      if (section != null) {
        var container = section.FindControl("RptControls") as RepeatedControls;

        container.Controls.Add(GenerateButton("Delete", "Delete"));
        if (ListFeature.Definition.Exists) {
          container.Controls.Add(GenerateButton(ToggleActivationButtonText, "ToggleActivation"));
        }
        container.Controls.Add(GenerateButton(GetGlobalResourceObject("lf", "ListFeaturesSettingsButtonsOk").ToString(), "Ok"));
        container.Controls.Add(GenerateButton(GetGlobalResourceObject("lf", "ListFeaturesSettingsButtonsCancel").ToString()));

        var cancelPlaceholder = section.FindControl("PlaceHolderButtonCancel") as PlaceHolder;
        cancelPlaceholder.Controls.Clear();

        section.RenderControl(writer);
      }
    }

    private Button GenerateButton(string name) {
      return GenerateButton(name, name);
    }

    private Button GenerateButton(string name, string id) {
      var button = new Button();
      // Without submit behavior the button posts back by script, which fills __EVENTTARGET with
      // its name as OnInit expects.
      button.UseSubmitBehavior = false;
      button.Attributes["class"] = "ms-ButtonHeightWidth";
      button.Text = name;
      button.ID = id;
      return button;
    }

    private string ToggleActivationButtonText {
      get {
        if (ListFeature.IsActive) {
          return GetGlobalResourceObject("wss", "ManageFeatures_Deactivate").ToString();
        } else {
          return GetGlobalResourceObject("wss", "ManageFeatures_Activate").ToString();
        }
      }
    }

    /// <summary>
    /// The watermark is encoded as a script string literal for the focus and blur handlers. Text
    /// equal to the watermark, for example a value "10" with a default of "10", gets the
    /// inactiveText class.
    /// </summary>
    protected void MakeWatermark(TextBox textBox, string watermark) {
      var scriptWatermark = SPHttpUtility.EcmaScriptStringLiteralEncode(watermark);
      textBox.Attributes["onfocus"] = string.Format("setfocus(this, '{0}');", scriptWatermark);
      textBox.Attributes["onblur"] = string.Format("setblur(this, '{0}');", scriptWatermark);
      if (watermark == textBox.Text) {
        textBox.Attributes["class"] = "inactiveText";
      }
    }

    protected void RenderSpacing() {
      var writer = new HtmlTextWriter(Response.Output);
      // A blank spacer row 10 pixels high, spanning both table columns.
      writer.Write("\t\t<tr>\t\t\t<td height=\"10px\" class=\"ms-descriptiontext\" colspan=\"2\"><IMG SRC=\"/_layouts/images/blank.gif\" width=\"1\" height=\"10\"></td>\t\t</tr>");
    }

    protected void RenderSectionTitle(string title) {
      var writer = new HtmlTextWriter(Response.Output);
      writer.Write("\t\t<tr>\t\t\t<td height=\"10px\" class=\"ms-linksectionheader\" style=\"padding:4px\" colspan=\"2\"><h3 class=\"ms-standardheader\">" + title + "</h3></td>\t\t</tr>");
    }

    /// <summary>
    /// Activate and Deactivate return before the redirect, so the page renders again with the new
    /// state. ToggleActivation saves first and then flips the state as it stands after saving.
    /// Delete saves nothing.
    /// </summary>
    protected override void OnInit(EventArgs e) {
      base.OnInit(e);

      if (Page.IsPostBack) {
        if (Request.Params["__EVENTTARGET"] == "btnDeactivateFeature") {
          ListFeature.Deactivate();
          return;
        } else if (Request.Params["__EVENTTARGET"] == "btnActivateFeature") {
          ListFeature.Activate();
          return;
        } else if (Request.Params["__EVENTTARGET"] == "RptControls$Ok") {
          SaveRequestedChanges();
        } else if (Request.Params["__EVENTTARGET"] == "RptControls$ToggleActivation") {
          SaveRequestedChanges();
          if (ListFeature.IsActive) {
            ListFeature.Deactivate();
          } else {
            ListFeature.Activate();
          }
        } else if (Request.Params["__EVENTTARGET"] == "RptControls$Delete") {
          ListFeature.Delete();
        }

        // Reached on every postback except the two activation buttons, including Cancel and any
        // unmatched target.
        SPUtility.Redirect("ManageListFeatures.aspx", SPRedirectFlags.DoNotEncodeUrl | SPRedirectFlags.RelativeToLayoutsPage, HttpContext.Current, string.Format("List={0}", ListFeature.ParentList.ID));
      }
    }

    /// <summary>
    /// Each value is read by the same identity key that the render methods used as the input's ID.
    /// A key missing from Request.Params yields null, and that null is assigned unchanged.
    /// </summary>
    protected void SaveRequestedChanges() {
      ListFeature.SetTitle(ListFeature.GetFromCollection(ListFeature.Keys.Title, Request.Params, RetrievalMethod.Identity));

      var settings = ListFeature.Settings.Get();
      foreach (var setting in settings) {
        setting.Value = setting.GetFromCollection(ListFeatureSetting.Keys.Value, Request.Params, RetrievalMethod.Identity);
      }

      var timerJobs = ListFeature.Elements.Get<ListFeatureTimerJobElement>();
      foreach (var timerJob in timerJobs) {
        timerJob.ScheduleString = timerJob.GetFromCollection(ListFeatureTimerJobElement.Keys.ScheduleString, Request.Params, RetrievalMethod.Identity);
        timerJob.ServerString = timerJob.GetFromCollection(ListFeatureTimerJobElement.Keys.ServerString, Request.Params, RetrievalMethod.Identity);
      }

      var customActions = ListFeature.Elements.Get<ListFeatureCustomActionElement>();
      foreach (var customAction in customActions) {
        customAction.Title = customAction.GetFromCollection(ListFeatureCustomActionElement.Keys.Title, Request.Params, RetrievalMethod.Identity);
      }
    }
  }
}
