/*
 * Adds list feature custom actions to a list toolbar's Actions or Settings drop-down by generating
 * client script rather than by inserting server controls. The base class calls the hooks in this
 * order: BeforeAddControls registers the script library and starts the script buffer. Then, for
 * each action, BuildControl creates a ListFeatureMenuControl if the user has the required rights,
 * and AddControl renders it to HTML and appends an addStandardItem call aimed at the drop-down's
 * client id. Finally, AfterAddControls registers the accumulated script as one startup block.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using PelteNix.SharePoint.Helpers;
using PelteNix.SharePoint.ListFeatures.Elements;
using System.IO;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.WebControls;

namespace PelteNix.SharePoint.ListFeatures.Controls
{
	/// <summary>
	/// This control is to add menu items to the standard menu.
	/// </summary>
	public class ListFeatureStandardMenuItem : ListFeatureMenuItem
	{
		/// <summary>
		/// Script buffer created in BeforeAddControls; AddControl and AfterAddControls depend on
		/// that call having run first.
		/// </summary>
		private StringBuilder stringBuilder;
		/// <summary>
		/// Overwritten by ComputeShow for each custom action, so it reflects only the action most
		/// recently built.
		/// </summary>
		private bool shouldShow;

		public override string Location
		{
			get { return "Microsoft.SharePoint.StandardMenu"; }
		}

		#region Building logic
		#region Addcontrol events

		protected override void BeforeAddControls()
		{
			this.stringBuilder = new StringBuilder();

			ClientScriptManager clientScript = this.Page.ClientScript;

			if (!clientScript.IsClientScriptBlockRegistered(this.GetType(), "LF.Standard.ScriptLib"))
			{
				// The library is served as an embedded web resource of this assembly and emitted
				// as a script tag under the key "LF.Standard.ScriptLib".
				string addLibraryBlock = clientScript.GetWebResourceUrl(GetType(), "PelteNix.SharePoint.ListFeatures.Resources.Standard.ScriptLib.js");
				addLibraryBlock = string.Format("<script type=\"text/javascript\" src=\"{0}\"></script>\n", addLibraryBlock);
				clientScript.RegisterStartupScript(this.GetType(), "LF.Standard.ScriptLib", addLibraryBlock, false);
			}
		}

		protected override void AddControl(Control ctrl, int index, ListFeatureCustomActionElement customAction)
		{
			if (ctrl != null)
			{
				Control addTo = null;

				// The target is chosen by a substring of the group id: "ActionsMenu" selects the
				// ActionsMenu below Menu, "SettingsMenu" selects the SettingsMenu, and any other
				// group adds nothing.
				string menuGroupId = customAction.GroupId;

				if (menuGroupId.Contains("ActionsMenu"))
				{
					addTo = PelteNix.Controls.ControlHelper.GetControlDown<ActionsMenu>(Menu, false);
				}
				else if (menuGroupId.Contains("SettingsMenu"))
				{
					addTo = PelteNix.Controls.ControlHelper.GetControlDown<SettingsMenu>(Menu, false);
				}

				if (addTo != null)
				{
					// The FeatureMenuTemplate inside the chosen menu is the drop-down, and its
					// ClientID tells the script where to insert the item.
					Control dropDownMenu = PelteNix.Controls.ControlHelper.GetControlDown<FeatureMenuTemplate>(addTo, true);
					CreateJsButton(ctrl, dropDownMenu.ClientID);
				}
			}
		}

		private void CreateJsSeparator(string parentid)
		{
			stringBuilder.AppendFormat("addStandardSeparator('{0}');\n", parentid);
		}

		private void CreateJsButton(Control control, string parentid)
		{
			StringBuilder sb = new StringBuilder();

			HtmlTextWriter writer = new HtmlTextWriter(new StringWriter(sb));
			control.RenderControl(writer);
			// The rendered HTML is placed inside a single-quoted script literal, so single quotes
			// are backslash-escaped; for example, O'Neil becomes O\'Neil.
			string cleanedString = sb.ToString().Replace("'", "\\'");

			stringBuilder.AppendLine("addStandardItem(");
			stringBuilder.AppendFormat("       '{0}',\n", cleanedString);
			stringBuilder.AppendFormat("       '{0}');\n", parentid);
		}

		protected override void AfterAddControls()
		{
			string script = stringBuilder.ToString();
			// The buffer stays empty when no item was added, and any appended addStandardItem call
			// is longer than 8 characters, so the block is registered only when at least one item
			// exists.
			if (script.Length > 8)
			{
				Page.ClientScript.RegisterStartupScript(this.GetType(), Guid.NewGuid().ToString(), script, true);
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// Creates one of several possible standard menu items.
		/// </summary>
		protected override Control BuildControl(ListFeatureCustomActionElement customAction)
		{
			// Visibility must be computed before the control is built, because ShouldShow is read
			// immediately after.
			ComputeShow(customAction.Rights);

			if (ShouldShow)
			{
				ListFeatureMenuControl menuControl = new ListFeatureMenuControl();

				menuControl.Text = customAction.ParsedTitle;
				menuControl.Description = customAction.ParsedDescription;
				menuControl.MenuGroupId = customAction.GroupId;
				string imageUrl = customAction.ImageUrl;
				// A bare file name such as "edit.gif" is mapped to "/_layouts/images/edit.gif";
				// any value containing a slash is used as given.
				if (! string.IsNullOrEmpty(imageUrl) && imageUrl.IndexOf("/") == -1)
				{
					imageUrl = "/_layouts/images/" + imageUrl;
				}
				menuControl.ImageUrl = imageUrl;
				string url = customAction.ParsedUrl;
				// Without a URL, no click script is generated for the item.
				if (!string.IsNullOrEmpty(url))
				{
					menuControl.ClientOnClickNavigateUrl = url;
				}

				return menuControl;
			}
			// A hidden item yields null, which AddControl ignores.
			return null;
		}

		public bool ShouldShow
		{
			get { return shouldShow;}
		}
	
		private void ComputeShow(string rights)
		{
			if (!string.IsNullOrEmpty(rights))
			{
				// The rights string is parsed into permissions, and every one of them must be held
				// on the current list (PermissionMode.All).
				shouldShow = RightsSensitiveVisibilityHelper.UserHasRights(
					Microsoft.SharePoint.Utilities.PermissionContext.CurrentList,
					SPHelper.ParsePermissions(rights),
					PermissionMode.All,
					SPContext.Current.List
					);
			}
			else
			{
				// Actions that declare no rights are shown to every user.
				shouldShow = true;
			}
		}
	}
}
