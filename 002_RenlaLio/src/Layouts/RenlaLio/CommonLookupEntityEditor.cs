/*
 * Provides a SharePoint entity editor that resolves typed text to items of a lookup list. The web,
 * list, display field and filter come from CommonLookupPickerData, which is deserialized from
 * CustomProperty and written back by SetCustomProperty. Every lookup goes through
 * CommonLookupField.OpenLookupWebWithParams. That call receives a private callback, which queries
 * the list with the picker's filter query and turns matching items into PickerEntity objects
 * through GetEntity. ValidateEntity and ResolveErrorBySearch are the editor's entry points, and
 * both run their work inside TryCatch.Run.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.WebControls;
using RenlaLio.Layouts.RenlaLio;
using Microsoft.SharePoint;
using System.Globalization;

namespace RenlaLio.Layouts.RenlaLio
{
    public class CommonLookupEntityEditor : EntityEditorWithPicker
    {
        CommonLookupPickerData _pickerData = null;
        internal CommonLookupPickerData PickerData
        {
            get
            {
                // Deserialized on first access and reused for the rest of the control's life.
                if (_pickerData == null)
                {
                    _pickerData = CommonLookupEntityEditor.GetCustomProperty(this.CustomProperty);
                }
                return _pickerData;
            }
        }

        protected override int DefaultRows
        {
            get
            {
                // A multi-select editor gets a two-row box; a single-select editor keeps the base
                // default.
                return this.MultiSelect ? 2 : base.DefaultRows;
            }
        }

        protected override bool DefaultPlaceButtonsUnderEntityEditor
        {
            get
            {
                return false;
            }
        }

        internal static CommonLookupPickerData GetCustomProperty(string customProperty)
        {
            return CommonLookupPickerData.Deserialize(customProperty);
        }

        /// <summary>
        /// Builds a resolved entity whose Key is the item ID in invariant culture and whose
        /// Description joins ID and display value; for example, item 7 with value Red gives Key 7,
        /// DisplayText Red and Description 7.Red.
        /// </summary>
        private PickerEntity GetEntity(SPListItem item)
        {
            PickerEntity entity = new PickerEntity();
            String itemValue = CommonLookupPickerDialog.GetFieldValue(item, PickerData.FieldName);
            entity.DisplayText = itemValue;
            entity.Key = item.ID.ToString(CultureInfo.InvariantCulture);
            entity.Description = String.Format("{0}.{1}", item.ID, itemValue);
            entity.IsResolved = true;
            return entity;
        }

        public PickerEntity GetEntityById(Int32 id)
        {
            // Invariant culture keeps the ID string in the same format as the keys produced by
            // GetEntity.
            return GetEntityByValue("ID", id.ToString(CultureInfo.InvariantCulture));
        }

        internal PickerEntity GetEntityByValue(String fieldName, String value)
        {
            // Opens the configured web and list, then calls the private overload below with the
            // field named fieldName and with value as its parameter; it returns null when no item
            // matches.
            return CommonLookupField.OpenLookupWebWithParams<PickerEntity>(PickerData.WebId, PickerData.ListId, fieldName, GetEntityByValue, value);
        }

        private PickerEntity GetEntityByValue(SPWeb web, SPList list, SPField field, Object param)
        {
            PickerEntity val = null;
            String valueToFind = (String)param;
            // Starts from the picker's filter query and ANDs an equality condition on the field,
            // so only items the filter allows can match.
            SPQuery query = PickerData.GetFilterQuery();
            String operand = QueryBuilder.BuildQueryOperand(field, valueToFind, QueryBuilder.ArithmeticOperator.Eq);
            QueryBuilder.AppendQueryOperandToQuery(query, operand, QueryBuilder.ArithmeticOperator.And);
            SPListItem foundItem = null;
            SPListItemCollection foundItems = list.GetItems(query);
            // Each returned item is checked again: it counts only when its raw value, formatted as
            // a string, equals valueToFind exactly and case-sensitively. Null values are skipped,
            // and the first match wins.
            for (int i = 0; i < foundItems.Count; i++)
            {
                SPListItem candidate = foundItems[i];
                object objValue = candidate[field.Id];
                if( objValue != null )
                {
                    if (valueToFind.Equals(String.Format("{0}", objValue)))
                    {
                        foundItem = candidate;
                        break;
                    }
                }
            }
            if (foundItem != null)
            {
                val = GetEntity(foundItem);
            }
            return val;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Set after base initialization so the browse dialog is CommonLookupPickerDialog.
            this.PickerDialogType = typeof(CommonLookupPickerDialog);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Registers the editor's embedded client script on the page after the base prerender
            // work.
            this.Page.ClientScript.RegisterClientScriptResource(typeof(CommonLookupEntityEditor), "CysaRix.SharePoint.Common.Resources.lookupeditor.js");
        }

        protected override PickerEntity[] ResolveErrorBySearch(String unresolvedText)
        {
            // Stays null if the delegate never reaches its assignment; a null list from the lookup
            // becomes an empty array.
            PickerEntity[] result = null;
            TryCatch.Run(delegate
            {
                List<PickerEntity> results = CommonLookupField.OpenLookupWebWithParams<List<PickerEntity>>(PickerData, ResolveErrorBySearch, unresolvedText);
                result = null == results ? new PickerEntity[0] : results.ToArray();
            });
            return result;
        }

        private List<PickerEntity> ResolveErrorBySearch(SPWeb web, SPList list, SPField field, Object unresolvedText)
        {
            List<PickerEntity> matches = new List<PickerEntity>();
            SPQuery caml = PickerData.GetFilterQuery();
            // Limits the returned columns to ID and the display field.
            caml.ViewFields = String.Format("\r\n<FieldRef Name='{0}'/>\r\n<FieldRef Name='{1}'/>", "ID", PickerData.FieldName);
            SPListItemCollection items = list.GetItems(caml);
            SPField itemNameField = Utility.GetFieldByInternalName(list.Fields, PickerData.FieldName);
            // If the display field is missing from the list, no matches are returned. Otherwise
            // each filtered item whose display text starts with the typed text, ignoring case
            // under the current culture, becomes an entity; for example, re matches Red and
            // Regional but not Green.
            if (null != itemNameField)
            {
                foreach (SPListItem item in items)
                {
                    string itemName = Utility.GetItemValueAsText(item, itemNameField);
                    if (!String.IsNullOrEmpty(itemName))
                    {
                        if (itemName.StartsWith((String)unresolvedText, StringComparison.CurrentCultureIgnoreCase))
                        {
                            matches.Add(GetEntity(item));
                        }
                    }
                }
            }
            return matches;
        }

        internal void SetCustomProperty(CommonLookupPickerData pickerData)
        {
            this.CustomProperty = pickerData.Serialize();
        }

        public override PickerEntity ValidateEntity(PickerEntity needsValidation)
        {
            // Defaults to the input, so an entity that cannot be resolved comes back unchanged.
            PickerEntity entityResult = needsValidation;
            TryCatch.Run(delegate
                {
                    // Lookups run in this order: Key as ID, then DisplayText as the display field
                    // value, then DisplayText as ID, and the first hit replaces the input. For
                    // example, DisplayText 42 with a Key that matches nothing falls through to the
                    // display field and then to the item with ID 42.
                    if (!String.IsNullOrEmpty(needsValidation.DisplayText))
                    {
                        // try to find using the key
                        PickerEntity entity = GetEntityByValue("ID", needsValidation.Key);
                        if (null == entity)
                        {
                            // try to use inner field as the key
                            entity = GetEntityByValue(PickerData.FieldName, needsValidation.DisplayText);
                        }
                        if (null == entity)
                        {
                            // try to use key as the inner field value
                            entity = GetEntityByValue("ID", needsValidation.DisplayText);
                        }
                        if (null != entity)
                        {
                            entityResult = entity;
                        }
                    }
                });
            return entityResult;
        }

    }
}
