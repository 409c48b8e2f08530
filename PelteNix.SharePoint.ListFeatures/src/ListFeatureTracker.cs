/*
 * Encodes a list feature as a string ("tracker data") that locates it, and reopens the feature
 * from that string. Instantiate(string) tries the version two format and then version one,
 * converts any older tracker to version two, and, when the resulting string differs from the
 * input, tells the feature to update every element that stored the old string. Version one holds
 * the list's absolute URL and the feature Guid, wrapped in braces, joined by ";#" and URL-encoded.
 */
using System;
using Microsoft.SharePoint;
using PelteNix.SharePoint.Helpers;
using System.Web;

namespace PelteNix.SharePoint.ListFeatures
{
	public abstract class ListFeatureTracker
	{
		#region Public methods

		public override string ToString()
		{
			return Data;
		}

		public abstract string Data
		{
			get;
		}

		public abstract ListFeature OpenListFeature(out SPWeb web, out SPSite site);

		public static ListFeatureTracker Instantiate(string trackerData)
		{
			bool hasChanged = false;
			ListFeatureTracker tracker = GetTracker(trackerData);

			if (tracker != null)
			{
				// Re-encoding can change the string; for example, a version one URL that was
				// retried as https no longer matches the input.
				hasChanged = tracker.Data != trackerData;

				//if not the latest version of tracker, convert
				if (tracker != null && (!(tracker is ListFeatureTrackerVersionTwo)))
				{
					tracker = ListFeatureTrackerVersionTwo.Convert(tracker);
					hasChanged = true;
				}

				//if the data changed, update the listfeature elements that reference the tracker data
				if (hasChanged)
				{
					SPSite site;
					SPWeb web;
					// OpenListFeature disposes the web and site itself when no feature is found;
					// otherwise they are disposed here after the update.
					ListFeature listFeature = tracker.OpenListFeature(out web, out site);
					if (listFeature != null)
					{ 
						// The old string is passed so elements can find the references that still
						// hold it.
						listFeature.UpdateTrackerDataReferences(trackerData);
						SPHelper.TryDisposeWeb(web);
						SPHelper.TryDisposeSite(site);
					}
				}
			}

			return tracker;
		}

		public static ListFeatureTracker Instantiate(ListFeature listFeature)
		{
			return ListFeatureTrackerVersionTwo.Instantiate(listFeature);			
		}

		private static ListFeatureTracker GetTracker(string trackerData)
		{
			// The first format whose check succeeds decides the tracker type, and a string
			// matching neither yields null.
			if (ListFeatureTrackerVersionTwo.HasValidFormat(trackerData))
			{
				return ListFeatureTrackerVersionTwo.Instantiate(trackerData);
			}
			else if (ListFeatureTrackerVersionOne.HasValidFormat(trackerData))
			{
				return ListFeatureTrackerVersionOne.Instantiate(trackerData);
			}
			else
			{
				return null;
			}
		}
		#endregion
	}

	public class ListFeatureTrackerVersionOne : ListFeatureTracker
	{
		#region MemberVariables
		private Guid listFeatureGuid;
		private string listUrl;
		#endregion

		#region Public methods

		public override string Data
		{
			get
			{
				// For example, a list URL u and Guid g give "{u;#g}", which is then URL-encoded as
				// a whole.
				return HttpUtility.UrlEncode(string.Format(
					"{{{0}{2}{1}}}",
					listUrl,
					listFeatureGuid,
					SEPARATORSTRING
				));
			}
		}

		#endregion

		#region Constructor
		protected ListFeatureTrackerVersionOne()
		{
		}
		#endregion

		#region Static methods
		public static bool HasValidFormat(string trackerData)
		{
			string value = HttpUtility.UrlDecode(trackerData);
			// Only the braces and separator are checked, so a string that passes can still fail
			// later in InstantiateInternal.
			return value.Contains(SEPARATORSTRING) && value.StartsWith("{") && value.EndsWith("}");
		}

		public static ListFeatureTrackerVersionOne Instantiate(string trackerData)
		{
			ListFeatureTrackerVersionOne instance = new ListFeatureTrackerVersionOne();

			if (instance.InstantiateInternal(trackerData))
			{
				return instance;
			}
			return null;
		}

		public static ListFeatureTrackerVersionOne Instantiate(ListFeature listFeature)
		{
			ListFeatureTrackerVersionOne instance = new ListFeatureTrackerVersionOne();

			if (instance.InstantiateInternal(listFeature))
			{
				return instance;
			}
			return null;
		} 
		#endregion

		#region Internal logic

		protected internal bool InstantiateInternal(string trackerData)
		{
			string data = HttpUtility.UrlDecode(trackerData);
			// Strips the outer braces: "{a;#b}" becomes "a;#b".
			data = data.Substring(1, data.Length - 2);

			// Part 0 is the list URL and part 1 the feature Guid; an unparsable Guid makes the
			// Guid constructor throw.
			string[] splitted = data.Split(new string[] { SEPARATORSTRING }, StringSplitOptions.RemoveEmptyEntries);
			listUrl = splitted[0];
			listFeatureGuid = new Guid(splitted[1]);

			if (IsDataValidListFeature())
			{
				return true;
			}
			else if (listUrl.StartsWith("http://"))
			{
				//try to convert http to https
				listUrl = "https" + listUrl.Substring(4);
				if (IsDataValidListFeature())
				{
					return true;
				}
			}
			
			return false;
		}

		protected internal bool IsDataValidListFeature()
		{
			bool returnValue = false;
			SPSite site = null;
			SPWeb web = null;

			// Any exception counts as "not a valid feature", and the web and site are disposed in
			// every case.
			try
			{
				site = new SPSite(listUrl);
				web = site.OpenWeb();
				SPList list = web.GetList(listUrl);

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

		protected internal bool InstantiateInternal(ListFeature listFeature)
		{
			if (listFeature != null)
			{
				// Stores the parent list's absolute URL so a tracker can later reopen the list
				// from outside the current request.
				listUrl = SPHelper.GetAbsoluteUrl(listFeature.ParentList);
				listFeatureGuid = listFeature.Id;
				return true;
			}

			return false;
		}

		/// <summary>
		/// When a feature is returned, the caller owns the opened web and site and must dispose
		/// them.
		/// </summary>
		public override ListFeature OpenListFeature(out SPWeb web, out SPSite site)
		{
			site = new SPSite(listUrl);
			web = site.OpenWeb();

			ListFeature listFeature = null;
			try
			{
				SPList list = web.GetList(listUrl);
			
				listFeature = ListFeature.Instantiate(listFeatureGuid, list, web);
			}
			finally
			{
				// Also when no list is found at the URL.
				if (listFeature == null)
				{
					SPHelper.TryDisposeWeb(web);
					SPHelper.TryDisposeSite(site);
				}
			}
			return listFeature;
		}
		#endregion

		#region Constant variables
		/// <summary>
		/// Separator between the list URL and the feature Guid in version one data.
		/// </summary>
		private static string SEPARATORSTRING = ";#";
		#endregion
	}

}
