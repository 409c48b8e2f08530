// Stand-in for SharePoint: namespaces that the project imports and uses nothing from.
namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflow { }
}

namespace Microsoft.SharePoint.Security
{
    public class SharePointPermissionAttribute : System.Attribute { }
}
