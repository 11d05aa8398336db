// Stand-in for SharePoint's server object model: evaluates the <Where> of an SPQuery's CAML
// against one list item (And, Or, Eq, Neq, Lt, Gt, Leq, Geq, Contains, BeginsWith, IsNull,
// IsNotNull; FieldRef by internal name, LookupId='TRUE' compares lookup ids).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Microsoft.SharePoint
{
    internal static partial class CamlWhere
    {
        /// <summary>The Where element of the query text, or null when it has none.</summary>
        internal static XmlElement Parse(string query)
        {
            // Elements that SharePoint's CAML also evaluates, such as DateRangesOverlap and
            // Membership, are not handled and make Holds throw an SPException.
            if (string.IsNullOrEmpty(query) || query.Trim().Length == 0)
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Root>" + query + "</Root>");
            XmlNodeList wheres = doc.GetElementsByTagName("Where");
            return wheres.Count == 0 ? null : (XmlElement)wheres[0];
        }

        internal static bool Matches(XmlElement where, SPListItem item)
        {
            foreach (XmlNode child in where.ChildNodes)
            {
                if (child is XmlElement)
                {
                    return Evaluate((XmlElement)child, item);
                }
            }
            return true;
        }

        private static bool Evaluate(XmlElement element, SPListItem item)
        {
            if (element.Name == "And" || element.Name == "Or")
            {
                bool isAnd = element.Name == "And";
                foreach (XmlNode child in element.ChildNodes)
                {
                    if (child is XmlElement && Evaluate((XmlElement)child, item) != isAnd)
                    {
                        return !isAnd;
                    }
                }
                return isAnd;
            }

            XmlElement fieldRef = element["FieldRef"];
            if (fieldRef == null)
            {
                throw new SPException("One or more field types are not installed properly. Go to the list settings page to delete these fields.");
            }
            SPField field;
            try
            {
                field = item.Fields.GetFieldByInternalName(fieldRef.GetAttribute("Name"));
            }
            catch (ArgumentException)
            {
                throw new SPException("One or more field types are not installed properly. Go to the list settings page to delete these fields.");
            }
            bool byId = string.Equals(fieldRef.GetAttribute("LookupId"), "TRUE", StringComparison.OrdinalIgnoreCase);
            List<object> values = ValuesOf(item, field, byId);

            switch (element.Name)
            {
                case "IsNull":
                    return values.Count == 0;
                case "IsNotNull":
                    return values.Count > 0;
            }

            XmlElement valueElement = element["Value"];
            string text = valueElement == null ? "" : valueElement.InnerText;
            string type = byId ? "Integer" : (valueElement == null ? "Text" : valueElement.GetAttribute("Type"));
            if (element.Name == "Neq")
            {
                return !AnyMatches("Eq", values, text, type);
            }
            if (element.Name == "Eq" && text.Length == 0 && values.Count == 0)
            {
                return true;
            }
            return AnyMatches(element.Name, values, text, type);
        }

        private static bool AnyMatches(string op, List<object> values, string text, string type)
        {
            foreach (object value in values)
            {
                if (Holds(op, value, text, type))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The item's values of the field: one per lookup or choice entry, none when empty.</summary>
        private static List<object> ValuesOf(SPListItem item, SPField field, bool byId)
        {
            List<object> values = new List<object>();
            object raw = item.GetValue(field);
            if (raw == null || (raw is string && ((string)raw).Length == 0))
            {
                return values;
            }
            if (field is SPFieldLookup)
            {
                foreach (SPFieldLookupValue lookupValue in new SPFieldLookupValueCollection(raw.ToString()))
                {
                    values.Add(byId ? (object)lookupValue.LookupId : lookupValue.LookupValue);
                }
            }
            else if (field is SPFieldMultiChoice)
            {
                SPFieldMultiChoiceValue choices = new SPFieldMultiChoiceValue(raw.ToString());
                for (int i = 0; i < choices.Count; i++)
                {
                    values.Add(choices[i]);
                }
            }
            else
            {
                values.Add(raw);
            }
            return values;
        }

        private static bool Holds(string op, object value, string text, string type)
        {
            string valueText = Convert.ToString(value, CultureInfo.InvariantCulture);
            switch (op)
            {
                case "Contains":
                    return valueText.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
                case "BeginsWith":
                    return valueText.StartsWith(text, StringComparison.CurrentCultureIgnoreCase);
                case "Eq":
                case "Lt":
                case "Gt":
                case "Leq":
                case "Geq":
                    break;
                default:
                    throw new SPException("The CAML element " + op + " is not supported.");
            }
            int? order = Compare(value, valueText, text, type);
            if (order == null)
            {
                return false;
            }
            switch (op)
            {
                case "Eq":
                    return order == 0;
                case "Lt":
                    return order < 0;
                case "Gt":
                    return order > 0;
                case "Leq":
                    return order <= 0;
                default:
                    return order >= 0;
            }
        }

        /// <summary>Compares as the Value's Type says: numbers, dates, booleans, else text without case; null when not comparable.</summary>
        private static int? Compare(object value, string valueText, string text, string type)
        {
            switch (type)
            {
                case "Integer":
                case "Counter":
                case "Number":
                case "Currency":
                    double a, b;
                    if (double.TryParse(valueText, NumberStyles.Float, CultureInfo.InvariantCulture, out a)
                        && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out b))
                    {
                        return a.CompareTo(b);
                    }
                    return null;
                // Dates are compared with their time of day here whatever the Value says, whereas
                // SharePoint compares only the date part unless the Value carries
                // IncludeTimeValue='TRUE'.
                case "DateTime":
                    DateTime d;
                    if (value is DateTime && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out d))
                    {
                        return ((DateTime)value).CompareTo(d);
                    }
                    return null;
                case "Boolean":
                    bool flag = value is bool ? (bool)value : valueText == "1";
                    bool wanted = text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                    return flag == wanted ? 0 : 1;
                default:
                    return string.Compare(valueText, text, StringComparison.CurrentCultureIgnoreCase);
            }
        }
    }
}
