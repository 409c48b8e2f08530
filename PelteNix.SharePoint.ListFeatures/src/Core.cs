/*
 * Static helpers used by the list-feature elements. They resolve URL prefixes and tokens against a
 * feature's parent list and web, and open the list or securable object a URL points to. They also
 * gather elements of one type from several features. Each overload that takes a ListFeature only
 * reads ParentList.ParentWeb and then delegates to the overload that takes the web.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using PelteNix.SharePoint.Helpers;
using PelteNix.SharePoint.ListFeatures.Elements;

namespace PelteNix.SharePoint.ListFeatures
{
    public class Core
    {
        /// <summary>
        /// Joins the tracker part and the data part of a receiver's compiled Data string, and
        /// splitting on it separates them again, so neither part may contain it.
        /// </summary>
        public static string SEPARATORSTRING = ";#";

        /// <summary>
        /// The text is passed by ref to the parser, so the string returned is the rewritten text,
        /// with prefixes resolved against the feature's list and web.
        /// </summary>
        public static string ParseToFullUrls(string text, SPUrlType type, ListFeature listFeature)
        {
            SPWeb web = listFeature.ParentList.ParentWeb;
            SPParser.ParseUrlPrefixesInText(web, listFeature.ParentList, ref text, type);
            return text;
        }

        /// <summary>
        /// The prefix is rewritten to a server-relative URL first, because GetList takes a
        /// server-relative list URL.
        /// </summary>
        public static SPList ParseUrlForList(string url, SPWeb web)
        {
            SPParser.ParseUrlPrefixInUrl(web, ref url, SPUrlType.ServerRelativeUrl);
            return web.GetList(url);
        }

        public static SPList ParseUrlForList(string url, ListFeature listFeature)
        {
            SPWeb web = listFeature.ParentList.ParentWeb;
            return ParseUrlForList(url, web);
        }

        /// <summary>
        /// Same prefix handling as ParseUrlForList, but SPHelper.GetSecurableObject decides what
        /// kind of object the URL resolves to.
        /// </summary>
        public static ISecurableObject ParseUrlForSecurableObject(string url, SPWeb web)
        {
            SPParser.ParseUrlPrefixInUrl(web, ref url, SPUrlType.ServerRelativeUrl);
            return SPHelper.GetSecurableObject(web, url);
        }

        public static ISecurableObject ParseUrlForSecurableObject(string url, ListFeature listFeature)
        {
            SPWeb web = listFeature.ParentList.ParentWeb;
            return ParseUrlForSecurableObject(url, web);
        }

        /// <summary>
        /// Appends each feature's matching elements in the order of the features, so an empty
        /// features list gives an empty list rather than null.
        /// </summary>
        public static List<T> GetElements<T>(List<ListFeature> features) where T : ListFeatureElement
        {
            List<T> list = new List<T>();
            foreach (ListFeature feature in features)
            {
                list.AddRange(feature.Elements.Get<T>());
            }
            return list;
        }

        /// <summary>
        /// Replaces the url tokens.
        /// </summary>
        /// <param name="urlAction">The url containing tokens.</param>
        /// <param name="web">The web.</param>
        /// <param name="list">The list.</param>
        /// <param name="item">The item.</param>
        /// <param name="feature">The feature.</param>
        /// <returns>The server relative url with the tokens replaced.</returns>
        public static string ReplaceUrlTokens(string urlAction, SPWeb web, SPList list, SPListItem item, ListFeature feature)
        {
            // Null or empty input comes back unchanged, and no parsing is done.
            if (!string.IsNullOrEmpty(urlAction))
            {
                SPParser.ParseSPVariablesInText(ref urlAction, web, list, item);

                // With no feature, any {FeatureId} token stays in the string.
                if (feature != null)
                    urlAction = urlAction.Replace("{FeatureId}", feature.Id.ToString());

                // Prefixed forms such as a leading ~site/ become server-relative only after every
                // token has been replaced.
                urlAction = SPUtility.GetServerRelativeUrlFromPrefixedUrl(urlAction);
            }

            return urlAction;
        }
    }
}
