// Stand-in for SharePoint's server object model: namespaces the product imports without using any
// of their types, declared with one SharePoint type each so the imports resolve.
namespace Microsoft.SharePoint.Security
{
    /// <summary>SharePoint's code access permission for its object model.</summary>
    public sealed partial class SharePointPermission
    {
    }
}

namespace Microsoft.SharePoint.Workflow
{
    /// <summary>A workflow instance.</summary>
    public partial class SPWorkflow
    {
    }
}
