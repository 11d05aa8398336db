/*
 * Tests the helper library in two ways: through the example page, which a Site object drives with
 * Get and Post, and by calling the conversion, parsing, control, XML and account helpers directly.
 * In-process tests first call RuleTests.SetRequest so that SPContext.Current and
 * HttpContext.Current have a request to read from. Page tests chain their calls: each Post starts
 * from the page the previous call returned. SignIn is always the first step for tests that need a
 * user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using RenlaLio.Layouts.RenlaLio;
using Xunit;

namespace RenlaLio.Tests
{
    /// <summary>
    /// The helper library: the example page (example/library/Library.aspx) for object references,
    /// the mail archive and password expiry, then the conversion and parsing rules in-process.
    /// </summary>
    public class LibraryTests
    {
        const string PagePath = "/library/Library.aspx";

        /// <summary>
        /// Loads the example page and then posts its sign-in button with the user and password
        /// fields. Later posts start from the returned page, so they run as the signed-in user.
        /// </summary>
        static Page SignIn(Site site, string user, string password)
        {
            Page page = site.Get(PagePath);
            return site.Post(page, "btnSignIn", new Dictionary<string, string> { { "txtUser", user }, { "txtPassword", password } });
        }

        [Fact]
        public void ReferencesOfAWebListFolderAndFileResolveAndRenderAsDocItems()
        {
            var site = new Site();
            Page page = site.Get(PagePath);
            // Name maps the control id to the field name the page actually posts, so the test
            // reads the reference string the page rendered.
            string refs = page.Fields[page.Name("txtRefs")].Trim();
            // The rendered references are '|'-separated, and empty entries are dropped. The four
            // entries are, in order, the web, the list, the folder and the file.
            string[] parts = refs.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(4, parts.Length);
            Assert.Matches("^SPWeb:[0-9a-f-]{36}$", parts[0]);
            // A file reference carries a "?SPWeb:" suffix naming its web, unlike the first entry.
            Assert.Matches("^SPFile:[0-9a-f-]{36}\\?SPWeb:", parts[3]);

            // A reference whose id does not parse is no object and is left out of the array.
            Page answer = site.Post(page, "btnResolve", new Dictionary<string, string> { { "txtRefs", refs + "SPList:nonsense|" } });
            string text = answer.Text;
            Assert.Contains("SPWeb 'localhost' at /", text);
            Assert.Contains("SPList 'Example Files' at /ExampleFiles", text);
            Assert.Contains("SPFolder 'Reports' at /ExampleFiles/Reports", text);
            Assert.Contains("SPFile 'plan.docx' at /ExampleFiles/Reports/plan.docx", text);
            Assert.Contains("Not valid: SPList:nonsense", text);
            // The expected DocItem array reuses the four references from the page, so the ids in
            // the script must be exactly the ones the page handed out. The invalid entry adds
            // nothing to the array.
            string script = string.Format(
                "[new DocItem(\"/_layouts/images/SharePointFoundation16.png\", \"/\", \"localhost\", \"{0}\"),"
                + "new DocItem(\"/_layouts/images/itdl.png\", \"/ExampleFiles\", \"Example Files\", \"{1}\"),"
                + "new DocItem(\"/_layouts/Images/folder.gif\", \"/ExampleFiles/Reports\", \"Reports\", \"{2}\"),"
                + "new DocItem(\"/_layouts/images/icdocx.gif\", \"/ExampleFiles/Reports/plan.docx\", \"plan.docx\", \"{3}\")]",
                parts[0], parts[1], parts[2], parts[3]);
            // The script is checked after HTML decoding because its quotes are entity-encoded in
            // the markup.
            Assert.Contains(script, HttpUtility.HtmlDecode(answer.Html));
        }

        [Fact]
        public void ReferencesCompareByTheirStringAndRenderAsJavaScript()
        {
            RuleTests.SetRequest("http://library-test.local/default.aspx", "");
            SPWeb web = SPContext.Current.Web;
            // A unique list name from a Guid in "N" format keeps repeated runs from colliding with
            // lists left by earlier runs.
            SPList list = web.Lists[web.Lists.Add("Refs " + Guid.NewGuid().ToString("N"), "", SPListTemplateType.DocumentLibrary)];
            var live = new SPObject(list);
            // Serialize and then Deserialize with the site id gives a new SPObject. Equality, the
            // hash code and the ID must all match the live one.
            SPObject copy = SPObject.Deserialize(live.Serialize(), web.Site.ID);
            Assert.True(live == copy);
            Assert.Equal(live.GetHashCode(), copy.GetHashCode());
            Assert.Equal(list.ID, copy.ID);
            Assert.True(new SPObject(web) != live);
            // A file that is not there fails; an unknown key has no type.
            Assert.Throws<FileNotFoundException>(() => SPObject.Deserialize("SPFile:" + Guid.NewGuid() + "?SPWeb:" + web.ID).IsValide);
            // The unknown "SPItem" key is accepted by Deserialize, and the failure comes when
            // ObjectType is read.
            Assert.Throws<InvalidOperationException>(() => SPObject.Deserialize("SPItem:1").ObjectType);

            var refs = new SPObjectCollection(web.Site.ID);
            // From "a||b|" the empty entry is dropped, and Serialize writes each remaining entry
            // followed by '|', giving "a|b|".
            refs.Deserialize("a||b|");
            Assert.Equal("a|b|", refs.Serialize());
            Assert.Equal("[]", new SPObjectCollection(web.Site.ID).ToJavaScriptArrayString());
            Assert.Equal("[true,5,'2','it\\u0027s \\u003cb\\u003e \\\"x\\\"\\n',new Date(2020,2,5,10,30),null]",
                JavaScriptSerializer.Serialize(new object[] { true, 5, 2L, "it's <b> \"x\"\n", new DateTime(2020, 3, 5, 10, 30, 59), null }));
        }

        [Fact]
        public void SentMailIsArchivedAsAListItemWithOneColumnPerPart()
        {
            var site = new Site();
            Page page = SignIn(site, "dave", "Dave#Pass1");
            Assert.Contains(@"Signed in as EXAMPLE\dave", page.Text);
            // The subject is 9 + 32 + 300 = 341 characters, so it is longer than the 255 a text
            // column keeps.
            string subject = "Archived " + Guid.NewGuid().ToString("N") + new string('x', 300);
            Page answer = site.Post(page, "btnArchive", new Dictionary<string, string>
            {
                { "txtTo", "bob@example.com, carol@example.com" }, { "txtCc", "alice@example.com" }, { "txtBcc", "" },
                { "txtSubject", subject }, { "txtBody", "Line one\nLine two" }, { "txtAttachment", "attached text" }
            });
            // Carriage returns are removed so the "\n" line ends in the asserts match whatever
            // line ending the page renders.
            string text = HttpUtility.HtmlDecode(answer.Html).Replace("\r", "");
            Assert.Contains("ContentTypeId: 0x01\n", text);
            // A text column keeps only its first 255 characters.
            Assert.Contains("Title: " + subject.Substring(0, 255) + "\n", text);
            Assert.Contains("MailTo: bob@example.com, carol@example.com\n", text);
            Assert.Contains("MailCc: alice@example.com\n", text);
            // An empty Bcc still gets its own column, with an empty value.
            Assert.Contains("MailBcc: \n", text);
            Assert.Contains("MailBody: Line one\nLine two\n", text);
            // Person columns render as "id;#login", and the id varies, so only its digits are
            // matched.
            Assert.Matches(@"Author: \d+;#EXAMPLE\\dave\n", text);
            Assert.Matches(@"Editor: \d+;#EXAMPLE\\dave\n", text);
            // Only text is posted for the attachment, yet the item shows it stored under the name
            // note.txt.
            Assert.Contains("Attachment: note.txt", text);
        }

        [Fact]
        public void PasswordExpiryIsCountedForTheSignedInDirectoryUser()
        {
            // The admin credentials are posted with the days-left button in both cases.
            var values = new Dictionary<string, string> { { "txtAdmin", "pwadmin" }, { "txtAdminPassword", "Admin#Pass1" } };
            var site = new Site();
            // dave's password was set 10 days ago and the domain's maximum age is 42 days.
            Page answer = site.Post(SignIn(site, "dave", "Dave#Pass1"), "btnDaysLeft", values);
            // 42 - 10 = 32 days. Whole days are cut toward zero, so any part of a day already gone
            // since the password was set gives 31 instead.
            Assert.Matches("Password expires in 3[12] day\\(s\\)", answer.Text);

            // The admin account's password never expires.
            var admin = new Site();
            answer = admin.Post(SignIn(admin, "pwadmin", "Admin#Pass1"), "btnDaysLeft", values);
            Assert.Contains("Password does not expire", answer.Text);
        }

        [Fact]
        public void NumbersFollowTheWebLocaleAndIntegersTheInvariantCulture()
        {
            RuleTests.SetRequest("http://library-test.local/default.aspx", "");
            // This locale uses a comma as its decimal separator, as the next asserts show.
            SPContext.Current.Web.RegionalSettings.LocaleId = 1031;
            // "14,5%" reads as 14.5, and the percent sign divides it by 100, giving 0.145.
            Assert.Equal(0.145, ConvertUtility.ConvertClientTextToDouble("14,5%"), 10);
            Assert.Equal(1.5, ConvertUtility.ConvertClientTextToDouble("1,5"), 10);
            // The reverse conversion multiplies by 100 and writes no percent sign.
            Assert.Equal("14,5", ConvertUtility.ConvertPercentToClientText(0.145));
            double value;
            Assert.False(ConvertUtility.TryConvertClientTextToDouble("abc", out value));
            DateOptions options = CultureUtility.GetDateOptionsFromRegionalSettings(SPContext.Current.RegionalSettings);
            Assert.Equal("1031", options.Lcid);
            Assert.Equal("111110", options.WorkWeek);

            // Integers ignore the web locale. "1,000" reads as 1000 with the comma as a thousands
            // separator, while empty or partly numeric text returns the given fallback of 5.
            Assert.Equal(1000, ConvertUtility.ConvertStringToInteger("1,000", 5));
            Assert.Equal(5, ConvertUtility.ConvertStringToInteger("", 5));
            Assert.Equal(5, ConvertUtility.ConvertStringToInteger("12a", 5));
            Assert.Equal("-12", ConvertUtility.ConvertIntegerToString(-12));

            // The "datetime;#" prefix is stripped before the ISO text is parsed. A null value
            // returns the given default, as the next line shows.
            Assert.Equal(new DateTime(2020, 3, 5, 10, 30, 0), ConvertUtility.ConvertToDateTime("datetime;#2020-03-05T10:30:00Z", DateTime.MinValue));
            Assert.Equal(DateTime.MaxValue, ConvertUtility.ConvertToDateTime(null, DateTime.MaxValue));

            // IsGuid accepts the hex-struct form, the parenthesised form and 32 bare hex digits in
            // either case. It rejects a non-hex digit and a 31-digit string.
            Assert.True(ConvertUtility.IsGuid("{0x01234567, 0x89ab,0xcdef,{0x01,0x23,0x45,0x67,0x89,0xab,0xcd,0xef}}"));
            Assert.True(ConvertUtility.IsGuid("(01234567-89ab-cdef-0123-456789abcdef)"));
            Assert.True(ConvertUtility.IsGuid("0123456789abcdef0123456789ABCDEF"));
            Assert.False(ConvertUtility.IsGuid("01234567-89ab-cdef-0123-456789abcdeg"));
            Assert.False(ConvertUtility.IsGuid("0123456789abcdef0123456789abcde"));
        }

        [Fact]
        public void DropDownsAreFilledAndSelectedAndControlsFoundAndRendered()
        {
            RuleTests.SetRequest("http://library-test.local/default.aspx", "");
            SPWeb web = SPContext.Current.Web;
            SPList list = web.Lists[web.Lists.Add("Columns " + Guid.NewGuid().ToString("N"), "", SPListTemplateType.GenericList)];
            var drop = new DropDownList();
            // The filter keeps two fields, true adds the "(None)" entry with an empty value, and
            // "Title" becomes the selected value.
            ControlUtility.AddFieldsToDropDown(drop, list.Fields, "Title", true, f => f.InternalName == "Title" || f.InternalName == "Attachments");
            Assert.Equal(new[] { "", "Attachments", "Title" }, drop.Items.Cast<ListItem>().Select(i => i.Value));
            Assert.Equal("(None)", drop.Items[0].Text);
            Assert.Equal("Title", drop.SelectedValue);
            // Selecting a value that is not in the list falls back to the first item.
            ControlUtility.SetDropDownSelectedValue(drop, "Missing");
            Assert.Equal(0, drop.SelectedIndex);

            var bag = new StateBag();
            // With a default of 0, storing 5 keeps the value in the bag.
            ControlUtility.SetViewStateValue(bag, "n", 5, 0);
            Assert.Equal(5, ControlUtility.GetViewStateValue(bag, "n", 0));
            // The default is not kept: the value is removed and reads as the caller's default.
            ControlUtility.SetViewStateValue(bag, "n", 0, 0);
            Assert.Null(bag["n"]);
            Assert.Equal(7, ControlUtility.GetViewStateValue(bag, "n", 7));

            // The tree is outer > inner > link, with style as a second child of outer. This shows
            // that the lookups go deeper than direct children.
            var outer = new Panel();
            var inner = new Panel();
            var link = new HtmlCSSLink { Href = "/_layouts/a.css" };
            var style = new HtmlCSSStyle { InnerText = "p{}" };
            outer.Controls.Add(inner);
            inner.Controls.Add(link);
            outer.Controls.Add(style);
            // The link is found through its base type HtmlLink, one level below outer's direct
            // children.
            Assert.Same(link, ControlUtility.GetChildControlByType<HtmlLink>(outer));
            Assert.Equal(2, ControlUtility.GetChildControlsByType<Panel>(outer).Count);
            // The nearest Panel above the link is inner, not outer.
            Assert.Same(inner, ControlUtility.GetParentControlByType<Panel>(link));
            // The link renders with type and rel attributes it was never given.
            Assert.Equal("<link type=\"text/css\" rel=\"Stylesheet\" href=\"/_layouts/a.css\" />", ControlUtility.GetControlHTML(link));
            Assert.Equal("<style type=\"text/css\">p{}</style>", ControlUtility.GetControlHTML(style));
        }

        [Fact]
        public void ProductXmlRoundTrips()
        {
            var product = new Product
            {
                ProductCode = "PR", ProductName = "Reset", ProductDescription = "About", ProductVersion = "1.2",
                SolutionName = "reset.wsp", SolutionId = Guid.NewGuid(), Assembly = "A, Version=1.0", Commercial = true, IconPath = "/i.png"
            };
            var doc = new XmlDocument();
            doc.LoadXml("<Products/>");
            // Serialize appends a Product element under the root, and Deserialize reads it back
            // from that child.
            product.Serialize(doc.DocumentElement);
            Product copy = Product.Deserialize(doc.DocumentElement["Product"]);
            // FullName is built as the name, " v", then the version.
            Assert.Equal("Reset v1.2", copy.FullName);
            Assert.Equal(product.SolutionId, copy.SolutionId);
            Assert.Equal("A, Version=1.0", copy.Assembly);
            Assert.True(copy.Commercial);
            // LicenseManager was never set, so it comes back false.
            Assert.False(copy.LicenseManager);
            Assert.Equal("/i.png", copy.IconPath);
            Assert.Equal("About", copy.ProductDescription);

            // Without its SolutionId element, the product fails to deserialize with
            // ProductLicenceException instead of getting an empty id.
            doc.DocumentElement["Product"].RemoveChild(doc.DocumentElement["Product"]["SolutionId"]);
            Assert.Throws<ProductLicenceException>(() => Product.Deserialize(doc.DocumentElement["Product"]));

            // XMLSerializer gives a second round trip by type, separate from the element-based
            // one.
            var back = (Product)XMLSerializer.Deserialize(XMLSerializer.Serialize(product, typeof(Product)), typeof(Product));
            Assert.Equal("About", back.ProductDescription);
            Assert.Equal(product.SolutionId, back.SolutionId);
        }

        [Fact]
        public void DaysLeftAreWholeDaysCutTowardZero()
        {
            // 36 hours is 1.5 days, which cuts to 1. Minus 36 hours cuts to -1, not -2.
            // Twenty-three hours cuts to 0.
            Assert.Equal(1, ADHelper.GetPasswordExpirationDaysLeft(DateTime.UtcNow.AddHours(36)));
            Assert.Equal(-1, ADHelper.GetPasswordExpirationDaysLeft(DateTime.UtcNow.AddHours(-36)));
            Assert.Equal(0, ADHelper.GetPasswordExpirationDaysLeft(DateTime.UtcNow.AddHours(23)));
        }

        [Fact]
        public void MembershipProviderTypeFollowsTheLoginName()
        {
            // Each call sets up a fresh request and puts either the given login as the current
            // user or no user at all. None of these cases returns a MembershipUser.
            Func<string, AccountManager.MembershipProviderType> typeOf = login =>
            {
                RuleTests.SetRequest("http://library-test.local/default.aspx", "");
                HttpContext.Current.User = login == null ? null : new GenericPrincipal(new GenericIdentity(login), null);
                MembershipUser user;
                AccountManager.MembershipProviderType type = AccountManager.GetMembershipProviderType(out user);
                Assert.Null(user);
                return type;
            };
            Assert.Equal(AccountManager.MembershipProviderType.Windows, typeOf(@"EXAMPLE\alice"));
            // The display name is the part of the Windows login after the backslash.
            Assert.Equal("alice", AccountManager.GetUserLoginDisplayName());
            // A forms name needs three '|' parts before a provider is looked up (Mono's Membership
            // cannot be read outside the site, so the provider branches are not reached here).
            Assert.Equal(AccountManager.MembershipProviderType.Others, typeOf("i:0#.f|formsuser"));
            // With no user, the type is Others and the display name is empty.
            Assert.Equal(AccountManager.MembershipProviderType.Others, typeOf(null));
            Assert.Equal("", AccountManager.GetUserLoginDisplayName());
        }
    }
}
