/*
 * Holds the settings of a lookup picker (target web and list, field, view, folder, document view
 * mode, columns to show and not-equal filter pairs) and turns them into an SPQuery. The object
 * travels as XML text. Serialize and Deserialize run XmlSerializer over this type, so the public
 * properties and the lazily created lists carry the state. GetFilterQuery opens the lookup target
 * through CommonLookupField and passes BuildFilterQuery as the callback, together with a
 * FilterParam built from the view, folder and view mode. If nothing comes back, it returns an
 * empty query.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;
using System.IO;
using System.ComponentModel;
using System.Xml.Serialization;

namespace RenlaLio.Layouts.RenlaLio
{
    public class CommonLookupPickerData
    {
        private int _documentViewMode;
        private string _fieldName;
        /// <summary>
        /// Column names the picker shows; the list is created on the first read of ShowFields.
        /// </summary>
        private List<string> _fields;
        /// <summary>
        /// Parallel with the values list: name i pairs with value i, and BuildFilterQuery uses the
        /// pairs only when both lists exist and have the same count.
        /// </summary>
        private List<string> _filteredFieldNames_NotEquals;
        private List<string> _filteredFieldValues_NotEquals;
        private int _filterFolderId;
        /// <summary>
        /// List and web ids are kept as strings in braced "B" form, or as empty for no id; the
        /// ListId and WebId properties convert them to and from Guid.
        /// </summary>
        private string _listId;
        private string _viewId;
        private string _webId;

        /// <summary>
        /// Empty strings make the Guid properties read as Guid.Empty and keep the string properties
        /// non-null.
        /// </summary>
        public CommonLookupPickerData()
        {
            _listId = "";
            _webId = "";
            _fieldName = "";
            _viewId = "";
        }

        /// <summary>
        /// WebId goes through its setter, so Guid.Empty becomes an empty string, while listId is
        /// stored as given; it must be empty or parseable by the Guid constructor, or reading
        /// ListId throws.
        /// </summary>
        public CommonLookupPickerData(Guid webId, string listId, string fieldName)
        {
            this._listId = "";
            this._webId = "";
            this._fieldName = "";
            this._viewId = "";
            this.WebId= webId;
            this._listId = listId;
            this._fieldName = fieldName;
        }

        /// <summary>
        /// Appends to both lists together, which keeps their counts equal; going through the
        /// properties creates the lists on first use. Duplicate pairs are kept and add the same
        /// condition twice.
        /// </summary>
        public void AddFilterCondition_NotEqual(string fieldName, string fieldValue)
        {
            this.FieldNames_NotEquals.Add(fieldName);
            this.FieldValues_NotEquals.Add(fieldValue);
        }

        /// <summary>
        /// Starts from the query CommonLookupField builds for the lookup target and param, then
        /// ANDs one not-equal operand per pair. When both lists exist with equal counts, a null
        /// base query is replaced by a new one even if the lists are empty; otherwise the base
        /// query, possibly null, is returned as is. Example: names [Status, Type] with values
        /// [Closed, Draft] add Status ≠ Closed AND Type ≠ Draft.
        /// </summary>
        private SPQuery BuildFilterQuery(SPWeb web, SPList list, SPField fieldLookupTo, object param)
        {
            SPQuery query = CommonLookupField.GetFilterQueryStatic(web, list, fieldLookupTo, param);
            // Filtering Does NOT equal
            if ((this._filteredFieldNames_NotEquals != null) && (this._filteredFieldValues_NotEquals != null) && (this._filteredFieldNames_NotEquals.Count == this._filteredFieldValues_NotEquals.Count))
            {
                if (query == null)
                {
                    query = new SPQuery();
                }
                int i = 0;
                while (i < this._filteredFieldNames_NotEquals.Count)
                {
                    string internalName = this._filteredFieldNames_NotEquals[i];
                    string fieldVal = this._filteredFieldValues_NotEquals[i];
                    // A name the list does not contain gives no field and adds no condition.
                    SPField field = Utility.GetFieldByInternalName(list.Fields, internalName);
                    if (field != null)
                    {
                        // Each operand is joined onto what the query already holds with And, so
                        // the not-equal conditions narrow the base filter rather than widen it.
                        string operand = QueryBuilder.BuildQueryOperand(field, fieldVal, QueryBuilder.ArithmeticOperator.Neq);
                        QueryBuilder.AppendQueryOperandToQuery(query, operand, QueryBuilder.ArithmeticOperator.And);
                    }
                    i++;
                }
            }
            return query;
        }

        public static CommonLookupPickerData Deserialize(string data)
        {
            return (CommonLookupPickerData)CommonLookupPickerData.Deserialize(data, typeof(CommonLookupPickerData));
        }

        /// <summary>
        /// The text must be XML written for the same type; XmlSerializer throws
        /// InvalidOperationException on input it cannot read.
        /// </summary>
        public static object Deserialize(string data, Type type)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            StringReader reader = new StringReader(data);
            return serializer.Deserialize(reader);
        }

        /// <summary>
        /// Copies the view id, folder id and view mode into the parameter object handed to the
        /// callback; the int mode is cast to LookupDocumentViewMode without a range check.
        /// </summary>
        private CommonLookupField.FilterParam GetFilterParam()
        {
            CommonLookupField.FilterParam param = new CommonLookupField.FilterParam();
            param.ViewId = this.FilterViewId;
            param.DocumentViewMode = (LookupDocumentViewMode)this.DocumentViewMode;
            param.FolderId = this.FilterFolderId;
            return param;
        }

        internal SPQuery GetFilterQuery()
        {
            // WebId, ListId and FieldName select the lookup target, and BuildFilterQuery runs as
            // the callback with the FilterParam.
            SPQuery query = CommonLookupField.OpenLookupWebWithParams<SPQuery>(this.WebId, this.ListId, this.FieldName, new CommonLookupField.OpenLookupWebWithParamsDelegate<SPQuery>(this.BuildFilterQuery), this.GetFilterParam());
            // A null result still yields an empty query, so callers never receive null.
            if (query == null)
            {
                query = new SPQuery();
            }
            return query;
        }

        public string Serialize()
        {
            return CommonLookupPickerData.Serialize(this);
        }

        public static string Serialize(CommonLookupPickerData pickerData)
        {
            return CommonLookupPickerData.Serialize(pickerData, typeof(CommonLookupPickerData));
        }

        /// <summary>
        /// Serializes into memory, rewinds, copies the whole stream into a byte array and decodes
        /// it as UTF-8. The rewind matters because Read starts at the current position, which sits
        /// at the end after writing.
        /// </summary>
        public static string Serialize(object obj, Type type)
        {
            MemoryStream stream = new MemoryStream();
            XmlSerializer serializer = new XmlSerializer(type);
            serializer.Serialize(stream, obj);
            stream.Position = 0L;
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            stream.Close();
            return Encoding.UTF8.GetString(buffer);
        }

        // Properties
        public int DocumentViewMode
        {
            get
            {
                return this._documentViewMode;
            }
            set
            {
                this._documentViewMode = value;
            }
        }

        /// <summary>
        /// XmlSerializer omits the element when the value equals this default, so an empty name is
        /// not written.
        /// </summary>
        [DefaultValue("")]
        public string FieldName
        {
            get
            {
                return this._fieldName;
            }
            set
            {
                this._fieldName = value;
            }
        }

        /// <summary>
        /// Get-only with lazy creation, so callers and AddFilterCondition_NotEqual can add to it
        /// directly; XmlSerializer fills such collection properties by adding items.
        /// </summary>
        public List<string> FieldNames_NotEquals
        {
            get
            {
                if (this._filteredFieldNames_NotEquals == null)
                {
                    this._filteredFieldNames_NotEquals = new List<string>();
                }
                return this._filteredFieldNames_NotEquals;
            }
        }

        public List<string> FieldValues_NotEquals
        {
            get
            {
                if (this._filteredFieldValues_NotEquals == null)
                {
                    this._filteredFieldValues_NotEquals = new List<string>();
                }
                return this._filteredFieldValues_NotEquals;
            }
        }

        public int FilterFolderId
        {
            get
            {
                return this._filterFolderId;
            }
            set
            {
                this._filterFolderId = value;
            }
        }

        public string FilterViewId
        {
            get
            {
                return this._viewId;
            }
            set
            {
                this._viewId = value;
            }
        }

        /// <summary>
        /// Guid.Empty round-trips as an empty string and back to Guid.Empty; a non-empty string
        /// that is not a Guid makes the getter throw FormatException.
        /// </summary>
        public Guid ListId
        {
            get
            {
                if (!string.IsNullOrEmpty(this._listId))
                {
                    return new Guid(this._listId);
                }
                return Guid.Empty;
            }
            set
            {
                this._listId = value.Equals(Guid.Empty) ? "" : value.ToString("B");
            }
        }

        public List<string> ShowFields
        {
            get
            {
                if (this._fields == null)
                {
                    this._fields = new List<string>();
                }
                return this._fields;
            }
            set
            {
                this._fields = value;
            }
        }

        /// <summary>
        /// True whenever any view id string is set; whether it names an existing view is not
        /// checked here.
        /// </summary>
        public bool UseFilterByView
        {
            get
            {
                return !string.IsNullOrEmpty(this._viewId);
            }
        }

        public Guid WebId
        {
            get
            {
                if (!string.IsNullOrEmpty(this._webId))
                {
                    return new Guid(this._webId);
                }
                return Guid.Empty;
            }
            set
            {
                this._webId = value.Equals(Guid.Empty) ? "" : value.ToString("B");
            }
        }
    }
}
