/*
 * Drives the example's lookup list form over HTTP and checks the CAML that QueryBuilder and
 * SearchQueryBuilder produce. The web tests get pages through Site and read select names, option
 * values and link targets out of the returned HTML with regular expressions. They post back
 * through Submit or Site.Post and assert on the saved item's text or the returned schema. The unit
 * tests call NewList for a fresh list, then compare builder output directly, often after Flat
 * strips whitespace. Each test makes its own Site or list, so no state passes from one test to the
 * next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.SharePoint;
using RenlaLio.Layouts.RenlaLio;
using Xunit;

namespace RenlaLio.Tests
{
    /// <summary>
    /// The lookup field family on the example's list form (example/lookup), then the CAML rules of
    /// QueryBuilder and SearchQueryBuilder.
    /// </summary>
    public class LookupTests
    {
        /// <summary>
        /// Site-relative path of the form page; every web test starts by getting it.
        /// </summary>
        const string Form = "/lookup/ItemForm.aspx";

        /// <summary>
        /// Presses the button as a browser does: a multiple select sends only its chosen options, each
        /// under its name; names and values alternate, names by their last part.
        /// </summary>
        static Page Submit(Page page, string button, params string[] namesAndValues)
        {
            // The regex needs name to come before multiple inside the tag. These selects are
            // dropped from the page's own fields below, so only the options named in
            // namesAndValues are sent.
            var multiple = Regex.Matches(page.Html, "<select name=\"([^\"]*)\"[^>]*multiple").Cast<Match>().Select(m => m.Groups[1].Value);
            // Argument 2i is a name and 2i+1 its value, so ("title","A","Lookup","7") gives two
            // pairs; an odd trailing name is lost to the integer division. Page.Name turns each
            // short name into the full control name. The button is sent with the value "x" so the
            // server sees it as pressed.
            var values = Enumerable.Range(0, namesAndValues.Length / 2).Select(i => Pair(page.Name(namesAndValues[2 * i]), namesAndValues[2 * i + 1]))
                .Concat(new[] { Pair(page.Name(button), "x") }).ToList();
            // Keeps the page's other fields, such as hidden state, but drops multiple selects and
            // any field being overridden, then appends the overrides, so a key appears twice only
            // when a name is passed twice.
            var fields = page.Fields.Where(f => !multiple.Contains(f.Key) && !values.Any(v => v.Key == f.Key)).Concat(values);
            byte[] body = Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value))));
            // The form action is resolved against the page's URL, so a relative action posts back
            // to the right place.
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(page.Url), page.Action));
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            // GetResponse throws a WebException on an error status, so a server failure fails the
            // test here rather than at an assertion.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                // ResponseUri is the address after any redirect, so the returned Page carries the
                // URL where the post ended.
                return new Page(response.ResponseUri.AbsoluteUri, (int)response.StatusCode, reader.ReadToEnd());
            }
        }

        static KeyValuePair<string, string> Pair(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        /// <summary>
        /// The lazy match with Singleline stops at the first closing select after the named one.
        /// The option must have a numeric value and text equal to the given text once the spaces
        /// around it are trimmed; with no match the result is an empty string.
        /// </summary>
        static string OptionValue(Page page, string selectName, string text)
        {
            string select = Regex.Match(page.Html, "<select name=\"" + Regex.Escape(selectName) + "\".*?</select>", RegexOptions.Singleline).Value;
            return Regex.Match(select, "<option[^>]*value=\"(\\d+)\"[^>]*>\\s*" + Regex.Escape(text) + "\\s*<").Groups[1].Value;
        }

        /// <summary>
        /// Takes the first anchor whose text is exactly the given text and HTML-decodes its href,
        /// so an &amp;amp; in a query string becomes &amp;; the result is empty if no anchor
        /// matches.
        /// </summary>
        static string Link(Page page, string text)
        {
            return HttpUtility.HtmlDecode(Regex.Match(page.Html, "href=\"([^\"]*)\">" + Regex.Escape(text) + "<").Groups[1].Value);
        }

        [Fact]
        public void DropDownOffersTheLookupListWithItsEditLinkAndSavesTheChosenItem()
        {
            var site = new Site();
            Page form = site.Get(Form);
            // The form must register the City lookup for its edit link, with the list form URL and
            // a braced list GUID.
            Assert.Matches("Lookup_RegisterItemEditMode\\('City_Lookup','http://[^']*/_layouts/listform.aspx\\?PageType=6&ListId=\\{[0-9a-f-]+\\}', true\\)", form.Html);
            Assert.Contains("onchange=\"Lookup_UpdateEditLink(this);\"", form.Html);

            // The lookup is posted under its short name "Lookup", with Rome's item id read from
            // the City$Lookup select.
            Page saved = Submit(form, "save", "title", "By drop-down", "Lookup", OptionValue(form, "City$Lookup", "Rome"));
            Assert.Contains("By drop-down City: Rome Stops: Destination:", saved.Text);
        }

        [Fact]
        public void MultipleControlSavesSeveralItems()
        {
            var site = new Site();
            Page form = site.Get(Form);
            string name = form.Name("MultiLookupPicker");
            // Passing the same name twice sends two values under one key, as a browser does for
            // two chosen options.
            Page saved = Submit(form, "save", "title", "By multiple", name, OptionValue(form, name, "Berlin"), name, OptionValue(form, name, "Paris"));
            // City is not posted by this test, so it keeps what the page had selected, which the
            // saved text shows as Oslo.
            Assert.Contains("By multiple City: Oslo Stops: Berlin; Paris Destination:", saved.Text);
        }

        [Fact]
        public void PickerDialogFindsByPartOfTheTextAndTheEditorResolvesWhatIsTyped()
        {
            var site = new Site();
            Page form = site.Get(Form);
            // The Browse link on the form opens the picker dialog.
            Page dialog = site.Get(Link(form, "Browse"));
            Assert.Contains("<option value=\"Title\">Title</option>", dialog.Html);
            // "Yor" is only part of "New York", so a match shows the dialog searches by substring.
            Page found = site.Post(dialog, "queryButton", new Dictionary<string, string> { { "queryText", "Yor" } });
            Assert.Matches("<tr key=\"4\" title=\"New York\">\\s*<td>New York</td>", found.Html);
            // Exactly one result row must come back.
            Assert.Single(Regex.Matches(found.Html, "<tr key="));

            // The dialog's row puts its text into the editor; the server resolves it on save.
            Page saved = Submit(form, "save", "title", "By picker", "LookupWithPickerFld", "New York");
            Assert.Contains("By picker City: Oslo Stops: Destination: New York", saved.Text);

            // Typed text that starts an item's text resolves to it; text that matches none stays unresolved.
            saved = Submit(form, "save", "title", "By typing", "LookupWithPickerFld", "ber");
            Assert.Contains("By typing City: Oslo Stops: Destination: Berlin", saved.Text);
            // The posted text resolves to no item, so the save is refused with that text echoed
            // back.
            Page refused = Submit(form, "save", "LookupWithPickerFld", "Atlantis");
            Assert.Contains("No exact match was found: Atlantis", refused.Text);
            Assert.DoesNotContain("Saved item", refused.Text);
        }

        [Fact]
        public void RelationshipSettingsWriteTheLookupColumnsSchema()
        {
            var site = new Site();
            // The City link on the form leads to that column's settings page.
            Page edit = site.Get(Link(site.Get(Form), "City"));
            // Cascade makes the column a relationship whether or not its box is ticked (it is gone once set).
            Page saved = site.Post(edit, "ok", new Dictionary<string, string> { { "EnforceRI", "on" }, { "ChooseRelationshipDeleteBehavior", "Cascade" } });
            Assert.Contains("RelationshipDeleteBehavior=\"Cascade\"", saved.Text);
            Assert.Contains("Indexed=\"TRUE\"", saved.Text);
            Assert.Contains("IsRelationship=\"TRUE\"", saved.Text);

            // Without enforcement the chosen behaviour does not count.
            saved = site.Post(saved, "ok", new Dictionary<string, string> { { "EnforceRI", "" }, { "ChooseRelationshipDeleteBehavior", "Cascade" } });
            Assert.Contains("RelationshipDeleteBehavior=\"None\"", saved.Text);
        }

        [Fact]
        public void ColumnConversionRewritesTheColumnsTypeAndBack()
        {
            var site = new Site();
            Page page = site.Get(Link(site.Get(Form), "Convert a column"));
            // The column select's generated name is found through its first "(Select a column)"
            // option.
            string columns = Regex.Match(page.Html, "<select name=\"([^\"]*)\"[^>]*>\\s*<option[^>]*>\\(Select a column\\)").Groups[1].Value;
            // City must not appear anywhere on the page.
            Assert.DoesNotContain(">City<", page.Html);
            // The button is enabled once a column is picked.
            Assert.Matches("<input[^>]*BtnConvert\"[^>]*disabled", page.Html);
            // Posting with no button is a postback from the select alone, which is what enables
            // the button.
            Page picked = site.Post(page, null, new Dictionary<string, string> { { columns, "Home_x0020_town" } });
            Assert.DoesNotMatch("<input[^>]*BtnConvert\"[^>]*disabled", picked.Html);
            Page converted = site.Post(picked, "BtnConvert");
            // The conversion lands on a page that names the column by its internal name, where the
            // space is written as _x0020_.
            Assert.Contains("Field=Home_x0020_town", converted.Url);
            Assert.Contains("Field Type=\"CommonLookup\" DisplayName=\"Home town\"", converted.Text);

            // Converting again from the converted page switches the type back, and re-getting the
            // same URL shows the result.
            site.Post(converted, "BtnConvert");
            Assert.Contains("Field Type=\"Lookup\" DisplayName=\"Home town\"", site.Get(converted.Url).Text);
        }

        // CAML rules of QueryBuilder and SearchQueryBuilder, on lists of the stand-in farm.

        static SPList NewList()
        {
            // SPContext.Current needs a request, so one is set up for the site root with an empty
            // query string.
            RuleTests.SetRequest("http://localhost/", "");
            SPWeb web = SPContext.Current.Web;
            // A new GUID in the name keeps lists from different tests apart on the same web.
            // Lists.Add returns the new list's id, which indexes Lists.
            SPList list = web.Lists[web.Lists.Add("Query " + Guid.NewGuid().ToString("N"), "", SPListTemplateType.GenericList)];
            list.Fields.Add("Code", SPFieldType.Text, false);
            list.Fields.Add("Rank", SPFieldType.Number, false);
            // City looks up into the very list it belongs to; its LookupList is the list id in
            // braced ("B") form.
            SPFieldLookup city = new SPFieldLookup(list.Fields, "Lookup", "City");
            city.LookupList = list.ID.ToString("B");
            list.Fields.Add(city);
            return list;
        }

        /// <summary>
        /// Removes all whitespace, including the space after FieldRef and Value, which is why the
        /// expected strings read FieldRefName and ValueType.
        /// </summary>
        static string Flat(string caml)
        {
            return Regex.Replace(caml, "\\s+", "");
        }

        [Fact]
        public void OperandsNameTheOperatorFieldTypeAndValueAndLookupsCompareIds()
        {
            SPList list = NewList();
            SPField code = list.Fields["Code"];
            SPField city = list.Fields["City"];
            Assert.Equal("<Neq><FieldRef Name='Code'/><Value Type='Text'>A1</Value></Neq>", QueryBuilder.BuildQueryOperand(code, "A1", QueryBuilder.ArithmeticOperator.Neq));
            // An empty value still compares with Eq, but Contains on an empty value yields no
            // operand, and so does a null field.
            Assert.Equal("<Eq><FieldRef Name='Code'/><Value Type='Text'></Value></Eq>", QueryBuilder.BuildQueryOperand(code, "", QueryBuilder.ArithmeticOperator.Eq));
            Assert.Equal("", QueryBuilder.BuildQueryOperand(code, "", QueryBuilder.ArithmeticOperator.Contains));
            Assert.Equal("", QueryBuilder.BuildQueryOperand(null, "A1", QueryBuilder.ArithmeticOperator.Eq));

            // With the last argument true, a lookup compares by item id (LookupId='TRUE', Value
            // Type='Lookup') rather than by text.
            Assert.Equal("<Eq><FieldRefName='City'LookupId='TRUE'/><ValueType='Lookup'>7</Value></Eq>",
                Flat(QueryBuilder.BuildQueryOperand(city, new SPFieldLookupValue(7, "Rome"), QueryBuilder.ArithmeticOperator.Eq, true)));
            // Two lookup values give one Eq per id joined under Or; with false as the last
            // argument they are joined under And instead.
            Assert.Equal("<Or><Eq><FieldRefName='City'LookupId='TRUE'/><ValueType='Lookup'>7</Value></Eq><Eq><FieldRefName='City'LookupId='TRUE'/><ValueType='Lookup'>9</Value></Eq></Or>",
                Flat(QueryBuilder.BuildQueryOperand(city, new SPFieldLookupValueCollection("7;#Rome;#9;#Oslo"), QueryBuilder.ArithmeticOperator.Eq, true)));
            Assert.StartsWith("<And>", Flat(QueryBuilder.BuildQueryOperand(city, new SPFieldLookupValueCollection("7;#Rome;#9;#Oslo"), QueryBuilder.ArithmeticOperator.Eq, false)));
            // No value: Eq asks for an empty field, other operators for a filled one.
            Assert.Equal("<IsNull><FieldRefName='City'/></IsNull>", Flat(QueryBuilder.BuildQueryOperand(city, new SPFieldLookupValueCollection(), QueryBuilder.ArithmeticOperator.Eq, true)));
            // A null value with Neq asks for a filled field.
            Assert.Equal("<IsNotNull><FieldRefName='Code'/></IsNotNull>", Flat(QueryBuilder.BuildQueryOperand(code, null, QueryBuilder.ArithmeticOperator.Neq, true)));
            // The boolean true is written as 1 in a Number comparison.
            Assert.Equal("<Eq><FieldRef Name='Rank'/><Value Type='Number'>1</Value></Eq>", QueryBuilder.BuildQueryOperand(list.Fields["Rank"], true, QueryBuilder.ArithmeticOperator.Eq, true));

            // Values are XML text, numbers and dates in the invariant and ISO forms whatever the culture.
            Assert.Contains(">R&amp;D &lt;1&gt;<", QueryBuilder.BuildQueryOperand(code, "R&D <1>", QueryBuilder.ArithmeticOperator.Eq));
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so the invariant output "1.5" shows the culture
            // is ignored. The original culture is restored in finally, so later code on this
            // thread is unaffected even if an assertion throws.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Contains(">1.5<", QueryBuilder.BuildQueryOperand(list.Fields["Rank"], 1.5m, QueryBuilder.ArithmeticOperator.Eq, true));
                Assert.Contains(">2020-03-05T10:30:00<", QueryBuilder.BuildQueryOperand(code, new DateTime(2020, 3, 5, 10, 30, 0), QueryBuilder.ArithmeticOperator.Eq, true));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void OperandsJoinAsBalancedTreesAndMergeIntoTheQuerysWhere()
        {
            // Operands are paired and the pairs joined again: four operands give two inner And
            // nodes under one outer And.
            Assert.Equal("<And><And>ab</And><And>cd</And></And>", QueryBuilder.UnionOperands(new List<string> { "a", "b", "c", "d" }, "And"));
            // Empty and null operands are skipped. An odd one is left over and joined at the top:
            // a, b, c gives ((a b) c).
            Assert.Equal("<Or><Or>ab</Or>c</Or>", QueryBuilder.UnionOperands("Or", "a", "", "b", null, "c"));
            // A single operand comes back bare, and an empty list gives an empty string.
            Assert.Equal("a", QueryBuilder.UnionOperands("Or", "a"));
            Assert.Equal("", QueryBuilder.UnionOperands(new List<string>(), "And"));

            var query = new SPQuery();
            // A query with no Where gets the operand wrapped in one.
            QueryBuilder.AppendQueryOperandToQuery(query, "a", QueryBuilder.ArithmeticOperator.Or);
            Assert.Equal("<Where>a</Where>", query.Query);
            query.Query = "<Where>a</Where><OrderBy><FieldRef Name='ID'/></OrderBy>";
            // An existing Where is combined with the new operand under the given operator, and the
            // OrderBy after it is kept.
            QueryBuilder.AppendQueryOperandToQuery(query, "b", QueryBuilder.ArithmeticOperator.Or);
            Assert.Equal("<Where><Or>ab</Or></Where><OrderBy><FieldRef Name='ID'/></OrderBy>", query.Query);
            query.Query = "<OrderBy/>";
            // A query with only an OrderBy gets its Where placed in front of it.
            QueryBuilder.AppendQueryOperandToQuery(query, "c", QueryBuilder.ArithmeticOperator.And);
            Assert.Equal("<Where>c</Where><OrderBy/>", query.Query);
        }

        [Fact]
        public void SearchUsesContainsOrEqByTypeAndSpreadsSeveralWordsOverTwoColumns()
        {
            SPList list = NewList();
            // Splits columns on '|' into one criterion key and builds the Where content for that
            // single criterion.
            Func<string, string, string> search = (columns, text) => new SearchQueryBuilder(
                new Dictionary<List<string>, string> { { columns.Split('|').ToList(), text } }, list).BuildQueryWhereContent();

            // One column: the whole text, Contains for text, Eq for numbers; separators at the ends go.
            Assert.Equal("<Contains><FieldRef Name='Code'/><Value Type='Text'>New York</Value></Contains>", search("Code", " New York;"));
            Assert.Equal("<Eq><FieldRef Name='Rank'/><Value Type='Number'>3</Value></Eq>", search("Rank", "3"));
            // Text made only of separators gives no condition at all.
            Assert.Equal("", search("Code", " ,; "));
            // One word over two columns: either column.
            Assert.Equal("<Or><Contains><FieldRef Name='Title'/><Value Type='Text'>York</Value></Contains><Contains><FieldRef Name='Code'/><Value Type='Text'>York</Value></Contains></Or>",
                search("Title|Code", "York"));
            // Two words over two columns: every way of putting each word in one column, Or-ed.
            string twoWords = search("Title|Code", "New York");
            Assert.Equal(4, Regex.Matches(twoWords, "<And>").Count);
            Assert.Equal(3, Regex.Matches(twoWords, "<Or>").Count);
            Assert.Contains("<And><Contains><FieldRef Name='Title'/><Value Type='Text'>New</Value></Contains><Contains><FieldRef Name='Code'/><Value Type='Text'>York</Value></Contains></And>", twoWords);
            // A comma separates words just as a space does.
            Assert.Equal(twoWords, search("Title|Code", "New, York"));
            // More than three words: the three longest.
            string fourWords = search("Title|Code", "a bbb cc dddd");
            Assert.DoesNotContain(">a<", fourWords);
            Assert.Contains(">bbb<", fourWords);
            // Criteria for several columns must all hold.
            Assert.StartsWith("<And>", new SearchQueryBuilder(new Dictionary<List<string>, string>
            {
                { new List<string> { "Code" }, "x" }, { new List<string> { "Rank" }, "1" }
            }, list).BuildQueryWhereContent());

            Assert.True(SearchQueryBuilder.IsFieldSupportSearch(list.Fields["Code"]));
            // A lookup column is not searchable, and a number column stops being searchable once
            // it shows as a percentage.
            Assert.False(SearchQueryBuilder.IsFieldSupportSearch(list.Fields["City"]));
            ((SPFieldNumber)list.Fields["Rank"]).ShowAsPercentage = true;
            Assert.False(SearchQueryBuilder.IsFieldSupportSearch(list.Fields["Rank"]));
        }

        [Fact]
        public void ColumnHelpersReadValuesByEitherNameAndWriteStagedAttributesAndChoices()
        {
            SPList list = NewList();
            list.Fields.Add("Home town", SPFieldType.Text, false);
            SPListItem item = list.Items.Add();
            item["Home town"] = "Rome";
            item.Update();
            // The value is read by display name and equally by internal name, where the space is
            // written as _x0020_.
            Assert.Equal("Rome", CommonLookupPickerDialog.GetFieldValue(item, "Home town"));
            Assert.Equal("Rome", CommonLookupPickerDialog.GetFieldValue(item, "Home_x0020_town"));

            // A column not saved yet keeps its attributes for this request; one it has not set reads empty.
            var staged = new CommonFieldHelper(new SPFieldText(list.Fields, "Text", "Staged"));
            staged.SetFieldAttributeValue("MaxLength", 40);
            Assert.Equal("40", staged.GetFieldAttributeValue("MaxLength"));
            Assert.Equal("", staged.GetFieldAttributeValue("Format"));

            // Choices go into the saved schema, even when it has no CHOICES yet.
            var choices = new System.Collections.Specialized.StringCollection { "Red", "Blue" };
            // The Code column had no choices before; the new ones are written into its saved
            // schema.
            new CommonFieldHelper(list.Fields["Code"]).SetFieldChoicesValue(choices);
            Assert.Contains("<CHOICES><CHOICE>Red</CHOICE><CHOICE>Blue</CHOICE></CHOICES>", list.Fields["Code"].SchemaXml);
        }

        [Fact]
        public void PickerDataFilterAddsNotEqualConditionsOnlyForColumnsTheListHas()
        {
            SPList list = NewList();
            // Picker data for the list's web and list, keyed on the Title column.
            var data = new CommonLookupPickerData(list.ParentWeb.ID, list.ID.ToString(), "Title");
            // The list has no such column, so nothing is added and the filter query stays empty.
            data.AddFilterCondition_NotEqual("Missing", "x");
            Assert.True(string.IsNullOrEmpty(data.GetFilterQuery().Query));
            data.AddFilterCondition_NotEqual("Code", "A1");
            // XmlSerializer reads the config, which Mono's System.Web can't do for a made-up request.
            var request = System.Web.HttpContext.Current;
            // HttpContext.Current is cleared for the serialize round trip and put back afterwards.
            System.Web.HttpContext.Current = null;
            data = CommonLookupPickerData.Deserialize(data.Serialize());
            System.Web.HttpContext.Current = request;
            // The condition survives serialization and becomes a Where with a Neq on Code.
            Assert.Equal("<Where><Neq><FieldRef Name='Code'/><Value Type='Text'>A1</Value></Neq></Where>", data.GetFilterQuery().Query);
        }
    }
}
