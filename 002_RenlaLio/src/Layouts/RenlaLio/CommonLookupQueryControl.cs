/*
 * Backs a SharePoint picker dialog that searches a lookup list. IssueQuery passes the dialog's
 * search text and group name to GetListTable, which opens the lookup web through
 * CommonLookupField.OpenLookupWebWithParams and fills a DataTable from the matching list items.
 * That table becomes the dialog's Results. GetEntity then turns each row into a resolved
 * PickerEntity keyed by the item ID. All of these steps read the same PickerData, which is parsed
 * once from the dialog's custom property.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;

namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// It is usually multi-purpose. The type of usage needs to be assigned in custom property for lookup
    /// e.g. s4list=english;siteurl=slj;fieldname=Title
    /// e.g. s4list=SPWeb;showfields=AttachmentFileNames,file%7cFileRef;fieldname=file
    /// </summary>
    public class CommonLookupQueryControl : SimpleQueryControl
    {
        internal const string FIELD_ID = "ID";
        private CommonLookupPickerData _pickerData;
        internal CommonLookupPickerData PickerData
        {
            get
            {
                if (_pickerData == null)
                {
                    // Parsed on first access and cached for the rest of this control's life, so
                    // later reads don't parse the custom property again.
                    _pickerData = CommonLookupEntityEditor.GetCustomProperty(base.PickerDialog.CustomProperty);
                }

                return _pickerData;

            }
        }

        public override PickerEntity GetEntity(DataRow dr)
        {
            PickerEntity entity = new PickerEntity();
            TryCatch.Run(delegate()
            {
                string id = dr[FIELD_ID].ToString();
                // The display text and the description both come from the column named by
                // PickerData.FieldName.
                string titleOrChoiceString = dr[PickerData.FieldName].ToString();
                entity.Key = id;
                entity.DisplayText = titleOrChoiceString;
                entity.Description = titleOrChoiceString;
                entity.IsResolved = true;
            });

            return entity;
        }

        private DataTable GetListTable(string searchText, string groupName)
        {
            // The search text and group name travel as one KeyValuePair because the delegate takes
            // a single object parameter. The overload below unpacks it.
            return CommonLookupField.OpenLookupWebWithParams<DataTable>(PickerData, new CommonLookupField.OpenLookupWebWithParamsDelegate<DataTable>(GetListTable), new KeyValuePair<string, string>(searchText, groupName));
        }

        private DataTable GetListTable(SPWeb web, SPList list, SPField field, object param)
        {
            KeyValuePair<string, string> searchTextGroupName = (KeyValuePair<string, string>)param;
            string searchText = searchTextGroupName.Key;
            string groupName = searchTextGroupName.Value;

            DataTable table = new DataTable();

            for (int i = 0; i < PickerData.ShowFields.Count; i++)
            {
                var fieldShow = PickerData.ShowFields[i];
                table.Columns.Add(fieldShow);
            }

            // ID and the lookup target column are added only when the show fields don't already
            // include them, since DataTable rejects a duplicate column name.
            if (!table.Columns.Contains(FIELD_ID))
            {
                table.Columns.Add(FIELD_ID);
            }


            if (!table.Columns.Contains(field.InternalName))
            {
                table.Columns.Add(field.InternalName);
            }

            SPQuery query = PickerData.GetFilterQuery();

            // With empty search text, every item matched by the filter query is returned.
            // Otherwise a search on the groupName column is ANDed onto that filter. For example,
            // groupName "Title" with searchText "abc" narrows the query to items whose Title
            // matches "abc".
            if (!string.IsNullOrEmpty(searchText))
            {
                Dictionary<List<string>, string> dictSearch = new Dictionary<List<string>, string>();
                List<string> fieldsSearch = new List<string>();
                fieldsSearch.Add(groupName);
                dictSearch[fieldsSearch] = searchText;
                string querySearch = new SearchQueryBuilder(dictSearch, list).BuildQueryWhereContent();
                QueryBuilder.AppendQueryOperandToQuery(query, querySearch, QueryBuilder.ArithmeticOperator.And);
            }

            SPListItemCollection items = list.GetItems(query);
            foreach (SPListItem item in items)
            {
                DataRow dr = table.NewRow();
                dr[FIELD_ID] = item.ID.ToString();

                // This field lookup is the same for every item, so its result doesn't change from
                // row to row.
                SPField fieldTarget = Utility.GetFieldByInternalName(list.Fields, PickerData.FieldName);
                if (fieldTarget != null)
                {
                    dr[fieldTarget.InternalName] = Utility.GetItemValueAsText(item, fieldTarget);
                }

                for (int i = 0; i < PickerData.ShowFields.Count; i++)
                {
                    var fieldShow = PickerData.ShowFields[i];
                    // Show fields that the list lacks are skipped, so their cells stay empty in
                    // the row.
                    SPField fieldTemp = Utility.GetFieldByInternalName(list.Fields, fieldShow);
                    if (fieldTemp != null)
                    {
                        dr[fieldTemp.InternalName] = Utility.GetItemValueAsText(item, fieldTemp);
                    }
                }

                table.Rows.Add(dr);
            }

            return table;
        }

        protected override int IssueQuery(string search, string groupName, int pageIndex, int pageSize)
        {
            int count = 0;
            TryCatch.Run(delegate()
            {
                DataTable dt = GetListTable(search, groupName);
                base.PickerDialog.Results = dt;
                // The count covers every row produced, and the whole table is given to the dialog
                // as its results.
                count = (dt == null) ? 0 : dt.Rows.Count;
            });
            return count;
        }
    }
}
