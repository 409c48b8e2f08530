/*
 * Renders one SharePoint menu entry as an empty `ie:menuitem` element whose attributes come from
 * string properties set by the caller. Render writes an attribute only when its property is
 * non-empty, HTML-encoding most values. Setting ClientOnClickNavigateUrl also derives
 * ClientOnClickScript from the URL, so a custom script set before the URL is overwritten, while
 * one set after it stays.
 */
using System;
using Microsoft.SharePoint.Utilities;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using System.Web;
using PelteNix.Helpers;

namespace PelteNix.SharePoint.ListFeatures.Controls
{
	/// <summary>
	/// Generates a SharePoint standard menu item.
	/// </summary>
	public class ListFeatureMenuControl : Control
	{
		#region MemberVariables
		private string imageUrl = null;
		private string imageScript = null;
		private string clientOnClickScript = null;
		private string hiddenScript = null;
		private string text = null;
		private string textScript = null;
		private string title = null;
		private string description = null;
		private string descriptionScript = null;
		/// <summary>
		/// Defaults to "800", so a menuGroupId attribute is written unless the caller sets this to
		/// null or empty.
		/// </summary>
		private string menuGroupId = "800";
		/// <summary>
		/// Holds the URL after prefix resolution; it is written only by the
		/// ClientOnClickNavigateUrl setter, and the getter reads this field rather than the
		/// ViewState copy.
		/// </summary>
		private string m_clientOnClickNavigateUrl;
		#endregion

		#region Public properties
		public string ImageUrl
		{
			get
			{
				return imageUrl;
			}
			set
			{
				imageUrl = value;
			}
		}

		public string ImageScript
		{
			get
			{
				return imageScript;
			}
			set
			{
				imageScript = value;
			}
		}

		public string ClientOnClickScript
		{
			get
			{
				return clientOnClickScript;
			}
			set
			{
				clientOnClickScript = value;
			}
		}

		public string HiddenScript
		{
			get
			{
				return hiddenScript;
			}
			set
			{
				hiddenScript = value;
			}
		}

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}

		public string TextScript
		{
			get
			{
				return textScript;
			}
			set
			{
				textScript = value;
			}
		}

		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}

		public string DescriptionScript
		{
			get
			{
				return descriptionScript;
			}
			set
			{
				descriptionScript = value;
			}
		}

		public string MenuGroupId
		{
			get
			{
				return menuGroupId;
			}
			set
			{
				menuGroupId = value;
			}
		}

		public string ClientOnClickNavigateUrl
		{
			get
			{
				return m_clientOnClickNavigateUrl;
            }
			set
			{
				// Null is turned into an empty string so the resolution, lower-casing and prefix
				// check below all work on a string.
				if(value == null)
				{
					value = string.Empty;
				}
    
				m_clientOnClickNavigateUrl = value;
				// Resolves SharePoint prefix tokens such as "~site/" into a server-relative URL;
				// the javascript check below runs on this resolved form.
				m_clientOnClickNavigateUrl	= SPUtility.GetServerRelativeUrlFromPrefixedUrl(m_clientOnClickNavigateUrl);
				// The check ignores case, so "JavaScript:doIt()" is used verbatim as the click
				// script.
				if (m_clientOnClickNavigateUrl.ToLower().StartsWith("javascript:"))
				{
					ClientOnClickScript = m_clientOnClickNavigateUrl;
				}
				else
				{
					// The URL goes into a single-quoted script literal, so it passes through the
					// helper with the quote character first; for example, "/a/b.aspx" becomes
					// "window.location = '/a/b.aspx';".
					ClientOnClickScript = string.Format("window.location = '{0}';", JavascriptHelper.EscapeChar(m_clientOnClickNavigateUrl, '\''));
				}
				
				// The resolved URL is also kept in ViewState under the property's name.
				ViewState["ClientOnClickNavigateUrl"] = m_clientOnClickNavigateUrl;
			}
		}
		#endregion

		#region Render control
		protected override void Render(HtmlTextWriter output)
		{
			output.Write("<ie:menuitem id=\"");
			// A new Guid is made on every render, so the element id changes on each request.
			output.Write(Guid.NewGuid().ToString());
			output.Write("\" type=\"option\"");
			if (!string.IsNullOrEmpty(this.ImageUrl))
			{
				output.Write(" iconSrc=\"");
				// The image URL is path-encoded and then attribute-encoded, unlike the other
				// values, which use HtmlEncode.
				output.Write(SPHttpUtility.HtmlUrlAttributeEncode(SPHttpUtility.UrlPathEncode(this.ImageUrl, false)));
				output.Write('"');
			}
			if (!string.IsNullOrEmpty(this.ImageScript))
			{
				output.Write(" iconScript=\"");
				output.Write(HttpUtility.HtmlEncode(this.ImageScript));
				output.Write('"');
			}
			if (!string.IsNullOrEmpty(this.ClientOnClickScript))
			{
				output.Write(" onMenuClick=\"");
				output.Write(HttpUtility.HtmlEncode(this.ClientOnClickScript));
				output.Write('"');
			}
			if (!string.IsNullOrEmpty(this.HiddenScript))
			{
				output.Write(" hidden=\"");
				output.Write(HttpUtility.HtmlEncode(this.HiddenScript));
				output.Write('"');
			}
			if (!string.IsNullOrEmpty(this.Text))
			{
				output.Write(" text=\"");
				output.Write(HttpUtility.HtmlEncode(this.Text));
				output.Write('"');
			}
			if (!string.IsNullOrEmpty(this.TextScript))
			{
				output.Write(" textScript=\"");
				output.Write(HttpUtility.HtmlEncode(this.TextScript));
				output.Write('"');
			}
			if (!string.IsNullOrEmpty(this.Title))
			{
				output.Write(" title=\"");
				output.Write(HttpUtility.HtmlEncode(this.Title));
				output.Write('"');
			}
			if (!string.IsNullOrEmpty(this.Description))
			{
				output.Write(" description=\"");
				output.Write(HttpUtility.HtmlEncode(this.Description));
				output.Write('"');
			}
			if (!string.IsNullOrEmpty(this.DescriptionScript))
			{
				output.Write(" descriptionScript=\"");
				output.Write(HttpUtility.HtmlEncode(this.DescriptionScript));
				output.Write('"');
			}
			if (!string.IsNullOrEmpty(this.MenuGroupId))
			{
				output.Write(" menuGroupId=\"");
				// Unlike the other values, the group id is written without encoding.
				output.Write(this.MenuGroupId);
				output.Write("\"");
			}
			// The element has no content; everything the menu needs is carried in its attributes.
			output.Write('>');
			output.Write("</ie:menuitem>");
		}
		#endregion
	}
}
