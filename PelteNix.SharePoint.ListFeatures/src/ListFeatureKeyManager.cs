using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
namespace PelteNix.SharePoint.ListFeatures
{
	/// <summary>
	/// Key manager for definition-level keys, using '.' as separator and the "ListFeature" base
	/// key.
	/// </summary>
	public class LFDKeyManager : PelteNix.Helpers.KeyManager
	{
		internal static string KEY_FEATURE = "ListFeature";
		public LFDKeyManager() : base('.', KEY_FEATURE) { }
	}
	/// <summary>
	/// Key manager for instance keys with the "LF" base key; the Guid-and-list form scopes to one
	/// instance, the list-only form matches all instances on that list.
	/// </summary>
	public class ListFeatureKeyManager : PelteNix.Helpers.KeyManager
	{
		protected static string KEY_LIST = "LF";
		public ListFeatureKeyManager() : base('.', KEY_LIST) { }
		public ListFeatureKeyManager(Guid guid, SPList list) : base('.', KEY_LIST) { Initialize(guid, list); }
		public ListFeatureKeyManager(SPList list) : base('.', KEY_LIST) { Initialize(list); }
		public void Initialize(Guid guid, SPList list)
		{
			// Prefix combines "LF", the list Id and the instance Guid, so two instances on one
			// list never share a key.
			Prefix = GenerateFullString(KEY_LIST, list.ID, guid);
		}
		public void Initialize(SPList list)
		{
			Prefix = GenerateFullString(KEY_LIST, list.ID);
		}

		/// <summary>
		/// Combines the specified elements with a dot in between. Use of IsValidKey as a consequence is discouraged, because KeyManagers, and most notably ListFeatureKeyManager and LFDKeyManager use Prefix.GetHashCode as a test, which is dictated by the first prefix of the class type. Therefore, this prefix must always be an explicit part of the key in this way as to work.
		/// It is discouraged to append the hashcode manually, this will only result in failure, primarily for ListFeatureKeyManager and LFDKeyManager, which is the most common means of how to retrieve a value from an SPWeb.
		/// </summary>
		/// <param name="list"></param>
		/// <returns></returns>
		public static string GenerateDottedKey(params object[] list)
		{
			return PelteNix.Helpers.KeyManager.GenerateFullKey('.', list);
		}
	}
}
