using System.Web.UI;

// The scripts the menu controls load through ClientScriptManager.GetWebResourceUrl.
[assembly: WebResource("PelteNix.SharePoint.ListFeatures.Resources.ECB.ScriptLib.js", "text/javascript")]
[assembly: WebResource("PelteNix.SharePoint.ListFeatures.Resources.ECB.ScriptOverride.js", "text/javascript")]
[assembly: WebResource("PelteNix.SharePoint.ListFeatures.Resources.Standard.ScriptLib.js", "text/javascript")]
