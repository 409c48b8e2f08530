/*
 * Lists three toolbar choices: Full, Summary and NoToolbar.
 */
namespace PelteNix.SharePoint.Helpers
{
	public enum ListViewWebPartToolbarType
	{
		Full,
		Summary,
		NoToolbar
	}
}
