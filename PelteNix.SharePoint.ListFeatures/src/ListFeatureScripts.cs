/*
 * Renders the ListFeatureScripts control template by supplying it as the default template name.
 */
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using System.Web;
using System.Web.UI;
namespace PelteNix.SharePoint.ListFeatures
{
	public class ListFeatureScripts : TemplateBasedControl
	{
		protected override string DefaultTemplateName
		{
			get { return "ListFeatureScripts"; }
		}

	}
}
