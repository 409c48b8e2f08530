/*
 * Lists three URL forms: absolute, server-relative and site-relative.
 */
using Microsoft.SharePoint;
using System.Web;

namespace PelteNix.SharePoint.Helpers
{
	public enum SPUrlType
	{
		AbsoluteUrl,
		ServerRelativeUrl,
		SiteRelativeUrl
	}
}
