/*
 * Builds client-side edit-control-block menu entries for list feature custom actions.
 * BeforeAddControls finds the enclosing toolbar's client ID, creates a shared script buffer and
 * registers two embedded script files. For each action, BuildControl produces a control holding a
 * JavaScript array of title, image, URL, permission mask, registration and a final value.
 * AddControl renders that control into an addEcbItem call in the buffer, and AfterAddControls
 * registers the whole buffer as one startup script.
 */
using System;
using System.Text;
using System.Collections.Generic;
using PelteNix.SharePoint.ListFeatures;
using Microsoft.SharePoint.WebControls;
using PelteNix.Controls;
using System.Web.UI;
using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using PelteNix.SharePoint.ListFeatures.Elements;
using PelteNix.SharePoint.Helpers;
using PelteNix.Helpers;


namespace PelteNix.SharePoint.ListFeatures.Controls
{

	public class ListFeatureEcbMenuItem : ListFeatureMenuItem
	{
		private string currentToolBarId = string.Empty;
		private StringBuilder stringBuilder;

		public override sealed string Location
		{
			get { return "EditControlBlock"; }
		}

		protected override void BeforeAddControls()
		{
			Control toolbar = ControlHelper.GetClosestParent<ToolBar>(this);
			currentToolBarId = toolbar.ClientID;


			// Shared buffer that CreateJsButton appends to and AfterAddControls reads, so it must
			// exist before any item is added.
			stringBuilder = new StringBuilder();

			ClientScriptManager csm = Page.ClientScript;
			if (!csm.IsClientScriptBlockRegistered(GetType(), "LF.ECB.ScriptLib"))
			{
				string script = csm.GetWebResourceUrl(GetType(),
					"PelteNix.SharePoint.ListFeatures.Resources.ECB.ScriptLib.js");
				script = String.Format("<script type=\"text/javascript\" src=\"{0}\"></script>\n", script);

				csm.RegisterStartupScript(GetType(), "LF.ECB.ScriptLib", script, false);
			}




			if (!csm.IsClientScriptBlockRegistered(GetType(), "LF.ECB.ScriptOverride"))
			{
				string script = csm.GetWebResourceUrl(GetType(),
					"PelteNix.SharePoint.ListFeatures.Resources.ECB.ScriptOverride.js");
				// The override script is loaded with defer, so it runs after the page is parsed,
				// unlike the library script registered above.
				script = String.Format("<script type=\"text/javascript\" src=\"{0}\" defer></script>\n", script);

				csm.RegisterStartupScript(GetType(), "LF.ECB.ScriptOverride", script, false);
			}





		}

		protected override void AddControl(Control control, int index, ListFeatureCustomActionElement customAction)
		{
			CreateJsButton(control);
		}
		/// <summary>
		/// Renders the control that BuildControl filled with a JavaScript array literal into text,
		/// then appends one addEcbItem call passing it with the toolbar's client ID.
		/// </summary>
		private void CreateJsButton(Control control)
		{
			StringBuilder currentElement = new StringBuilder();
			HtmlTextWriter htmlWriter = new HtmlTextWriter(new StringWriter(currentElement));
			control.RenderControl(htmlWriter);


			stringBuilder.AppendLine("addEcbItem(");
			stringBuilder.AppendFormat("       [{0}],\n", currentElement);
			stringBuilder.AppendFormat("       '{0}');\n", currentToolBarId);

		}

		protected override void AfterAddControls()
		{
			string script = stringBuilder.ToString();

			// Skips registration when the buffer holds little or nothing, as when no action
			// produced an item.
			if (script.Length > 8)
				Page.ClientScript.RegisterStartupScript(GetType(), Guid.NewGuid().ToString(), script, true);
		}

		protected override Control BuildControl(ListFeatureCustomActionElement customAction)
		{
			SPSite site = Microsoft.SharePoint.SPContext.Current.Site;
			SPWeb web = Microsoft.SharePoint.SPContext.Current.Web;


			string permMaskHigh;
			string permMaskLow;
			List<string> jsArray = new List<string>();



			jsArray.Add(SPHttpUtility.HtmlEncode(customAction.ParsedTitle));
			jsArray.Add(Helpers.SPParser.ParseUrlPrefixInUrl(customAction.ImageUrl, web.ServerRelativeUrl, site.ServerRelativeUrl));
			

			string parsedCustomActionUrl = Core.ReplaceUrlTokens(customAction.Url, null, null, null, customAction.Feature);


			// Single quotes in the URL are escaped so the value stays intact inside the generated
			// script.
			jsArray.Add(PelteNix.Helpers.JavascriptHelper.EscapeChar(parsedCustomActionUrl, '\''));

			if (customAction.RequireSiteAdministrator == true)
			{
				// Actions for site administrators get a mask built from long.MaxValue, with every
				// bit set except the top one, instead of the parsed rights.
				PelteNix.Helpers.Helper.ConvertULongToInt32HexPair(long.MaxValue, out permMaskHigh, out permMaskLow);
			}
			else
			{
				PelteNix.Helpers.Helper.ConvertULongToInt32HexPair((ulong)SPHelper.ParsePermissions(customAction.Rights), out permMaskHigh, out permMaskLow);
			}

			jsArray.Add(permMaskHigh);
			jsArray.Add(permMaskLow);


			// Both values are needed; if either is missing, the item is registered against content
			// type 0x instead.
			if (!string.IsNullOrEmpty(customAction.RegistrationType) && !string.IsNullOrEmpty(customAction.RegistrationId))
			{
				jsArray.Add(customAction.RegistrationType);
				jsArray.Add(customAction.RegistrationId);
			}
			else
			{
				jsArray.Add("ContentType");
				jsArray.Add("0x");
			}


			jsArray.Add("200");

			StringBuilderControl sbc = new StringBuilderControl();
			sbc.StringBuilder.Append(PelteNix.Helpers.JavascriptHelper.ListToJsArray(jsArray));

			return sbc;
		}



	}
}
