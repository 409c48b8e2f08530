/*
 * Identifies one list feature by four GUIDs: site collection, web, list and list feature. Data
 * serialises them as 128 hex characters. An instance can be built from such text, which is parsed
 * and then checked by opening the site, web and list. When that check fails, it tries to repair
 * the list or site GUIDs from the current SharePoint context. An instance can also be built from a
 * live ListFeature or converted from a version one tracker. OpenListFeature reopens the feature
 * and hands the opened SPWeb and SPSite to the caller, who must dispose them when a feature is
 * returned.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using PelteNix.SharePoint;
using PelteNix.SharePoint.Helpers;
using PelteNix.SharePoint.ListFeatures;

namespace PelteNix.SharePoint.ListFeatures
{
    public class ListFeatureTrackerVersionTwo : ListFeatureTracker
    {
        //Note that the order matters and the beginning part should be left alone otherwise it won't be backwards compatible.
        private Guid listFeatureGuid, siteCollectionGuid, siteGuid, listGuid;

        public override string Data
        {
            get
            {
                // Each "N" GUID is 32 hex digits without hyphens, so the result is 128 characters.
                // The order matches the substrings parsed in InstantiateInternal(string).
                return string.Format("{0}{1}{2}{3}", siteCollectionGuid.ToString("N"), siteGuid.ToString("N"), listGuid.ToString("N"), listFeatureGuid.ToString("N"));
            }
        }

        /// <summary>
        /// Instances come only from the static Instantiate and Convert methods.
        /// </summary>
        protected ListFeatureTrackerVersionTwo()
        {
        }

        /// <summary>
        /// Returns whether or not the given trackerData has a valid format for    version two trackers
        /// </summary>
        /// <param name="trackerData"></param>
        /// <returns></returns>
        public static bool HasValidFormat(string trackerData)
        {
            // Checks the length only: exactly 128 characters and no '%'. The hex digits are
            // checked later by the Guid constructor.
            return !trackerData.Contains("%") && trackerData.Length == 4 * 32;//4 guids * 32 characters
        }

        public static ListFeatureTrackerVersionTwo Instantiate(string trackerData)
        {
            ListFeatureTrackerVersionTwo tracker = new ListFeatureTrackerVersionTwo();
            // Null when the GUIDs cannot be resolved to a list feature, even after the
            // context-based repair.
            if (tracker.InstantiateInternal(trackerData))
                return tracker;
            else
                return null;
        }

        public static ListFeatureTrackerVersionTwo Instantiate(ListFeature listFeature)
        {
            ListFeatureTrackerVersionTwo tracker = new ListFeatureTrackerVersionTwo();
            // Null only for a null feature; no site lookup is made.
            if (tracker.InstantiateInternal(listFeature))
                return tracker;
            else
                return null;
        }

        public static ListFeatureTrackerVersionTwo Convert(ListFeatureTracker tracker)
        {
            if (tracker is ListFeatureTrackerVersionOne)
            {
                SPSite site; SPWeb web;
                ListFeatureTrackerVersionOne trackerOne = (ListFeatureTrackerVersionOne)tracker;
                // The version one tracker opens the site and web itself; they are disposed here
                // once the GUIDs have been copied.
                ListFeature feature = trackerOne.OpenListFeature(out web, out site);
                if (feature != null)
                {
                    ListFeatureTrackerVersionTwo converted = Instantiate(feature);
                    SPHelper.TryDisposeWeb(web);
                    SPHelper.TryDisposeSite(site);
                    return converted;
                }
            }
            if (tracker is ListFeatureTrackerVersionTwo)
            {
                return (ListFeatureTrackerVersionTwo)tracker;
            }
            // Null for other tracker types and for a version one tracker whose feature is not
            // found.
            return null;
        }

        protected internal bool InstantiateInternal(string trackerData)
        {
            // Precondition: at least 128 characters, or Substring throws. Non-hex text makes the
            // Guid constructor throw, so callers can check HasValidFormat first.
            siteCollectionGuid = new Guid(trackerData.Substring(0, 32));
            siteGuid = new Guid(trackerData.Substring(32, 32));
            listGuid = new Guid(trackerData.Substring(64, 32));
            listFeatureGuid = new Guid(trackerData.Substring(96, 32));

            if (IsDataValidListFeature())
            {
                return true;
            }
            else
            {
                /**
                 * It is possible that the guids can't be resolved because of certain things 
                 * like renaming a list or moving it to another site.
                 * 
                 * Here we try to resolve this problem by assuming that it is a problem with the list guid or the site collection guid. 
                 */

                SPContext context = SPContext.Current;
                if (context != null)
                {
                    // Only an empty list GUID is replaced by the list of the current request.
                    if (listGuid == Guid.Empty)
                    {
                        listGuid = context.ListId;
                        if (IsDataValidListFeature())
                            return true;
                    }

                    // Saved because IsDataValidListFeature(Guid, Guid) overwrites the fields on
                    // each attempt.
                    Guid pastSiteCollectionGuid = siteCollectionGuid;
                    Guid pastSiteGuid = siteGuid;

                    // Tries, in order: the context site collection with the stored web, the stored
                    // site collection with the context web, then both from the context. On success
                    // the fields keep the working pair, so Data and OpenListFeature use it. After
                    // three failures they hold the context pair.
                    if (IsDataValidListFeature(context.Site.ID, pastSiteGuid) ||
                        IsDataValidListFeature(pastSiteCollectionGuid, context.Web.ID) ||
                        IsDataValidListFeature(context.Site.ID, context.Web.ID))
                        return true;
                }
            }
            return false;
        }

        protected internal bool IsDataValidListFeature(Guid siteCollectionGuid, Guid siteGuid)
        {
            // Overwrites the stored GUIDs before testing them.
            this.siteCollectionGuid = siteCollectionGuid;
            this.siteGuid = siteGuid;
            return IsDataValidListFeature();
        }

        protected internal bool IsDataValidListFeature()
        {
            bool returnValue = false;
            SPSite site = null;
            SPWeb web = null;
            try
            {
                // Any failure to open the site, web or list, or to find the feature, is caught and
                // yields false. Site and web are always disposed here.
                site = new SPSite(siteCollectionGuid);
                web = site.OpenWeb(siteGuid);
                SPList list = web.Lists[listGuid];
                returnValue = ListFeature.Instantiate(listFeatureGuid, list, web) != null;
            }
            catch { }
            finally
            {
                SPHelper.TryDisposeWeb(web);
                SPHelper.TryDisposeSite(site);
            }
            return returnValue;
        }

        public override ListFeature OpenListFeature(out SPWeb web, out SPSite site)
        {
            // Opened outside the try. On success the caller owns web and site and must dispose
            // both.
            site = new SPSite(siteCollectionGuid);
            web = site.OpenWeb(siteGuid);
            ListFeature listFeature = null;
            try
            {
                SPList list = web.Lists[listGuid];

                listFeature = ListFeature.Instantiate(listFeatureGuid, list, web);
            }
            finally
            {
                // Also when the list is not found.
                if(listFeature == null)
                {
                    SPHelper.TryDisposeWeb(web);
                    SPHelper.TryDisposeSite(site);
                }
            }

            // Null when the feature is not in the list; web and site have then already been
            // disposed.
            return listFeature;
        }

        protected internal bool InstantiateInternal(ListFeature listFeature)
        {
            if (listFeature != null)
            {
                // Copies the four GUIDs straight from the live objects, so Data describes where
                // the feature currently is.
                listFeatureGuid = listFeature.Id;
                listGuid = listFeature.ParentList.ID;
                SPWeb web = listFeature.ParentList.ParentWeb;
                siteGuid = web.ID;
                siteCollectionGuid = web.Site.ID;
                return true;
            }

            return false;
        }
    }
}
