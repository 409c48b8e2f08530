/*
 * Replaces a "~sitecollection" or "~site" token in a URL with server-relative URLs captured from
 * the web at construction.
 */
using System;
using Microsoft.SharePoint;

namespace PelteNix.SharePoint.Helpers
{
	public class TokenFixer
	{
		string webUrl;
		string siteUrl;

		public TokenFixer(SPWeb web)
		{
			siteUrl = web.Site.ServerRelativeUrl;
			webUrl = web.ServerRelativeUrl;
		}

		public string FixUrl(string url)
		{
			// "~sitecollection" must be tried first, because "~site" also matches inside it.
			if (Process(ref url, "~sitecollection", siteUrl))
				return url;
			if (Process(ref url, "~site", webUrl))
				return url;
			return url;
		}

		bool Process(ref string url, string prefix, string baseUrl)
		{
			// case insensitive replace
			int idx = url.ToLower().IndexOf(prefix.ToLower());
			if (idx > -1)
			{
				// Text before the token is dropped. Example: "x~site/lists" with web "/a" gives
				// "/a/lists".
				url = baseUrl + url.Substring(idx + prefix.Length);
				return true;
			}
			return false;
		}
	}
}
