/*
 * Declares a lookup that resolves a key, with its whole text and attributes, to a string, plus an
 * enum of null-handling modes.
 */
using System.Collections.Generic;

namespace PelteNix.Helpers
{
	public enum OnNullMode
	{
		/// <summary>
		/// Default leave the token.
		/// </summary>
		LeaveToken,
		EmptyString,
		CustomFiller
	}

	public interface IStringDictionary
	{
		string GetString(string key, string whole, List<string> attributes);
		string GetString(string key, string whole, List<string> attributes, string prefix);
	}
}
