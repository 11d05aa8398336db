/*
 * Runs an administration page that shows and activates license keys for a SharePoint feature at
 * farm, server or site collection scope. Page_Load reads the feature's descriptive properties,
 * fills the web application and site collection lists on first load, builds the dialog links and
 * rebinds the three license grids. btnActivate_Click first rejects a key already stored for the
 * chosen scope. It then decodes the Base64 key through myRsa, splits the text on ';' and checks
 * the target ID and the date window before writing the key into the local farm's property bag. The
 * get...Licenses methods read those same property bag entries back, decode them again and turn
 * each one into a grid row with a status. All methods share the farm object, the RSA helper and
 * the property key prefix, and Page_Load must load the public key into the helper before any
 * decoding runs.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Data;
using Microsoft.SharePoint.Utilities;

namespace Jaldevex.PasswordResetPL.Layouts.Jaldevex.PasswordResetPL
{
    /// <summary>
    /// Code-behind page; the protected control fields are matched by ID to controls in the page
    /// markup, as ASP.NET does for code-behind fields.
    /// </summary>
    public class ProductLicense : LayoutsPageBase
    {
        protected Label lblProductName;
        protected Label lblVersion;
        protected Label lblDescription;
        protected GridView gvServers;
        protected GridView gvSiteCollections;
        protected GridView gvFarm;
        protected Label lblStatus;
        protected UpdatePanel UpdatePanel1;
        /// <summary>
        /// Its item text, "Farm", "Server" or "Site Collection", picks the branch taken in
        /// btnActivate_Click and decides whether the site collection pickers are shown.
        /// </summary>
        protected DropDownList ddlLicenseType;
        protected HyperLink link;
        /// <summary>
        /// Hidden on first load and for the Farm and Server types; shown only while "Site
        /// Collection" is the chosen license type.
        /// </summary>
        protected HtmlTable tblSitecollections;
        protected DropDownList ddlWebApplication;
        protected DropDownList ddlSiteCollection;
        protected HyperLink link1;
        /// <summary>
        /// Takes one Base64 key, or for Server licenses several keys joined by commas; it is
        /// cleared after a successful activation or an already-activated match.
        /// </summary>
        protected TextBox txtLicenseKey;
        protected Button btnActivate;
        protected Label Label1;

        //Strings to hold feature information
        private string _featureID = "";

        
        /// <summary>
        /// Shared by Page_Load, btnActivate_Click and the grid loaders; it can decode only after
        /// Page_Load has loaded the public key into it.
        /// </summary>
        RSAEncryption myRsa = new RSAEncryption();
        /// <summary>
        /// Local farm, captured when the page object is built. Its Properties bag stores every
        /// license key under one of three name shapes: the farm key ending in "_License", server
        /// keys ending in "_Licenses_" plus a server ID, and site collection keys ending in
        /// "_License_" plus a site ID. The farm key contains neither "_Licenses" nor "_License_",
        /// and "_Licenses_" never contains "_License_", so the substring scans below keep the three
        /// families apart.
        /// </summary>
        SPFarm frm = SPFarm.Local;
        SPServer server = SPServer.Local;
        DateTime fsd = DateTime.MinValue;

        /// <summary>
        /// Runs on every request, and in the ASP.NET page cycle it runs before the postback change
        /// and click handlers. The links and grids it builds therefore reflect the state before any
        /// change made in this request, and the handlers rebuild them afterwards where needed.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            AddScriptManager();
            // RSA public key in XML form; it is loaded into myRsa below, and every license string
            // on this page is decoded with it.
            string key = "<RSAKeyValue><Modulus>l2/yQULwQw4lxDy0DmRP4ZkXawHncwoT1J7KQ2GSPpz5mipYr8B6qF69J/RHIQAEnfVjmPV8LCMhdRWSTFikpISNlnj/Ua/rsSIvpMpe0qRq3UY9J/A/jcQvrd8599dIBBAYRS+MdOJBt4A5BkI1QcImuwwc9guQiXq7zMBun18=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
           
            //Get the currently scoped Feature GUID from QueryString
            _featureID = Request.QueryString["fid"];
            
            
            //Open the Public Key to decrypt
            myRsa.LoadPublicFromXml(key);

            // Iterate through all the Feature Definitions
            Guid fGuid = new Guid(_featureID);
            // fid has already been parsed as a GUID at this point; a missing or malformed query
            // value makes the Guid constructor throw before any control is filled.
            SPFeatureDefinition featureDef = null;
            // Scans every feature definition in the farm and keeps the last one whose ID matches;
            // if none matches, featureDef stays null and reading its Properties below throws.
            foreach (SPFeatureDefinition def in SPFarm.Local.FeatureDefinitions)
            {
                if (def.Id == fGuid)
                    featureDef = def;
            }

            //Populate Feature Name and Description
            foreach (SPFeatureProperty prop in featureDef.Properties)
            {
                // Property names are compared exactly, case included, and properties other than
                // these three are ignored.
                if (prop.Name == "ProductName")
                    lblProductName.Text = prop.Value;
                if (prop.Name == "Description")
                    lblDescription.Text = prop.Value;
                if (prop.Name == "Version")
                    lblVersion.Text = prop.Value;
            }
            // On first load only, the web application list is filled, and the site collection
            // pickers are hidden and disabled until the Site Collection type is chosen; on
            // postbacks the lists are not rebuilt here.
            if (!IsPostBack)
            {
                Label1.Visible = true; loadWebAppList();
                tblSitecollections.Visible = false;
                ddlWebApplication.Enabled = false;
                // This must follow loadWebAppList because it reads the selected web application; a
                // DropDownList that has items selects its first one by default, so the first web
                // application's sites are listed.
                ddlSiteCollection.Enabled = false; loadSiteCollectionList();
            }
            // The dialog URL always carries WebApp and SiteColl parameters built from the item
            // texts, and a missing selection is sent as the literal text "null". For example, with
            // web application text "W/" and site "/sites/a", it opens
            // LicenseDetails.aspx?WebApp=W/&SiteColl=/sites/a under the current root web's /_admin
            // path.
            if (ddlWebApplication.SelectedItem != null && ddlSiteCollection.SelectedItem != null)
            {
                link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=" + ddlSiteCollection.SelectedItem.Text + "')";
                link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=" + ddlSiteCollection.SelectedItem.Text + "')";
            }
            else if (ddlWebApplication.SelectedItem != null && ddlSiteCollection.SelectedItem == null)
            {
                // A web application is chosen but its site list is empty.
                link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=null')";
                link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=null')";
            }
            else
            {
                // Neither list has a selection, for example when no web application was found.
                link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=null&SiteColl=null')";
                link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=null&SiteColl=null')";
            }
            // The grids are rebound on every request so they show the stored keys; the activation
            // paths call these methods again after writing, so a new key appears in the same
            // response.
            getFarmLicenses();
            getServerLicenses();
            getSiteCollectionLicenses();
        }
        /// <summary>
        /// Makes sure the page has a ScriptManager, which the ASP.NET AJAX UpdatePanel needs, and
        /// inserts it as the form's first control so it comes before the controls that use it. Any
        /// failure here, such as a page without a server form, is ignored.
        /// </summary>
        protected void AddScriptManager()
        {
            try
            {
                // GetCurrent finds a ScriptManager already on the page, so a second one is not
                // added.
                ScriptManager smTemp = ScriptManager.GetCurrent(this.Page);                
                if (smTemp == null)
                {
                    ScriptManager sm = new ScriptManager();
                    this.Page.Form.Controls.AddAt(0, sm);
                }
            }
            catch { }
        }

        /// <summary>
        /// Works in two phases. A duplicate check returns early with "AlreadyActivated" when the
        /// entered text equals a stored key for the chosen scope; a decode-and-validate phase then
        /// stores the key. Results reach the user only as message tokens ("Activated",
        /// "NotRegistered", "AlreadyActivated") sent in startup scripts, and the outer catch blocks
        /// swallow anything not handled inside.
        /// </summary>
        protected void btnActivate_Click(object sender, EventArgs e)
        {
            
            try
            
            { 
            // Empty input stops here with a red prompt; whitespace-only input is not treated as
            // empty and goes on to decoding.
            if (string.IsNullOrEmpty(txtLicenseKey.Text))
            {
                Label1.Visible = true;
                Label1.Text = "Please enter license key";
                Label1.ForeColor = System.Drawing.Color.Red;
            }
            else
            {
                Label1.Visible = true;
                Label1.Text = "";                
                // Set to 1 when a loop finds a duplicate, so the code after that loop can return.
                int k = 0;
                if (ddlLicenseType.SelectedItem.Text == "Farm" || ddlLicenseType.SelectedItem.Text == "Server")
                {
                    if (ddlLicenseType.SelectedItem.Text == "Farm")
                    {
                        // The farm duplicate check compares the raw entered text with the single
                        // stored farm key, so any difference, even whitespace, counts as a new
                        // key.
                        if (frm.Properties.ContainsKey("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License"))
                        {
                           string SoftKey = Convert.ToString(frm.Properties["Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License"]);
                            if (SoftKey == txtLicenseKey.Text)
                            {
                                // The startup script calls the client message function with a
                                // status token once sp.ui.dialog.js has loaded, through
                                // SP.SOD.executeOrDelayUntilScriptLoaded; the doubled braces are
                                // String.Format escapes that produce literal braces.
                                string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "AlreadyActivated");
                                // A fresh GUID as the script key keeps each registration distinct,
                                // so several registrations in one request are not dropped as
                                // duplicates.
                                Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                txtLicenseKey.Text = "";
                                return;
                            }
                        }
                    }
                    else if (ddlLicenseType.SelectedItem.Text == "Server")
                    {
                         // The array is sized to the whole property bag so it can hold every
                         // matching key; slots past serverlistcount stay null, and the loop below
                         // skips them.
                         string[] serverlist = new string[frm.Properties.Count];
                        int serverlistcount = 0;
                        foreach (System.Collections.DictionaryEntry item in frm.Properties)
                        {                            
                            // "_Licenses" matches only the per-server keys, not the farm key or
                            // the site collection keys.
                            if (Convert.ToString(item.Key).Contains("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Licenses"))
                            {
                                serverlist[serverlistcount] = Convert.ToString(item.Key);
                                serverlistcount++;
                            }
                        }                        
                        // A comma-separated multi-key input never equals one stored key, so this
                        // check only catches a single server key that is entered again.
                        foreach (string i in serverlist)
                        {
                            string str = i;
                            if (str != null)
                            {
                                string SoftKey = Convert.ToString(frm.Properties[str]);
                                if (SoftKey == txtLicenseKey.Text)
                                {
                                    string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "AlreadyActivated");
                                    Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                    txtLicenseKey.Text = "";
                                    k = 1;
                                    break;
                                }
                            }
                        }
                    }
                    // Returns only when a duplicate was found; otherwise control falls through to
                    // decoding.
                    if(k==1)
                    {
                        return;
                    }
                }
                else if (ddlLicenseType.SelectedItem.Text == "Site Collection")
                {
                    
                            // Errors in the site collection duplicate check, such as a site URL
                            // that cannot be opened, are caught and ignored, so decoding still
                            // runs.
                            try{
                        string[] sitecollectionlist = new string[frm.Properties.Count];
                        int sitecollcount = 0;
                        foreach (System.Collections.DictionaryEntry item in frm.Properties)
                        {
                            // The trailing underscore limits the match to site collection keys,
                            // because the farm key ends without it.
                            if (Convert.ToString(item.Key).Contains("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_"))
                            {
                                sitecollectionlist[sitecollcount] = Convert.ToString(item.Key);
                                sitecollcount++;
                            }
                        }
                        foreach (string i in sitecollectionlist)
                        {
                            string str = i;
                            if (str != null)
                            {
                                // Site collection keys have the form
                                // "Jaldevex_<guid>_License_<site id>". A GUID holds hyphens but no
                                // underscores, so splitting on '_' gives exactly four parts, and
                                // part 3 is the site collection ID in hyphenated form.
                                if (str.Split('_').Length == 4)
                                {
                                    // Drops the trailing "/" of the web application URL before
                                    // adding the site path, which itself begins with "/". Example:
                                    // "W/" with "/sites/a" gives "W/sites/a", and "W/" with "/"
                                    // gives "W/".
                                    string webApp = ddlWebApplication.SelectedItem.Text.Substring(0, ddlWebApplication.SelectedItem.Text.Length - 1);
                                    string siteURL = webApp + ddlSiteCollection.SelectedItem.Text;
                                    // The site is opened only to read its ID and is closed right
                                    // after; the ID's default hyphenated GUID text is the same
                                    // form used in stored key names.
                                    SPSite s = new SPSite(siteURL);
                                    String scID = Convert.ToString(s.ID);
                                    s.Close();
                                    // Only the stored key for the selected site is compared; keys
                                    // of other sites are skipped even if their value equals the
                                    // input.
                                    if (str.Split('_')[3].ToString() == scID)
                                    {
                                        // The name is rebuilt from the prefix and the ID taken
                                        // from str, so this reads the same entry that str names.
                                        if (txtLicenseKey.Text == Convert.ToString(frm.Properties["Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + str.Split('_')[3]]))
                                        {
                                            string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "AlreadyActivated");
                                            Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                            txtLicenseKey.Text = "";
                                            k = 1;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (k == 1)
                        {
                            return;
                        }
                            }
                        catch (Exception exx)
                        {
                           
                        }
                }
                // Decode phase: s1 is the raw input, and str1 receives the decoded text. That text
                // is split on ';' and read by position: field 0 is the scope name, field 1 the
                // target ID without hyphens, field 2 a user count, and fields 4 and 5 the start
                // and end of the valid window; field 3 is not read on this page.
                string s1 = txtLicenseKey.Text;
                string str1 = string.Empty;
                try
                {
                    try
                    {
                        if (ddlLicenseType.SelectedItem.Text == "Server")
                        {
                            // A comma marks several server keys, and each one is decoded and
                            // stored on its own. The first failure stops the loop with errors set
                            // to 1 (NotRegistered) or 2 (AlreadyActivated), and keys stored before
                            // it stay stored. Example: for "A,B" where B is past its end date, A
                            // is written, the loop breaks on B, and the user sees NotRegistered.
                            if (s1.Contains(","))
                            {
                                String[] strlist = s1.Split(',');
                                int errors = 0;
                                foreach (string license in strlist)
                                {
                                    string skey=license;
                                    // Input that is not valid Base64 throws here and lands in the
                                    // catch that reports NotRegistered.
                                    byte[] getData = Convert.FromBase64String(skey);
                                    byte[] plainText = null;
                                    plainText = myRsa.PublicDecryption(getData);
                                    str1 = System.Text.Encoding.UTF8.GetString(plainText);
                                    string[] licenseinfo = str1.Split(';');
                                    
                                    if (ddlLicenseType.SelectedItem.Text == "Server")
                                    {
                                        // Keys whose scope field is not "Server" are passed over
                                        // without touching errors.
                                        if (licenseinfo[0].ToString() == "Server")
                                        {
                                            string sev="";
                                            
                                            int flg = 0;
                                            // Compares field 1 with each farm server's GUID with
                                            // hyphens removed, that is, its 32 hex digits; sev
                                            // keeps the hyphenated form used in the property key
                                            // name.
                                            foreach (SPServer sever in frm.Servers)
                                            {
                                                if (licenseinfo[1].ToString() == Convert.ToString(sever.Id).Replace("-", ""))
                                                {
                                                    sev = Convert.ToString(sever.Id);
                                                    flg = 1;
                                                }
                                            }
                                            if (flg == 1)
                                            {
                                                // A new server key is stored only if now lies within
                                                // the inclusive window from field 4 to field 5;
                                                // Convert.ToDateTime parses both dates with the
                                                // current culture.
                                                if (!frm.Properties.ContainsKey("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Licenses_" + sev))
                                                {
                                                   

                                                    if (DateTime.Now >= Convert.ToDateTime(licenseinfo[4]) && DateTime.Now <= Convert.ToDateTime(licenseinfo[5]))
                                                    {
                                                        // The property write and frm.Update run inside
                                                        // RunWithElevatedPrivileges, which executes the
                                                        // delegate under the application pool identity.
                                                        SPSecurity.RunWithElevatedPrivileges(delegate()
                                                        {
                                                            frm.Properties.Add("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Licenses_" + sev, skey);
                                                            frm.Update();
                                                        });


                                                    }
                                                    else
                                                    {
                                                        errors = 1;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    // An existing server entry is replaced by a
                                                    // different key within the date window; the same key
                                                    // ends the loop as AlreadyActivated.
                                                    if (skey != Convert.ToString(frm.Properties["Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Licenses_" + sev]))
                                                    {                         
                                                        if (DateTime.Now >= Convert.ToDateTime(licenseinfo[4]) && DateTime.Now <= Convert.ToDateTime(licenseinfo[5]))
                                                        {
                                                            SPSecurity.RunWithElevatedPrivileges(delegate()
                                                            {
                                                                frm.Properties["Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Licenses_" + sev] = skey;
                                                                frm.Update();
                                                            });


                                                        }
                                                        else
                                                        {
                                                            errors = 1;
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        errors = 2;
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // No farm server has the ID given in field 1.
                                                errors = 1;
                                               break;
                                            }
                                        }
                                    }
                                }
                                // The grids are refreshed and the box cleared only when every key
                                // in the list was stored.
                                if (errors == 0)
                                {
                                    getFarmLicenses();
                                    getServerLicenses();
                                    getSiteCollectionLicenses();
                                    txtLicenseKey.Text = "";
                                    string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "Activated");
                                    Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);

                                }
                                else if (errors == 1)
                                {
                                    string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ",  "NotRegistered");
                                    Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                }
                                else if (errors == 2)
                                {
                                    string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "AlreadyActivated");
                                    Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                }
                            }
                            else
                            {
                                // Single server key: unlike the list path, the scope field is not
                                // checked, and an existing entry is overwritten whenever the date
                                // window holds; an identical key was already caught by the
                                // duplicate check.
                                string sev = "";
                                byte[] getData = Convert.FromBase64String(s1);
                                byte[] plainText = null;
                                plainText = myRsa.PublicDecryption(getData);
                                str1 = System.Text.Encoding.UTF8.GetString(plainText);
                                string[] licenseinfo = str1.Split(';');
                                int flg = 0;
                                foreach (SPServer sever in frm.Servers)
                                {
                                    if (licenseinfo[1].ToString() == Convert.ToString(sever.Id).Replace("-", ""))
                                    {
                                        sev = Convert.ToString(sever.Id);
                                        flg = 1;
                                    }
                                }
                                if (flg == 1)
                                {
                                    if (!frm.Properties.ContainsKey("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Licenses_" + sev))
                                    {
                                        // Outside the window, nothing is written and NotRegistered
                                        // is shown.
                                        if (DateTime.Now >= Convert.ToDateTime(licenseinfo[4]) && DateTime.Now <= Convert.ToDateTime(licenseinfo[5]))
                                        {
                                            SPSecurity.RunWithElevatedPrivileges(delegate()
                                            {
                                                frm.Properties.Add("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Licenses_" + sev, s1);
                                                frm.Update();
                                                // The grid refresh, the box clearing and the
                                                // Activated script run inside the elevated delegate
                                                // as well.
                                                getFarmLicenses();
                                                getServerLicenses();
                                                getSiteCollectionLicenses();
                                                txtLicenseKey.Text = "";
                                                string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "Activated");
                                                Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                            });
                                        }
                                        else
                                        {
                                            string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ",  "NotRegistered");
                                            Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                        }
                                    }
                                    else
                                    {
                                        if (DateTime.Now >= Convert.ToDateTime(licenseinfo[4]) && DateTime.Now <= Convert.ToDateTime(licenseinfo[5]))
                                        {
                                            SPSecurity.RunWithElevatedPrivileges(delegate()
                                            {
                                                frm.Properties["Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Licenses_" + sev] = s1;
                                                frm.Update();
                                                getFarmLicenses();
                                                getServerLicenses();
                                                getSiteCollectionLicenses();
                                                txtLicenseKey.Text = "";
                                                string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "Activated");
                                                Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                            });
                                        }
                                        else
                                        {
                                            string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ",  "NotRegistered");
                                            Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                        }
                                    }
                                }
                                else
                                {
                                    string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ",  "NotRegistered");
                                    Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                }
                            }
                        }
                        else if (ddlLicenseType.SelectedItem.Text == "Farm")
                        {
                            // Farm scope: field 1 must equal the local farm ID without hyphens;
                            // the scope field itself is not checked here.
                            byte[] getData = Convert.FromBase64String(s1);
                            byte[] plainText = null;
                            plainText = myRsa.PublicDecryption(getData);
                            str1 = System.Text.Encoding.UTF8.GetString(plainText);
                            string[] licenseinfo = str1.Split(';');
                            if (licenseinfo[1].ToString() == Convert.ToString(frm.Id).Replace("-", ""))
                            {
                                // Only one farm key exists: a new key is added or the existing one
                                // replaced, and in both cases only within the date window.
                                if (!frm.Properties.ContainsKey("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License"))
                                {
                                    if (DateTime.Now >= Convert.ToDateTime(licenseinfo[4]) && DateTime.Now <= Convert.ToDateTime(licenseinfo[5]))
                                    {
                                        SPSecurity.RunWithElevatedPrivileges(delegate()
                                        {
                                            // The stored value is the raw input text, not the
                                            // decoded form, so the grid loaders decode it again on
                                            // every request.
                                            frm.Properties.Add("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License", txtLicenseKey.Text);
                                            frm.Update();
                                            getFarmLicenses();
                                            getServerLicenses();
                                            getSiteCollectionLicenses();
                                            txtLicenseKey.Text = "";
                                            string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "Activated");
                                            Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                        });
                                    }
                                    else
                                    {
                                        string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ",  "NotRegistered");
                                        Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                    }
                                }
                                else
                                {
                                    if (DateTime.Now >= Convert.ToDateTime(licenseinfo[4]) && DateTime.Now <= Convert.ToDateTime(licenseinfo[5]))
                                    {
                                        SPSecurity.RunWithElevatedPrivileges(delegate()
                                        {
                                            frm.Properties["Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License"] = txtLicenseKey.Text;
                                            frm.Update();
                                            txtLicenseKey.Text = "";
                                            getFarmLicenses();
                                            getServerLicenses();
                                            getSiteCollectionLicenses();
                                            string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "Activated");
                                            Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                        });
                                    }
                                    else
                                    {
                                        string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ",  "NotRegistered");
                                        Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                    }
                                }
                            }
                            else
                            {
                                string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ",  "NotRegistered");
                                Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                            }
                        }
                        else if (ddlLicenseType.SelectedItem.Text == "Site Collection")
                        {
                            // Site collection scope: the selected site is resolved as in the
                            // duplicate check, and field 1 must equal its ID without hyphens.
                            byte[] getData = Convert.FromBase64String(s1);
                            byte[] plainText = null;
                            plainText = myRsa.PublicDecryption(getData);
                            str1 = System.Text.Encoding.UTF8.GetString(plainText);
                            string[] licenseinfo = str1.Split(';');
                            string webApp = ddlWebApplication.SelectedItem.Text.Substring(0, ddlWebApplication.SelectedItem.Text.Length - 1);
                            string siteURL = webApp + ddlSiteCollection.SelectedItem.Text;
                            SPSite s = new SPSite(siteURL);
                            String scID = Convert.ToString(s.ID);
                            s.Close();
                            if (licenseinfo[1].ToString() == scID.Replace("-", ""))
                            {
                                // The key name uses the hyphenated ID, so splitting the name on
                                // '_' returns the ID as the fourth part, as the duplicate check
                                // expects.
                                if (!frm.Properties.ContainsKey("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + scID))
                                {
                                    if (DateTime.Now >= Convert.ToDateTime(licenseinfo[4]) && DateTime.Now <= Convert.ToDateTime(licenseinfo[5]))
                                    {
                                        SPSecurity.RunWithElevatedPrivileges(delegate()
                                        {
                                            frm.Properties.Add("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + scID, txtLicenseKey.Text);
                                            frm.Update();
                                            getFarmLicenses();
                                            getServerLicenses();
                                            getSiteCollectionLicenses();
                                            txtLicenseKey.Text = "";
                                            string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "Activated");
                                            Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                        });
                                    }
                                    else
                                    {
                                        string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ",  "NotRegistered");
                                        Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                    }
                                }
                                else
                                {
                                    if (DateTime.Now >= Convert.ToDateTime(licenseinfo[4]) && DateTime.Now <= Convert.ToDateTime(licenseinfo[5]))
                                    {
                                        SPSecurity.RunWithElevatedPrivileges(delegate()
                                        {
                                            frm.Properties["Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + scID] = txtLicenseKey.Text;
                                            frm.Update();
                                            getFarmLicenses();
                                            getServerLicenses();
                                            getSiteCollectionLicenses();
                                            txtLicenseKey.Text = "";
                                            string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "Activated");
                                            Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                        });
                                    }
                                    else
                                    {
                                        string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ",  "NotRegistered");
                                        Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                                    }
                                }
                            }
                            else
                            {
                                string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ",  "NotRegistered");
                                Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception while decoding or validating reports NotRegistered: bad
                        // Base64, an exception from PublicDecryption, too few fields or an
                        // unparseable date. The message kept in str1 is not shown to the user.
                        str1 = ex.Message;
                        string myScript = String.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ",  "NotRegistered");
                        Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), myScript, true);
                    }                    
                }
                catch (Exception)
                {
                }
            }
            }
            catch (Exception)
            {
            }
            finally
            {
            }
        }

        /// <summary>
        /// Adds the Default-zone URL of each web application in each web service of the farm,
        /// taking the first such URL per application. The list is appended to, not cleared, so a
        /// caller that reloads it must clear it first.
        /// </summary>
        protected void loadWebAppList()
        {
            SPFarm farm = SPFarm.Local;
            foreach (SPService service in farm.Services)
            {
                SPWebService webService = service as SPWebService;
                if (webService != null)
                {
                    foreach (SPWebApplication webApplication in webService.WebApplications)
                    {
                        foreach (SPAlternateUrl aUrl in webApplication.AlternateUrls)
                        {
                            if (aUrl.UrlZone == SPUrlZone.Default)
                            {
                                // Uri.ToString gives a root URL with a trailing "/", and
                                // loadSiteCollectionList and the activation code both cut that one
                                // character.
                                ddlWebApplication.Items.Add(aUrl.Uri.ToString());
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Lists the sites of the selected web application as paths relative to its URL; it throws
        /// when the web application list has no selection.
        /// </summary>
        protected void loadSiteCollectionList()
        {
            ddlSiteCollection.Items.Clear();
            // Lookup maps the listed URL back to its web application.
            SPWebApplication webApp = SPWebApplication.Lookup(new Uri(ddlWebApplication.SelectedItem.Text));
            SPSiteCollection siteCollections = webApp.Sites;
            if (siteCollections != null)
            {
                foreach (SPSite siteCollection in siteCollections)
                {
                    int length = ddlWebApplication.SelectedItem.Text.Length;
                    // Cuts the web application URL, minus its trailing "/", off the front of the
                    // site URL. Example: with web application text "W/" of length n, Substring(n -
                    // 1) turns "W/sites/a" into "/sites/a", and a root site whose URL is "W"
                    // leaves "".
                    string s = siteCollection.Url.Substring(length - 1);
                    // An empty remainder means the root site, listed as "/" so that the activation
                    // code rebuilds "W/".
                    if (s == "")
                    {
                        ddlSiteCollection.Items.Add("/");
                    }
                    else
                    {
                        ddlSiteCollection.Items.Add(s);
                    }
                    // Each SPSite from the collection is closed after its URL is read.
                    siteCollection.Close();
                }
            }
        }
        /// <summary>
        /// Runs after Page_Load, so the site list and links built there for the old web application
        /// are replaced here.
        /// </summary>
        protected void ddlWebApplication_SelectedIndexChanged(object sender, EventArgs e)
        {
            loadSiteCollectionList();
            if (ddlWebApplication.SelectedItem != null && ddlSiteCollection.SelectedItem != null)
            {
                link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=" + ddlSiteCollection.SelectedItem.Text + "')";
                link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=" + ddlSiteCollection.SelectedItem.Text + "')";
            }
            else if (ddlWebApplication.SelectedItem != null && ddlSiteCollection.SelectedItem == null)
            {
                link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=null')";
                link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=null')";
            }
        }
        /// <summary>
        /// Only rebuilds the links; the site list itself is left unchanged.
        /// </summary>
        protected void ddlSiteCollection_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ddlWebApplication.SelectedItem != null && ddlSiteCollection.SelectedItem != null)
            {
                link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=" + ddlSiteCollection.SelectedItem.Text + "')";
                link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=" + ddlSiteCollection.SelectedItem.Text + "')";
            }
            else if (ddlWebApplication.SelectedItem != null && ddlSiteCollection.SelectedItem == null)
            {
                link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=null')";
                link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=null')";
            }
        }
        /// <summary>
        /// The Site Collection type hides link, shows and enables the pickers, and reloads both
        /// lists from scratch; the web application list is cleared first because loadWebAppList
        /// only appends.
        /// </summary>
        protected void ddlLicenseType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ddlLicenseType.SelectedItem.Text == "Site Collection")
            {
                link.Visible = false;
                tblSitecollections.Visible = true;
                ddlWebApplication.Enabled = true;
                ddlSiteCollection.Enabled = true;
                ddlWebApplication.Items.Clear();
                ddlSiteCollection.Items.Clear();

                loadWebAppList();
                loadSiteCollectionList();
                if (ddlWebApplication.SelectedItem != null && ddlSiteCollection.SelectedItem != null)
                {
                    link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=" + ddlSiteCollection.SelectedItem.Text + "')";
                    link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=" + ddlSiteCollection.SelectedItem.Text + "')";
                }
                else if (ddlWebApplication.SelectedItem != null && ddlSiteCollection.SelectedItem == null)
                {
                    link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=null')";
                    link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.PasswordResetPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=null')";
                }
            }
            else
            {
                // The other types hide and disable the pickers but keep their items.
                link.Visible = true;
                tblSitecollections.Visible = false;
                ddlWebApplication.Enabled = false;
                ddlSiteCollection.Enabled = false;
            }
        }
        /// <summary>
        /// Builds zero or one row for the farm key. A row needs the decoded text to differ from the
        /// stored text, a scope field of "Farm" and field 1 equal to the farm ID without hyphens.
        /// Exceptions from decoding are not caught in this method.
        /// </summary>
        protected void getFarmLicenses()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Farm ID");
            dt.Columns.Add("No. of End Users Licensed");
            dt.Columns.Add("Status");
            string[] strValue = null;
            string days="";
            if (frm.Properties.Contains("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License"))
            {
                
                string str = Convert.ToString(frm.Properties["Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License"]);
                byte[] getData = Convert.FromBase64String(str);
                byte[] plainText = null;
                plainText = myRsa.PublicDecryption(getData);
                
                string str1 = System.Text.Encoding.UTF8.GetString(plainText);
                // Skips the key when decoding returns the stored text unchanged.
                if (str1 != str)
                {
                    strValue = str1.Split(';');
                    if (strValue.Length > 0)
                    {
                        
                        if (strValue[0] == "Farm")
                        {
                            
                            if (Convert.ToString(frm.Id).Replace("-", "") == Convert.ToString(strValue[1]))
                            {
                                // Status by date: before field 4 "Invalid License", before field 5
                                // a day count, after field 5 "License Expired"; a time exactly
                                // equal to the end adds no row.
                                if (DateTime.Now < Convert.ToDateTime(strValue[4]))
                                {
                                    dt.Rows.Add(
                                        new object[] { Convert.ToString(frm.Id), 
                                                     Convert.ToString(strValue[2]), 
                                                     "Invalid License"                                                              
                                      });
                                }
                                else if (DateTime.Now < Convert.ToDateTime(strValue[5]))
                                {                                   
                                    // Days left are the remaining time plus one day, counted in
                                    // whole days. Example: an end 3 days 5 hours away gives 4 days
                                    // 5 hours, shown as "4 Day(s) left"; an end 2 hours away shows
                                    // "1 Day(s) left".
                                    TimeSpan fdg = Convert.ToDateTime(strValue[5]).Subtract(DateTime.Now);
                                    TimeSpan oneDay = new TimeSpan(1, 0, 0, 0, 0);
                                    fdg = fdg.Add(oneDay);
                                    days = Convert.ToString(Math.Abs(fdg.Days));
                                    dt.Rows.Add(
                                       new object[] { Convert.ToString(frm.Id), 
                                                     Convert.ToString(strValue[2]), 
                                                     days+ " Day(s) left"
                                      });
                                }
                                else if (DateTime.Now > Convert.ToDateTime(strValue[5]))
                                {
                                    dt.Rows.Add(
                                        new object[] { Convert.ToString(frm.Id), 
                                                     Convert.ToString(strValue[2]),                     
                                                     "License Expired"                                                                     
                                      });
                                }
                            }
                        }
                    }
                }
            }
            // Bound even when the table is empty, so rows from an earlier binding do not remain.
            gvFarm.DataSource = dt;
            gvFarm.DataBind();
        }
        /// <summary>
        /// Adds one row per stored server key, using the same date rules as the farm grid.
        /// </summary>
        protected void getServerLicenses()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Server Name");
            dt.Columns.Add("Server ID");
            dt.Columns.Add("Status");
            // Sized to the whole property bag; unused slots stay null and are skipped by the
            // IsNullOrEmpty test.
            string[] lname = new string[frm.Properties.Count];
            int lnamecnt = 0;
            string days="";
            foreach (System.Collections.DictionaryEntry item in frm.Properties)
            {
                if (Convert.ToString(item.Key).Contains("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Licenses"))
                {
                    lname[lnamecnt] = Convert.ToString(item.Key);
                    lnamecnt++;
                }
            }
            foreach (string li in lname)
            {
                if (!String.IsNullOrEmpty(li))
                {
                        string str = Convert.ToString(frm.Properties[li]);
                        string[] strValue = null;
                        string serverName = "";
                        string serverId = "";
                        // The per-key catch skips a key that fails to decode or parse, so the
                        // remaining keys still show.
                        try
                        {
                            byte[] getData = Convert.FromBase64String(str);
                            byte[] plainText = null;
                            plainText = myRsa.PublicDecryption(getData);
                            string str1 = System.Text.Encoding.UTF8.GetString(plainText);
                            if (str1 != str)
                            {
                                strValue = str1.Split(';');
                                if (strValue.Length > 0)
                                {
                                    if (strValue[0] == "Server")
                                    {
                                        foreach (SPServer sever in frm.Servers)
                                        {
                                            // Name and ID are filled only for a matching server
                                            // whose role is Application; otherwise both stay blank
                                            // while the status row is still added.
                                            if (sever.Role == SPServerRole.Application)
                                                if (Convert.ToString(sever.Id).Replace("-", "") == Convert.ToString(strValue[1]))
                                                {
                                                    serverName = sever.Name;
                                                    serverId = Convert.ToString(sever.Id);
                                                }
                                        }
                                        if (DateTime.Now < Convert.ToDateTime(strValue[4]))
                                        {
                                            dt.Rows.Add(
                                                new object[] { serverName,
                                                            serverId,                     
                                                            "Invalid License" 
                                                             });
                                        }
                                        else if (DateTime.Now < Convert.ToDateTime(strValue[5]))
                                        {
                                            TimeSpan fdg = Convert.ToDateTime(strValue[5]).Subtract(DateTime.Now);
                                            TimeSpan oneDay = new TimeSpan(1, 0, 0, 0, 0);
                                            fdg = fdg.Add(oneDay);
                                            days = Convert.ToString(Math.Abs(fdg.Days));
                                            dt.Rows.Add(
                                               new object[] { serverName,
                                                            serverId,                     
                                                            days + " Day(s) left"
                                              });
                                        }
                                        else if (DateTime.Now > Convert.ToDateTime(strValue[5]))
                                        {
                                            dt.Rows.Add(
                                                new object[] { serverName,
                                                                serverId,                     
                                                                "License Expired"
                                                                 });
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
            }
            gvServers.DataSource = dt;
            gvServers.DataBind();
        }

        /// <summary>
        /// Adds one row per site collection key. Field 1 is matched against every site of every
        /// content web application to find the title and URL, and the scope field is not checked.
        /// The work grows with the number of sites times the number of keys.
        /// </summary>
        protected void getSiteCollectionLicenses()
        {
            
            DataTable dt = new DataTable();
            dt.Columns.Add("Site Collection Title");
            dt.Columns.Add("Site Collection Url");
            dt.Columns.Add("No. of End Users Licensed");            
            dt.Columns.Add("Status");
            string[] lname = new string[frm.Properties.Count];
            int lnamecnt = 0;
            string days="";
            foreach (System.Collections.DictionaryEntry item in frm.Properties)
            {
                if (Convert.ToString(item.Key).Contains("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_"))
                {
                    lname[lnamecnt] = Convert.ToString(item.Key);
                    lnamecnt++;
                }
            }
            foreach (string li in lname)
            {
                if (!String.IsNullOrEmpty(li))
                {
                        string str = Convert.ToString(frm.Properties[li]);
                        string[] strValue = null;
                        string siteColl="";
                        string siteUrl="";
                        int scUsers = 0;
                        try
                        {
                            byte[] getData = Convert.FromBase64String(str);
                            byte[] plainText = null;
                            plainText = myRsa.PublicDecryption(getData);
                            string str1 = System.Text.Encoding.UTF8.GetString(plainText);
                            if (str1 != str)
                            {
                                strValue = str1.Split(';');
                                if (strValue.Length > 0)
                                {
                                    // SPWebService.ContentService enumerates the content web
                                    // applications, which excludes the Central Administration
                                    // application.
                                    foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
                                    {
                                        foreach (SPSite sitecollection in webApp.Sites)
                                        {
                                            try
                                            {
                                                if (Convert.ToString(sitecollection.ID).Replace("-", "") == strValue[1])
                                                {
                                                    // Opens a web of the matching site to read its title
                                                    // and closes it afterwards; the finally block
                                                    // disposes every enumerated SPSite, whether or not
                                                    // it matched.
                                                    SPWeb web = sitecollection.OpenWeb();
                                                    siteColl = web.Title;
                                                    siteUrl = sitecollection.Url;
                                                    // A non-numeric field 2 throws here; the inner catch
                                                    // swallows it, leaving the title and URL set and the
                                                    // count at 0.
                                                    scUsers = Convert.ToInt32(strValue[2]);
                                                    web.Close();
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                            finally
                                            {
                                                sitecollection.Dispose();
                                            }
                                        }
                                    }
                                    // When no site matches, the title and URL stay blank, but the
                                    // row is still added.
                                    if (DateTime.Now < Convert.ToDateTime(strValue[4]))
                                    {
                                        dt.Rows.Add(
                                            new object[] { siteColl,siteUrl,
                                        scUsers,"Invalid License"}
                                            );
                                    }
                                    else if (DateTime.Now < Convert.ToDateTime(strValue[5]))
                                    {
                                        TimeSpan fdg = Convert.ToDateTime(strValue[5]).Subtract(DateTime.Now);
                                        TimeSpan oneDay = new TimeSpan(1, 0, 0, 0, 0);
                                        fdg = fdg.Add(oneDay);
                                        days = Convert.ToString(Math.Abs(fdg.Days));
                                        dt.Rows.Add(
                                           new object[] { siteColl,
                                                      siteUrl,
                                                      scUsers,                    
                                                      days + " Day(s) left"
                                          });
                                    }
                                    else if (DateTime.Now > Convert.ToDateTime(strValue[5]))
                                    {
                                        dt.Rows.Add(
                                              new object[] { siteColl,siteUrl,
                                            scUsers,"License Expired"}
                                                );
                                    }
                                }
                            }
                        }
                        catch { }
                    }
            }
            // Bound even when empty, so rows from an earlier binding do not remain.
            gvSiteCollections.DataSource = dt;
            gvSiteCollections.DataBind();
        }
        /// <summary>
        /// Colors the last cell of each data row, which holds Status when the grid's columns follow
        /// the table's order: green for a day count, red for invalid or expired; header and footer
        /// rows are skipped by the row type test.
        /// </summary>
        protected void gvSiteCollections_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                DataRowView dr = e.Row.DataItem as DataRowView;
                if (dr["Status"].ToString().Contains("left"))
                    e.Row.Cells[e.Row.Cells.Count - 1].ForeColor = System.Drawing.Color.Green;
                else if (dr["Status"].ToString().Contains("Invalid License") || dr["Status"].ToString().Contains("License Expired"))
                    e.Row.Cells[e.Row.Cells.Count - 1].ForeColor = System.Drawing.Color.Red;
            }
        }
    }
}
