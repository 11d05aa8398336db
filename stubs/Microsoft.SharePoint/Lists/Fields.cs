// Stand-in for SharePoint's server object model: fields (columns), their schema XML and the field
// value types. A field keeps its whole definition in its SchemaXml; every property reads or writes
// an attribute of it, and custom properties live in its <Customization> element.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace Microsoft.SharePoint
{
    public enum SPFieldType
    {
        Invalid = 0, Integer = 1, Text = 2, Note = 3, DateTime = 4, Counter = 5, Choice = 6, Lookup = 7,
        Boolean = 8, Number = 9, Currency = 10, Computed = 12, MultiChoice = 15, Calculated = 17,
        Attachments = 19, User = 20, ContentTypeId = 25
    }

    public enum SPAddFieldOptions
    {
        Default = 0, AddToDefaultContentType = 1, AddToNoContentType = 2, AddToAllContentTypes = 4,
        AddFieldInternalNameHint = 8, AddFieldToDefaultView = 16, AddFieldCheckDisplayName = 32
    }

    public enum SPRelationshipDeleteBehavior
    {
        None = 0, Cascade = 1, Restrict = 2
    }

    public static partial class SPFieldIndexCollection
    {
        /// <summary>Most indexed columns a list may have.</summary>
        public static int Capacity
        {
            get { return 20; }
        }
    }

    public partial class SPField
    {
        private XmlElement _schema;
        private readonly SPFieldCollection _fields;

        /// <summary>A field object for the existing field fieldName of the collection.</summary>
        public SPField(SPFieldCollection fields, string fieldName)
        {
            _fields = fields;
            SchemaXml = fields.GetFieldByInternalName(fieldName).SchemaXml;
        }

        /// <summary>A new field, not yet in the collection until SPFieldCollection.Add(SPField).</summary>
        public SPField(SPFieldCollection fields, string typeName, string displayName)
        {
            _fields = fields;
            XmlDocument doc = new XmlDocument();
            _schema = doc.CreateElement("Field");
            doc.AppendChild(_schema);
            SetAttr("Type", typeName);
            SetAttr("DisplayName", displayName);
        }

        internal SPFieldCollection Collection
        {
            get { return _fields; }
        }

        public string SchemaXml
        {
            get { return _schema.OuterXml; }
            set
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(value);
                _schema = doc.DocumentElement;
            }
        }

        internal string Attr(string name)
        {
            return _schema.HasAttribute(name) ? _schema.GetAttribute(name) : null;
        }

        internal void SetAttr(string name, string value)
        {
            if (value == null)
            {
                _schema.RemoveAttribute(name);
            }
            else
            {
                _schema.SetAttribute(name, value);
            }
        }

        internal bool BoolAttr(string name)
        {
            return string.Equals(Attr(name), "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        internal void SetBoolAttr(string name, bool value)
        {
            SetAttr(name, value ? "TRUE" : "FALSE");
        }

        public Guid Id
        {
            get { return string.IsNullOrEmpty(Attr("ID")) ? Guid.Empty : new Guid(Attr("ID")); }
        }

        public string InternalName
        {
            get { return Attr("Name"); }
        }

        public string StaticName
        {
            get { return Attr("StaticName") ?? InternalName; }
        }

        public string Title
        {
            get { return Attr("DisplayName"); }
            set { SetAttr("DisplayName", value); }
        }

        public string TypeAsString
        {
            get { return Attr("Type"); }
        }

        /// <summary>The built-in type of the schema's Type; a custom type gives its base class's type.</summary>
        public SPFieldType Type
        {
            get
            {
                SPFieldType type;
                if (Enum.TryParse(TypeAsString, false, out type) && Enum.IsDefined(typeof(SPFieldType), type))
                {
                    return type;
                }
                return DefaultType;
            }
        }

        internal virtual SPFieldType DefaultType
        {
            get { return SPFieldType.Invalid; }
        }

        public SPList ParentList
        {
            get { return _fields == null ? null : _fields.List; }
        }

        public bool Hidden
        {
            get { return BoolAttr("Hidden"); }
            // A hidden field's value can always be changed here; SharePoint's Hidden setter throws
            // an SPException when the field's CanToggleHidden is false.
            set { SetBoolAttr("Hidden", value); }
        }

        public bool ReadOnlyField
        {
            get { return BoolAttr("ReadOnly"); }
        }

        public bool Required
        {
            get { return BoolAttr("Required"); }
            set { SetBoolAttr("Required", value); }
        }

        public bool Indexed
        {
            get { return BoolAttr("Indexed"); }
            set { SetBoolAttr("Indexed", value); }
        }

        public string RelatedField
        {
            get { return Attr("RelatedField"); }
            set { SetAttr("RelatedField", value); }
        }

        public string AuthoringInfo
        {
            get { return Attr("AuthoringInfo") ?? ""; }
        }

        private XmlElement PropertyElement(string propertyName, bool create)
        {
            XmlElement array = (XmlElement)_schema.SelectSingleNode("Customization/ArrayOfProperty");
            if (array == null)
            {
                if (!create)
                {
                    return null;
                }
                XmlElement customization = _schema.OwnerDocument.CreateElement("Customization");
                _schema.AppendChild(customization);
                array = _schema.OwnerDocument.CreateElement("ArrayOfProperty");
                customization.AppendChild(array);
            }
            foreach (XmlElement property in array.SelectNodes("Property"))
            {
                if (property.SelectSingleNode("Name").InnerText == propertyName)
                {
                    return property;
                }
            }
            if (!create)
            {
                return null;
            }
            XmlElement newProperty = _schema.OwnerDocument.CreateElement("Property");
            newProperty.AppendChild(_schema.OwnerDocument.CreateElement("Name")).InnerText = propertyName;
            newProperty.AppendChild(_schema.OwnerDocument.CreateElement("Value"));
            array.AppendChild(newProperty);
            return newProperty;
        }

        /// <summary>The property's text as stored, or null when the field has no such property.</summary>
        public object GetCustomProperty(string propertyName)
        {
            XmlElement property = PropertyElement(propertyName, false);
            return property == null ? null : property.SelectSingleNode("Value").InnerText;
        }

        public void SetCustomProperty(string propertyName, object propertyValue)
        {
            PropertyElement(propertyName, true).SelectSingleNode("Value").InnerText =
                Convert.ToString(propertyValue, CultureInfo.InvariantCulture);
        }

        public virtual string GetValidatedString(object value)
        {
            return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The value as SharePoint shows it: lookup and choice values without their ids and separators.</summary>
        public virtual string GetFieldValueAsText(object value)
        {
            if (value == null)
            {
                return "";
            }
            if (this is SPFieldLookup)
            {
                List<string> texts = new List<string>();
                foreach (SPFieldLookupValue lookupValue in new SPFieldLookupValueCollection(value.ToString()))
                {
                    texts.Add(lookupValue.LookupValue);
                }
                return string.Join("; ", texts.ToArray());
            }
            if (this is SPFieldMultiChoice || Type == SPFieldType.Calculated)
            {
                SPFieldMultiChoiceValue choices = new SPFieldMultiChoiceValue(value.ToString());
                if (Type == SPFieldType.Calculated && choices.Count == 2)
                {
                    return choices[1];
                }
                return choices.ToString().Trim(';', '#').Replace(";#", "; ");
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>Saves the schema (raising its Version) and calls OnUpdated.</summary>
        public virtual void Update()
        {
            // Update only raises Version and calls OnUpdated. A field made by the (fields,
            // fieldName) constructor holds its own copy of the schema, and nothing copies it back,
            // so the collection's field keeps its old schema. SharePoint's Update saves the
            // field's changes to the database, and they are seen from every field object.
            if (Id != Guid.Empty)
            {
                int version;
                int.TryParse(Attr("Version"), out version);
                SetAttr("Version", (version + 1).ToString(CultureInfo.InvariantCulture));
                OnUpdated();
            }
        }

        public virtual void OnAdded(SPAddFieldOptions op)
        {
        }

        public virtual void OnUpdated()
        {
        }

        public virtual void OnDeleting()
        {
        }

        public virtual void Delete()
        {
            if (Hidden)
            {
                throw new SPException("Cannot delete a hidden column.");
            }
            OnDeleting();
            _fields.Remove(this);
        }

        internal static SPField Create(SPFieldCollection fields, string schemaXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(schemaXml);
            string type = doc.DocumentElement.GetAttribute("Type");
            SPField field;
            // Only these type names get a subclass here; other types, such as DateTime or Boolean,
            // get a plain SPField, unlike SharePoint, which returns typed classes such as
            // SPFieldDateTime and SPFieldBoolean. User and UserMulti get SPFieldLookup rather than
            // SPFieldUser, and Choice gets SPFieldMultiChoice rather than SPFieldChoice.
            // SharePoint's SPFieldUser and SPFieldChoice derive from these classes, so checks such
            // as "is SPFieldLookup" give the same answer in both.
            switch (type)
            {
                case "Lookup":
                case "LookupMulti":
                case "User":
                case "UserMulti":
                    field = new SPFieldLookup(fields, type, "");
                    break;
                case "Text":
                    field = new SPFieldText(fields, type, "");
                    break;
                case "Number":
                    field = new SPFieldNumber(fields, type, "");
                    break;
                case "Calculated":
                    field = new SPFieldCalculated(fields, type, "");
                    break;
                case "Choice":
                case "MultiChoice":
                    field = new SPFieldMultiChoice(fields, type, "");
                    break;
                default:
                    field = new SPField(fields, type, "");
                    break;
            }
            field.SchemaXml = schemaXml;
            return field;
        }
    }

    public partial class SPFieldLookup : SPField
    {
        public SPFieldLookup(SPFieldCollection fields, string fieldName) : base(fields, fieldName)
        {
        }

        public SPFieldLookup(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName)
        {
        }

        internal override SPFieldType DefaultType
        {
            get { return SPFieldType.Lookup; }
        }

        public bool AllowMultipleValues
        {
            get { return BoolAttr("Mult"); }
            set { SetBoolAttr("Mult", value); }
        }

        public bool PrependId
        {
            get { return BoolAttr("PrependId"); }
            set { SetBoolAttr("PrependId", value); }
        }

        /// <summary>The id of the lookup list, as text.</summary>
        public string LookupList
        {
            get { return Attr("List"); }
            set { SetAttr("List", value); }
        }

        /// <summary>Internal name of the lookup list's shown field; Title unless set.</summary>
        public string LookupField
        {
            get { return Attr("ShowField") ?? "Title"; }
            set { SetAttr("ShowField", value); }
        }

        /// <summary>The web of the lookup list; the field's own web unless set.</summary>
        public Guid LookupWebId
        {
            get
            {
                if (!string.IsNullOrEmpty(Attr("WebId")))
                {
                    return new Guid(Attr("WebId"));
                }
                return Collection != null && Collection.Web != null ? Collection.Web.ID : Guid.Empty;
            }
            set { SetAttr("WebId", value.ToString("B")); }
        }

        public bool CountRelated
        {
            get { return BoolAttr("CountRelated"); }
            set { SetBoolAttr("CountRelated", value); }
        }

        public bool IsRelationship
        {
            get { return BoolAttr("IsRelationship"); }
            set { SetBoolAttr("IsRelationship", value); }
        }

        public SPRelationshipDeleteBehavior RelationshipDeleteBehavior
        {
            get
            {
                string value = Attr("RelationshipDeleteBehavior");
                return string.IsNullOrEmpty(value)
                    ? SPRelationshipDeleteBehavior.None
                    : (SPRelationshipDeleteBehavior)Enum.Parse(typeof(SPRelationshipDeleteBehavior), value);
            }
            set { SetAttr("RelationshipDeleteBehavior", value.ToString()); }
        }
    }

    public partial class SPFieldText : SPField
    {
        public SPFieldText(SPFieldCollection fields, string fieldName) : base(fields, fieldName)
        {
        }

        public SPFieldText(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName)
        {
        }

        internal override SPFieldType DefaultType
        {
            get { return SPFieldType.Text; }
        }

        public int MaxLength
        {
            get { return string.IsNullOrEmpty(Attr("MaxLength")) ? 255 : int.Parse(Attr("MaxLength"), CultureInfo.InvariantCulture); }
            set { SetAttr("MaxLength", value.ToString(CultureInfo.InvariantCulture)); }
        }
    }

    public partial class SPFieldNumber : SPField
    {
        public SPFieldNumber(SPFieldCollection fields, string fieldName) : base(fields, fieldName)
        {
        }

        public SPFieldNumber(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName)
        {
        }

        internal override SPFieldType DefaultType
        {
            get { return SPFieldType.Number; }
        }

        public bool ShowAsPercentage
        {
            get { return BoolAttr("Percentage"); }
            set { SetBoolAttr("Percentage", value); }
        }
    }

    public partial class SPFieldCalculated : SPField
    {
        public SPFieldCalculated(SPFieldCollection fields, string fieldName) : base(fields, fieldName)
        {
        }

        public SPFieldCalculated(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName)
        {
        }

        internal override SPFieldType DefaultType
        {
            get { return SPFieldType.Calculated; }
        }

        public bool ShowAsPercentage
        {
            get { return BoolAttr("Percentage"); }
            set { SetBoolAttr("Percentage", value); }
        }

        /// <summary>Kept in the schema's Formula element.</summary>
        public string Formula
        {
            get
            {
                XmlNode formula = SchemaElement.SelectSingleNode("Formula");
                return formula == null ? null : formula.InnerText;
            }
            set
            {
                XmlNode formula = SchemaElement.SelectSingleNode("Formula")
                    ?? SchemaElement.AppendChild(SchemaElement.OwnerDocument.CreateElement("Formula"));
                formula.InnerText = value;
            }
        }
    }

    public partial class SPFieldMultiChoice : SPField
    {
        public SPFieldMultiChoice(SPFieldCollection fields, string fieldName) : base(fields, fieldName)
        {
        }

        public SPFieldMultiChoice(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName)
        {
        }

        internal override SPFieldType DefaultType
        {
            get { return SPFieldType.MultiChoice; }
        }
    }

    public partial class SPField
    {
        internal XmlElement SchemaElement
        {
            get { return _schema; }
        }
    }

    /// <summary>
    /// The fields of a list, a content type or a web (site columns). The indexer by name finds a
    /// display name first, then an internal name.
    /// </summary>
    public partial class SPFieldCollection : IEnumerable
    {
        private readonly List<SPField> _fields = new List<SPField>();

        internal SPFieldCollection(SPList list, SPWeb web)
        {
            List = list;
            Web = web;
        }

        internal SPList List { get; private set; }

        private SPWeb _web;

        /// <summary>The web of the list, or of the site columns.</summary>
        internal SPWeb Web
        {
            get { return List != null ? List.ParentWeb : _web; }
            set { _web = value; }
        }

        public int Count
        {
            get { return _fields.Count; }
        }

        public SPField this[int index]
        {
            get { return _fields[index]; }
        }

        public SPField this[Guid id]
        {
            get
            {
                foreach (SPField field in _fields)
                {
                    if (field.Id == id)
                    {
                        return field;
                    }
                }
                throw new ArgumentException("Value does not fall within the expected range.");
            }
        }

        public SPField this[string displayName]
        {
            get
            {
                SPField found = Find(displayName, false);
                if (found == null)
                {
                    throw new ArgumentException("Field '" + displayName + "' does not exist.");
                }
                return found;
            }
        }

        private SPField Find(string name, bool internalOnly)
        {
            if (!internalOnly)
            {
                foreach (SPField field in _fields)
                {
                    if (field.Title == name)
                    {
                        return field;
                    }
                }
            }
            foreach (SPField field in _fields)
            {
                if (field.InternalName == name)
                {
                    return field;
                }
            }
            return null;
        }

        public bool ContainsField(string fieldName)
        {
            return Find(fieldName, false) != null;
        }

        /// <summary>The field of this display or internal name.</summary>
        public SPField GetField(string strName)
        {
            return this[strName];
        }

        public SPField GetFieldByInternalName(string strName)
        {
            SPField found = Find(strName, true);
            if (found == null)
            {
                throw new ArgumentException("Field '" + strName + "' does not exist.");
            }
            return found;
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPField>(_fields).GetEnumerator();
        }

        /// <summary>Adds a new field of a built-in type; returns its internal name made from the display name.</summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            SPField field = SPField.Create(this, "<Field Type='" + type + "'/>");
            field.Title = strDisplayName;
            field.Required = bRequired;
            return Add(field);
        }

        /// <summary>Adds a field made with a field constructor; gives it an id and an internal name.</summary>
        public string Add(SPField field)
        {
            if (Find(field.Title, false) != null)
            {
                throw new SPException("A duplicate field name \"" + field.Title + "\" was found.");
            }
            string name = EncodeName(field.Title);
            string unique = name;
            for (int i = 0; Find(unique, true) != null; i++)
            {
                unique = name + i.ToString(CultureInfo.InvariantCulture);
            }
            field.SetAttr("ID", Guid.NewGuid().ToString("B"));
            field.SetAttr("Name", unique);
            field.SetAttr("StaticName", unique);
            AddExisting(field);
            field.OnAdded(SPAddFieldOptions.Default);
            return unique;
        }

        internal void AddExisting(SPField field)
        {
            _fields.Add(field);
        }

        internal void Remove(SPField field)
        {
            _fields.Remove(field);
        }

        /// <summary>Internal names encode every character but letters and digits as _xHHHH_ and keep 32 characters.</summary>
        private static string EncodeName(string displayName)
        {
            StringBuilder name = new StringBuilder();
            foreach (char c in displayName)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))
                {
                    name.Append(c);
                }
                else
                {
                    name.AppendFormat("_x{0:x4}_", (int)c);
                }
            }
            return name.Length > 32 ? name.ToString(0, 32) : name.ToString();
        }
    }

    /// <summary>One lookup value, stored as "id;#text".</summary>
    public partial class SPFieldLookupValue
    {
        public SPFieldLookupValue()
        {
        }

        public SPFieldLookupValue(int lookupId, string lookupValue)
        {
            LookupId = lookupId;
            LookupValue = lookupValue;
        }

        public SPFieldLookupValue(string fieldValue)
        {
            List<string> parts = SplitValues(fieldValue);
            int id;
            if (parts.Count < 2 && !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
            {
                throw new ArgumentException("Invalid lookup value: " + fieldValue);
            }
            LookupId = int.Parse(parts[0], CultureInfo.InvariantCulture);
            LookupValue = parts.Count > 1 ? parts[1] : null;
        }

        public int LookupId { get; set; }

        public string LookupValue { get; set; }

        public override string ToString()
        {
            return LookupId.ToString(CultureInfo.InvariantCulture) + ";#" + (LookupValue ?? "").Replace(";", ";;");
        }

        /// <summary>Splits at ";#"; a doubled ";" stands for one ";" of the text.</summary>
        internal static List<string> SplitValues(string value)
        {
            List<string> parts = new List<string>();
            StringBuilder part = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == ';' && i + 1 < value.Length && value[i + 1] == ';')
                {
                    part.Append(';');
                    i++;
                }
                else if (value[i] == ';' && i + 1 < value.Length && value[i + 1] == '#')
                {
                    parts.Add(part.ToString());
                    part.Length = 0;
                    i++;
                }
                else
                {
                    part.Append(value[i]);
                }
            }
            parts.Add(part.ToString());
            return parts;
        }
    }

    /// <summary>Several lookup values, stored as "1;#a;#2;#b".</summary>
    public partial class SPFieldLookupValueCollection : List<SPFieldLookupValue>
    {
        public SPFieldLookupValueCollection()
        {
        }

        public SPFieldLookupValueCollection(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
            {
                return;
            }
            List<string> parts = SPFieldLookupValue.SplitValues(fieldValue);
            for (int i = 0; i < parts.Count; i += 2)
            {
                Add(new SPFieldLookupValue(int.Parse(parts[i], CultureInfo.InvariantCulture), i + 1 < parts.Count ? parts[i + 1] : ""));
            }
        }

        public override string ToString()
        {
            List<string> values = new List<string>();
            foreach (SPFieldLookupValue value in this)
            {
                values.Add(value.ToString());
            }
            return string.Join(";#", values.ToArray());
        }
    }

    public partial class SPFieldUserValue : SPFieldLookupValue
    {
        private readonly SPWeb _web;

        public SPFieldUserValue(SPWeb web, string fieldValue) : base(fieldValue)
        {
            _web = web;
        }

        public SPFieldUserValue(SPWeb web, int lookupId, string lookupValue) : base(lookupId, lookupValue)
        {
            _web = web;
        }

        /// <summary>The web's user whose ID is the LookupId; null when there is none.</summary>
        public SPUser User
        {
            get
            {
                foreach (SPUser user in _web.AllUsers)
                {
                    if (user.ID == LookupId)
                    {
                        return user;
                    }
                }
                return null;
            }
        }
    }

    /// <summary>Choices stored as ";#a;#b;#".</summary>
    public partial class SPFieldMultiChoiceValue
    {
        private readonly List<string> _choices = new List<string>();

        public SPFieldMultiChoiceValue()
        {
        }

        public SPFieldMultiChoiceValue(string fieldValue)
        {
            _choices.AddRange(fieldValue.Split(new string[] { ";#" }, StringSplitOptions.RemoveEmptyEntries));
        }

        public int Count
        {
            get { return _choices.Count; }
        }

        public string this[int index]
        {
            get { return _choices[index]; }
        }

        public void Add(string choice)
        {
            _choices.Add(choice);
        }

        public override string ToString()
        {
            return _choices.Count == 0 ? "" : ";#" + string.Join(";#", _choices.ToArray()) + ";#";
        }
    }
}
