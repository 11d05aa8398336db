using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;


namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// Static helpers for list fields: finding, creating and deleting companion fields, and turning
    /// raw control values into values a list view can show.
    /// </summary>
    public static class FieldUtility
    {
        public const string FIELDNAME_Attachments = "Attachments";
        public const string FIELDNAME_Author = "Author";
        public const string FIELDNAME_ContentTypeId = "ContentTypeId";
        public const string FIELDNAME_ContentTypeName = "ContentType";
        public const string FIELDNAME_Editor = "Editor";
        public const string FIELDNAME_ID = "ID";
        public const string FIELDNAME_LinkTitle = "LinkTitle";
        public const string FIELDNAME_LinkTitleNoMenu = "LinkTitleNoMenu";
        public const string FIELDNAME_Title = "Title";

        /// <summary>
        /// Fixed id of the content type field, so callers can match it by id rather than by a
        /// display name that varies with language.
        /// </summary>
        public static readonly Guid FieldID_contentType = new Guid("{c042a256-787d-4a6f-8a8a-cf6ab767f12d}");

        /// <summary>
        /// Callback that lets a caller set extra attributes on a new companion field before it is
        /// saved.
        /// </summary>
        public delegate void FieldHandler(SPField field);

        /// <summary>
        /// Add a custom field that is tagged with specific properties for locating it.
        /// </summary>
        public static bool AddCustomRelatedField(SPField fieldOwner, SPList list, string attributeOwnerFieldName, SPFieldType fieldType, string fieldNameSuffix, FieldHandler fnAddRelatedFieldAttributes)
        {
            // Returns false when the list is null or the owner already has a companion field, so
            // repeated calls never add a duplicate.
            bool bSuccess = false;

            if (list == null || GetCustomRelatedField(fieldOwner, list, attributeOwnerFieldName) != null)
            {
                return bSuccess;
            }

            // The title is the owner's title plus the suffix; the returned static name can differ
            // from that title, so the field is then looked up by it.
            string staticName = list.Fields.Add(fieldOwner.Title + fieldNameSuffix, fieldType, false);
            SPField customRelatedField = Utility.GetFieldByInternalName(list.Fields, staticName);

            // The owner's internal name goes into the named attribute, which is how
            // GetCustomRelatedField finds this field later.
            CommonFieldHelper.SetFieldAttributeValue(customRelatedField, attributeOwnerFieldName, fieldOwner.InternalName);
            if (fnAddRelatedFieldAttributes != null)
            {
               fnAddRelatedFieldAttributes(customRelatedField);
            }
            // A single Update saves the owner attribute and any attributes set by the callback
            // together.
            customRelatedField.Update();
            return true;
        }
        
        /// <summary>
        /// Add a field that is the related twin field (calculatd, title field) of an AIC type field.
        /// </summary>
        public static SPField AddRelatedField(SPField owner, string titleSuffix, SPFieldType fieldType)
        {
            // Reuses an existing companion field, so calling this again never adds a second one.
            SPField relatedField = GetRelatedField(owner);

            if (relatedField == null)
            {
                SPList list = owner.ParentList;
                string staticName = list.Fields.Add(owner.Title + titleSuffix, fieldType, false);
                relatedField = Utility.GetFieldByInternalName(list.Fields, staticName);

                // Only the owner's in-memory RelatedField is set here; the caller has to update
                // the owner for the link to persist.
                owner.RelatedField = relatedField.InternalName;
            }

            return relatedField;
        }

        public static void DeleteCustomRelatedField(SPField fieldOwner, SPList list, string attributeOwnerFieldName)
        {
            SPField relatedField = GetCustomRelatedField(fieldOwner, list, attributeOwnerFieldName);
            if (relatedField != null)
            {
                // The field is made visible before it is deleted, and the change is saved first.
                if (relatedField.Hidden)
                {
                    relatedField.Hidden = false;
                    if (relatedField is SPFieldCalculated)   // Calculated fields don't allow deleting unless they no longer reference anything.
                    {
                        ((SPFieldCalculated)relatedField).Formula = "=1";
                    }
                    relatedField.Update();
                }

                relatedField.Delete();
            }
        }

        /// <summary>
        /// Removes the field named by the owner's RelatedField, if it exists, after making it
        /// visible.
        /// </summary>
        public static void DeleteRelatedField(SPField owner)
        {
            SPField relatedField = GetRelatedField(owner);

            if (relatedField != null)
            {
                if (relatedField.Hidden)
                {
                    relatedField.Hidden = false;
                    relatedField.Update();
                }

                relatedField.Delete();
            }
        }

        /// <summary>
        /// Make it "View" ready
        /// </summary>
        public static object FixFieldControlValue(SPField field, object valueFieldControl, bool refreshLookupValue)
        {
            // Null input is returned as is, and field types other than lookup and multi-choice
            // pass through unchanged.
            var value = valueFieldControl;

            if (valueFieldControl != null)
            {
                if (field is SPFieldLookup)
                {
                    if (((SPFieldLookup)field).AllowMultipleValues)
                    {
                        // Checked by type name, so no reference to the taxonomy assembly is
                        // needed; the validated string is then parsed below like any other lookup
                        // string.
                        if (valueFieldControl.GetType().Name == "TaxonomyFieldValueCollection")
                        {
                           valueFieldControl = field.GetValidatedString(valueFieldControl);
                        }

                        if (valueFieldControl is string) // to avoid issue in SPUtility.CreateItemsFromDataArray()
                        {
                            SPFieldLookupValueCollection valueLookups = null;
                            // A string that cannot be parsed is dropped silently, and the original
                            // value is returned instead.
                            TryCatch.RunWithoutException(delegate()
                            {
                                valueLookups = new SPFieldLookupValueCollection((string)valueFieldControl);
                            });
                            if (valueLookups != null)
                            {
                                value = valueLookups;
                            }
                        }
                    }
                    else
                    {
                        SPFieldLookupValue valueLookup = null;
                        if (value != null)
                        {
                            string strVal = value.ToString();

                            // if field is lookup, the value could also be taxonomy field
                            if (value.GetType().Name.Equals("TaxonomyFieldValue", StringComparison.InvariantCultureIgnoreCase))
                            {
                               // A single taxonomy value is turned into its validated string so
                               // that SPFieldLookupValue can parse it.
                               strVal = field.GetValidatedString(value);
                            } 
                            
                            if (!string.IsNullOrEmpty(strVal))
                            {
                                // A string that does not parse leaves valueLookup null, so the
                                // value becomes null.
                                TryCatch.RunWithoutException(delegate()
                                {
                                    valueLookup = new SPFieldLookupValue(strVal);
                                });
                           }
                        }

                        // Only a value with an id but no text, such as "5;#", is refilled from the
                        // lookup list, and only when the caller asks for it.
                        if (refreshLookupValue && valueLookup != null && (valueLookup.LookupId > 0 && string.IsNullOrEmpty(valueLookup.LookupValue))
                        )
                        {
                            CommonLookupField.OpenLookupWeb((SPFieldLookup)field, delegate(SPWeb web, SPList list, SPField fieldTarget)
                            {
                                // Reads the lookup target column of item LookupId; when that
                                // column is null the value keeps its empty text.
                                object val = Utility.GetListItemById(list, valueLookup.LookupId)[fieldTarget.Id];
                                if (val != null)
                                {
                                    valueLookup = new SPFieldLookupValue(valueLookup.LookupId, val.ToString());
                                }
                            });
                        }
                        // For a single lookup the result is always an SPFieldLookupValue, or null
                        // when nothing could be parsed.
                        value = valueLookup;
                    }
                }
                else if (field is SPFieldMultiChoice)
                {
                    SPFieldMultiChoiceValue valueMulti = null;
                    TryCatch.RunWithoutException(delegate()
                    {
                        // A value that fails to parse makes the result null.
                        valueMulti = new SPFieldMultiChoiceValue(value.ToString());
                    });
                    value = valueMulti;
                }
            }

            return value;
        }
        

        /// <summary>
        /// Linear scan that returns the first field whose named attribute equals the owner's
        /// internal name, with a case-sensitive match.
        /// </summary>
        public static SPField GetCustomRelatedField(SPField fieldOwner, SPFieldCollection fields, string attributeOwnerFieldName)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                SPField field = fields[i];
                string relatedToFieldInternalName = CommonFieldHelper.GetFieldAttributeValue(field, attributeOwnerFieldName);
                if (!string.IsNullOrEmpty(relatedToFieldInternalName) && relatedToFieldInternalName.Equals(fieldOwner.InternalName))
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when the list is null.
        /// </summary>
        public static SPField GetCustomRelatedField(SPField fieldOwner, SPList list, string attributeOwnerFieldName)
        {
            SPField customRelatedField = null;

            if (list != null)
            {
                customRelatedField = GetCustomRelatedField(fieldOwner, list.Fields, attributeOwnerFieldName);
            }

            return customRelatedField;
        }

        /// <summary>
        /// Get field collection of a field based on its situation
        /// </summary>
        /// <param name="field"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public static SPFieldCollection GetFieldCollection(SPField field, HttpRequest request)
        {
            return GetFieldCollection(field, request, false);
        }

        /// <summary>
        /// Get field collection of a SPField based on its situation
        /// </summary>
        /// <param name="field">It could be null</param>
        /// <param name="request">It could be null</param>
        /// <param name="bAllowSiteColumns">It is used when "field" is null</param>
        /// <returns></returns>
        public static SPFieldCollection GetFieldCollection(SPField field, HttpRequest request, bool bAllowSiteColumns)
        {
            // Tried in order: the field's own list, the current context list, the content type
            // from the request, then the web's site columns when bAllowSiteColumns is set. Else
            // returns null.
            SPFieldCollection fields = null;

            if (field != null && field.ParentList != null)
            {
                return field.ParentList.Fields;
            }

            SPList list = SPContext.Current.List;
            if (list != null)
            {
                return list.Fields;
            }

            if (request == null)
            {
                return fields;
            }


            SPContentType contentType = Utility.GetCurrentContentType(request);
            if (contentType != null)
            {
                return contentType.Fields;
            }


            // Site columns are the last fallback, when bAllowSiteColumns allows them.
            return bAllowSiteColumns ? FieldUtility.GetWebSiteColumns(null) : fields;
        }

        /// <summary>
        /// Get field display including internal name, used typically for debugging.
        /// </summary>
        public static string GetFieldDisplayNameForUser(SPField field)
        {
            // AuthoringInfo is appended after a space only when it is not empty.
            string displayName = field.Title;

            if (!string.IsNullOrEmpty(field.AuthoringInfo))
            {
                displayName += " " + field.AuthoringInfo;
            }

            return displayName;
        }

        /// <summary>
        /// Get internal name from fieldEditor
        /// </summary>
        public static string GetFieldInternalName(BaseFieldControl fieldControl)
        {
            // Returns an empty string, never null, when there is no control or no field.
            string fieldName = "";

            if (fieldControl != null)
            {
                SPField field = fieldControl.Field;
                if (field != null)
                {
                    fieldName = field.InternalName;
                }
            }

            return fieldName;
        }

        /// <summary>
        /// Finds the list field whose RelatedField names this field, which is the reverse of
        /// GetRelatedField.
        /// </summary>
        public static SPField GetParentField(SPField fieldChild)
        {
            SPField fieldParent = null;

            if (fieldChild != null && fieldChild.ParentList != null)
            {
                SPFieldCollection fields = fieldChild.ParentList.Fields;

                try
                {
                    foreach (SPField field in fields)
                    {
                        if (field != null && fieldChild.InternalName.Equals(field.RelatedField))
                        {
                            return field;
                        }
                    }
                }
                catch
                {
                    // When the related field is a site column, the related field of its parent field points to the attached internal name, not site column, so it will cause error.  
                    //Such case should be rare, so don't spend effort on it.
                }
            }

            // Null when nothing matches or when reading the fields throws.
            return fieldParent;
        }

        public static SPField GetRelatedField(SPField field)
        {
            SPField relatedField = null;

            SPList spList = field.ParentList;
            if (!string.IsNullOrEmpty(field.RelatedField) && spList != null)
            {
                relatedField = Utility.GetFieldByInternalName(spList.Fields, field.RelatedField);
            }

            return relatedField;
        }


        /// <summary>
        /// Get the value embedded inside a hidden inline SPAN HTML tag, like below. Such tag is typically embedded inside CAML query
        /// for info such as Web which can not be sent as a parameter to CAML query/
        /// <span style="display:non">web=168B112B-3DF0-4DA8-9198-ADCECD701458</span>
        /// </summary>
        public static string GetValueFromCAMLHTML(object value, string key)
        {
            string result;
            GetValueFromCAMLHTML(value, key, out result);
            return result;
        }

        /// <summary>
        /// Get the value embedded inside a hidden inline SPAN HTML tag, like below. Such tag is typically embedded inside CAML query
        /// for info such as Web which can not be sent as a parameter to CAML query/
        /// <span style="display:non">web=168B112B-3DF0-4DA8-9198-ADCECD701458</span>
        /// </summary>
        public static bool GetValueFromCAMLHTML(object value, string key, out string result)
        {
            bool bGot = false;
            result = "";

            // A value that is not a string, or is empty, gives false with an empty result.
            string valueString = value as string;
            if (string.IsNullOrEmpty(valueString))
            {
                return bGot;
            }

            // The match needs single quotes and starts at the first character, e.g. "<span
            // style='display:none'>web=abc</span>" with key "web" gives "abc".
            string matchStart = string.Format("<span style='display:none'>{0}=", key);
            string matchEnd = "</span>";
            if (!valueString.StartsWith(matchStart))
            {
                return bGot;
            }

            int indexMatch = valueString.IndexOf(matchEnd);
            // When the closing tag is missing or comes before the value, the result stays empty
            // but true is still returned, because the prefix matched.
            if (matchStart.Length <= indexMatch)
            {
                result = valueString.Substring(matchStart.Length, indexMatch - matchStart.Length);
            }

            return true;
        }

        public static SPFieldCollection GetWebSiteColumns(SPWeb web)
        {
            // A null web falls back to the context web, and null is returned when there is no
            // context web either.
            if (web == null)
            {
                web = SPContext.Current.Web;
            }

            return (web == null)? null : web.AvailableFields;
        }

        public static bool HasPercentageFormat(SPField field)
        {
            bool fFormatAsPercentage = false;
            // Only number and calculated fields can show as a percentage; every other field gives
            // false.
            if (field is SPFieldNumber)
            {
                return ((SPFieldNumber)field).ShowAsPercentage;
            }

            if (field is SPFieldCalculated)
            {
                fFormatAsPercentage = ((SPFieldCalculated)field).ShowAsPercentage;
            }
            return fFormatAsPercentage;
        }

        public static bool IsTitleField(string fieldName)
        {
            // Case-insensitive match on "Title"; fieldName must not be null.
            if (fieldName.Equals(FieldUtility.FIELDNAME_Title, StringComparison.InvariantCultureIgnoreCase) || fieldName.Equals(FIELDNAME_Title, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            if (fieldName.Equals(FIELDNAME_Title, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sort field by display name, insert Title and Modified/Created field in proper place.
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="contextHttp"></param>
        public static ArrayList SortFields(SPFieldCollection fields, HttpContext context)
        {
            // The context web belongs to the request, so it is not disposed here.
            SPWeb contextWeb = SPControl.GetContextWeb(context);
            return UnsecuredLayoutsPageBase.SortFields(fields, contextWeb.Locale);

        }

    }
}
