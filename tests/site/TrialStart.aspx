<%@ Page Language="C#" %>
<%@ Import Namespace="System.Globalization" %>
<%@ Import Namespace="Microsoft.SharePoint.Administration" %>
<%--
    The tests' HOOK, not part of the product nor of the example: tests/run has example/start link it into the
    example site (TEST_HOOKS) for a test run only; a plain start never does. The tests run the site in another process and
    use this page to move the START date of the 30-day trial in the farm's property bag (stored the
    way the feature receiver stores it), so the web part's banner can be seen in the trial, after it
    and before it. It writes only the trial start, never a licence key.
    TrialStart.aspx answers the start date (ISO); TrialStart.aspx?date=<ISO date> sets it and answers
    the start date it had before.
--%>
<script runat="server">
    void Page_Load(object sender, EventArgs e)
    {
        const string TrialStartKey = "Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Date";
        Response.ContentType = "text/plain";
        Response.Write(Convert.ToDateTime(SPFarm.Local.Properties[TrialStartKey]).ToString("s"));
        string date = Request.QueryString["date"];
        if (date != null)
        {
            SPFarm.Local.Properties[TrialStartKey] = Convert.ToString(DateTime.Parse(date, CultureInfo.InvariantCulture));
        }
    }
</script>
