using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;


namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// The picker dialog used to select lookup items.
    /// </summary>
    public class CommonLookupPickerDialog : PickerDialog
    {
        #region member data
        private CommonLookupPickerData _pickerData = null;
        #endregion

        /// <summary>
        /// Initializes a new instance of the PickerDialog class with a CommonLookupQueryControl instance,
        /// a TableResultControl instance and a CommonLookupEntityEditor instance.
        /// </summary>
        public CommonLookupPickerDialog()
            : base(new CommonLookupQueryControl(), new TableResultControl(), new CommonLookupEntityEditor())
        {

        }

        /// <summary>
        /// Add the field internal name to the list of related fields to the current list to the search column names.
        /// </summary>
        /// <param name="searchColumns">the search column names</param>
        /// <param name="list">the list that contains the field internal name</param>
        /// <param name="fieldInternalName">the field internal name to be added</param>
        private void AddSearchColumn(ArrayList searchColumns, SPList list, string fieldInternalName)
        {
            SPField field = Utility.GetFieldByInternalName(list.Fields, fieldInternalName);
            if (field != null && SearchQueryBuilder.IsFieldSupportSearch(field))
            {
                // Entries are keyed by display title, so two fields with the same title give only
                // one search column.
                if (!searchColumns.Contains(field.Title))
                {
                    searchColumns.Add(field.Title);
                }
            }
        }

        /// <summary>
        /// Build items used to retrieve search columns which is related to the current list.
        /// </summary>
        /// <param name="searchColumns">the search column names</param>
        /// <param name="list">the list that contains the search columns</param>
        private void BuildSearchColumns(ArrayList searchColumns, SPList list)
        {
            // The collection belongs to the query control and is refilled here, so it is emptied
            // first to avoid stale or repeated columns.
            searchColumns.Clear();
            List<string> showFields = PickerData.ShowFields;

            // The lookup's own field goes first, then one title column (Title, else LinkTitle,
            // else LinkTitleNoMenu), then the remaining shown fields in their order. Entries
            // already added are skipped, so this order decides which columns lead the search list.
            if(showFields.Contains(PickerData.FieldName))
                AddSearchColumn(searchColumns, list, PickerData.FieldName);

            if (showFields.Contains("Title"))
                AddSearchColumn(searchColumns, list, "Title");
            else if (showFields.Contains("LinkTitle"))
                AddSearchColumn(searchColumns, list, "LinkTitle");
            else if (showFields.Contains("LinkTitleNoMenu"))
                AddSearchColumn(searchColumns, list, "LinkTitleNoMenu");

            for (int i = 0; i < showFields.Count; i++)
            {
                AddSearchColumn(searchColumns, list, showFields[i]);
            }
        }

        /// <summary>
        /// Get the field value by the field internal or display name.
        /// </summary>
        /// <param name="item">The SPListItem object that contains the specified field</param>
        /// <param name="fieldName">The internal name or display name of the field</param>
        internal static string GetFieldValue(SPListItem item, string fieldName)
        {
            string value = "";
            // A missing field or an empty value yields an empty string, never null.
            if (!item.Fields.ContainsField(fieldName) || item[fieldName] == null)
            {
                return value;
            }

            value = item[fieldName].ToString();
            SPFieldType type = item.Fields.GetField(fieldName).Type;

            if (type == SPFieldType.Lookup)
            {
                // Lookup values are stored as "id;#text"; for example "3;#Sales" yields "Sales".
                return new SPFieldLookupValue(value).LookupValue;
            }
            else if (type == SPFieldType.Calculated)
            {
                // A calculated value is stored as "type;#value" text, read here as choice parts;
                // for example "float;#12.5" yields "12.5".
                SPFieldMultiChoiceValue multiValue = new SPFieldMultiChoiceValue(value);
                return multiValue[1];
            }
            else if (type == SPFieldType.User)
            {
                // The stored "id;#name" user value is resolved against the item's web to the
                // user's display name.
                return new SPFieldUserValue(item.Web, value).User.Name;
            }
            return value;
        }

        /// <summary>
        /// Initialize the PickerDiaolog with the related list, field ,query control and result control.
        /// </summary>
        /// <param name="web">The SharePoint site that the list selected on.</param>
        /// <param name="list">The SharePoint list that the field selected on.</param>
        /// <param name="field">The SharePoint field that contains the mapped id.</param>
        /// <param name="param">The parameters to create the CommonLookupFieldInfo.</param>
        private bool InitializePickerDialog(SPWeb web, SPList list, SPField field, object param)
        {
            // These casts hold because the constructor always passes these control types to the
            // base class.
            TableResultControl resultControl = (TableResultControl)ResultControl;
            CommonLookupQueryControl queryControl = (CommonLookupQueryControl)QueryControl;

            ArrayList columnDisplayNames = resultControl.ColumnDisplayNames;
            ArrayList columnNames = resultControl.ColumnNames;
            // Both lists are refilled in step and must stay parallel: index i of each describes
            // the same field.
            columnDisplayNames.Clear();
            columnNames.Clear();

            // Fill the Column Display Names and Column Internal Names.
            for (int i = 0; i < PickerData.ShowFields.Count; i++)
            {
                string fieldInternalName = PickerData.ShowFields[i];
                SPField f = Utility.GetFieldByInternalName(list.Fields, fieldInternalName);
                // Shown fields not found in the list are skipped, so these lists can be shorter
                // than ShowFields.
                if (f != null)
                {
                    columnDisplayNames.Add(f.Title);
                    columnNames.Add(f.InternalName);
                }
            }

            // Fill the Search Column Names.
            BuildSearchColumns(queryControl.SearchColumnNames, list);

            // Always true; the value only satisfies the callback signature.
            return true;
        }

        /// <summary>
        /// Override OnInit method. In this method, we initialize the result control and query control
        /// and set the column widths of the result control.
        /// </summary>
        /// <param name="e">Event arguments of this init event</param>
        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            TryCatch.Run(
                delegate
                {
                    CommonLookupField.OpenLookupWebWithParams<bool>(PickerData, InitializePickerDialog, null);

                    ArrayList columnWidths = ((TableResultControl)ResultControl).ColumnWidths;
                    columnWidths.Clear();

                    string columnWidth = "";
                    // One empty width is added per shown field.
                    for (int i = 0; i < PickerData.ShowFields.Count; i++)
                    {
                        columnWidths.Add(columnWidth);
                    }
                }
            );
        }

        /// <summary>
        /// Get CommonLookupPickerData parse CustomProperty.
        /// </summary>
        internal CommonLookupPickerData PickerData
        {
            get
            {
                if (_pickerData == null)
                {
                    // Parsed once from CustomProperty and then reused for the rest of this
                    // instance's life.
                    _pickerData = CommonLookupEntityEditor.GetCustomProperty(CustomProperty);
                }
                return _pickerData;
            }
        }
    }
    
}
