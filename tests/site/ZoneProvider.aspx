<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint.Administration" %>
<%--
    The tests' HOOK, not part of the product nor of the example: tests/run has example/start link it into the
    example site (TEST_HOOKS) for a test run only; a plain start never does. It does Central Administration's part of choosing the
    zone's forms membership provider (Authentication Providers), which SharePoint keeps in its farm
    configuration: ZoneProvider.aspx?name=<provider of web.config> makes that provider the zone's, with no
    restart of the site.
--%>
<script runat="server">
    void Page_Load(object sender, EventArgs e)
    {
        SPIisSettings zone = SPWebApplication.Lookup(Request.Url).GetIisSettingsWithFallback(SPUrlZone.Default);
        zone.FormsClaimsAuthenticationProvider = new SPFormsAuthenticationProvider(Request.QueryString["name"]);
        Response.ContentType = "text/plain";
        Response.Write(zone.FormsClaimsAuthenticationProvider.MembershipProvider);
    }
</script>
