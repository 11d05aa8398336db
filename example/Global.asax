<%@ Application Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint.Administration" %>
<script runat="server">
    // What SharePoint does when the solution is deployed: install the feature definitions
    // (the licence page's, from its feature XML) and activate the product's feature, whose
    // receiver stores the trial start in the farm's property bag.
    void Application_Start(object sender, EventArgs e)
    {
        SPFarm.Local.FeatureDefinitions.Add("_admin/Jaldevex.PasswordResetPL/Features/ProductLicense/Feature.xml", Guid.Empty, true);
        new RenlaLio.Features.Feature1.Feature1EventReceiver().FeatureActivated(null);
    }
</script>
