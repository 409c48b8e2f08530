/*
 * Abstract base for hidden controls that extend a SharePoint menu with list feature custom
 * actions. OnInit picks the list: it uses the list view web part's list when the control sits
 * inside one, and otherwise the context list. It then collects the custom action elements of that
 * list's active features and hides itself. Later, in OnLoad or CreateChildControls as chosen by
 * BuildPhase, ExtendMenu passes each action whose Location matches to BuildControl and then
 * AddControl.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using PelteNix.SharePoint.Helpers;
using System.Web.UI.HtmlControls;
using PelteNix.SharePoint.ListFeatures.Elements;
using System.Web.UI.WebControls;
using PelteNix.Controls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace PelteNix.SharePoint.ListFeatures
{
	public abstract class ListFeatureMenuItem : WebControl
	{
		private Control menu;
		private List<ListFeatureCustomActionElement> customActions;

		#region Abstract methods
		public abstract string Location
		{
			get;
		}

		protected abstract Control BuildControl(ListFeatureCustomActionElement customAction);

		protected abstract void AddControl(Control ctrl, int index, ListFeatureCustomActionElement customAction);
		#endregion

		#region Virtual methods

		protected virtual BuildPhase BuildPhase
		{
			get
			{
				return BuildPhase.OnLoad;
			}
		}

		#endregion

		#region Public properties

		public virtual Control Menu
		{
			get
			{
				if (menu == null)
				{
					// Cached after the first lookup; the menu is the nearest RepeatedControls
					// ancestor, or null if there is none.
					menu = PelteNix.Controls.ControlHelper.GetClosestParent<RepeatedControls>(this);
				}
				return menu;
			}
		}

		#endregion

		#region Control methods
		protected override void OnInit(EventArgs e)
		{
			SPList list = SPContext.Current.List;
			ListViewWebPart wp = PelteNix.Controls.ControlHelper.GetClosestParent<ListViewWebPart>(this);
			if (wp != null)
			{
				// The web part's ListName is parsed as a Guid, and a value that is not a Guid
				// makes the constructor throw.
				Guid listGuid = new Guid(wp.ListName);
				list = SPContext.Current.Web.Lists[listGuid];
			}

			if (list != null)
			{
				List<ListFeature> listFeatures = ListFeature.GetActiveListFeatures(list);
				// With no active list features, customActions stays null and ExtendMenu adds
				// nothing.
				if (listFeatures.Count > 0)
				{
					//get all custom action elements for this list.
					customActions = Core.GetElements<ListFeatureCustomActionElement>(listFeatures);
				}
			}

			//make control invisible
			this.Visible = false;

			//continue with parent methods
			base.OnInit(e);
		}

		private void ExtendMenu()
		{
			if (customActions != null && customActions.Count > 0)
			{
				// This flag runs BeforeAddControls lazily, once, before the first matching action,
				// and runs AfterAddControls only if that setup happened.
				bool added = false;

				foreach (ListFeatureCustomActionElement customAction in customActions)
				{
					if (customAction.Location == Location)
					{
						if (!added)
						{
							BeforeAddControls();
							added = true;
						}
						// BuildControl may return null for an action the user may not see; the
						// index passed is always 0.
						AddControl(BuildControl(customAction), 0, customAction);
					}
				}

				if (added)
				{
					AfterAddControls();
				}
			}
		}

		protected virtual void BeforeAddControls()
		{
		}

		protected virtual void AfterAddControls()
		{
		}

		protected override void OnLoad(EventArgs e)
		{
			// OnLoad is the default phase; a subclass that overrides BuildPhase moves the work to
			// CreateChildControls instead.
			if (BuildPhase == BuildPhase.OnLoad)
			{
				ExtendMenu();
			}

			base.OnLoad(e);
		}

		protected override void CreateChildControls()
		{
			if (BuildPhase == BuildPhase.CreateChildControls)
			{
				ExtendMenu();
			}

			base.CreateChildControls();
		}
		#endregion
	}
}
