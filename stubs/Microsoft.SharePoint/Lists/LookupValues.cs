// Stand-in for SharePoint's server object model: like SharePoint, an item keeps only the ids of a
// lookup value; the texts come from the lookup list's shown field (items that are gone drop out).
using System;

namespace Microsoft.SharePoint
{
    public partial class SPListItem
    {
        private object WithLookupTexts(SPField field, object value)
        {
            SPFieldLookup lookup = field as SPFieldLookup;
            Guid listId;
            if (lookup == null || !(value is string) || !Guid.TryParse(lookup.LookupList, out listId))
            {
                return value;
            }
            SPList list = Web.Site.OpenWeb(lookup.LookupWebId).Lists[listId];
            SPField shown = list.Fields.GetFieldByInternalName(lookup.LookupField);
            SPFieldLookupValueCollection values = new SPFieldLookupValueCollection();
            SPListItemCollection items = list.Items;
            foreach (SPFieldLookupValue chosen in new SPFieldLookupValueCollection((string)value))
            {
                foreach (SPListItem item in items)
                {
                    if (chosen.LookupId == item.ID)
                    {
                        values.Add(new SPFieldLookupValue(item.ID, shown.GetFieldValueAsText(item[shown.Id])));
                    }
                }
            }
            return values.Count == 0 ? null : values.ToString();
        }
    }
}
