/*
 * Stages custom properties, schema attributes, choices and a validation formula for one SPField,
 * and writes them into the field's custom properties and SchemaXml. While the field has an empty
 * Id, the setters park values in static maps keyed by ContextId, so every helper in the same
 * SPContext sees them; once the field has an Id, the setters edit SchemaXml at once. BeforeUpdate
 * pushes registered property values and the parked schema edits into the field. AfterUpdate then
 * drops the parked entries for the context and reloads Properties through Init. OnUpdated copies
 * property values into a list field's attributes, and _fieldUpdating keeps that copy from running
 * inside itself. Properties must be registered before Init, BeforeUpdate or OnUpdated, because
 * each of these walks only the registered list.
 */
namespace RenlaLio.Layouts.RenlaLio {
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Globalization;
	using System.Xml;
	using System.Web;
	using Microsoft.SharePoint;

    public class CommonFieldHelper {
		#region fields
		private SPField _field = null;
		#endregion

		#region properties
		/// <summary>
		/// Uses the hash code of SPContext.Current as the key for the static maps, or 0 when there
		/// is no context, so every request without a context shares key 0.
		/// </summary>
		public int ContextId {
			get {
				SPContext context = SPContext.Current;
				if (context != null) {
					return context.GetHashCode();
				}
				return 0;
			}
		}
		public SPField Field {
			get { return _field; }
		}
		/// <summary>
		/// Path matching is case-insensitive because the path is lowered first:
		/// "/_LAYOUTS/SaveTmpl.aspx" matches.
		/// </summary>
		public static bool InSavedToTemplateState {
			get {
				return (HttpContext.Current != null
					&& HttpContext.Current.Request != null
					&& HttpContext.Current.Request.Url.AbsolutePath.ToLower().Contains("/_layouts/savetmpl.aspx")
					);
			}
		}
		private Dictionary<string, object> _properties = null;
		/// <summary>
		/// Created on first read. GetPropertyValue uses this instance store only while the context
		/// has no entry in staticPropertyList.
		/// </summary>
		public Dictionary<string, object> Properties {
			get {
				if (_properties == null) _properties = new Dictionary<string, object>();
				return _properties;
			}
		}
		#endregion

		#region fields
		/// <summary>
		/// Controls which registered properties are mirrored as schema attributes. None is never
		/// copied and is removed from site columns. OnDemand is copied only when the field belongs
		/// to a list, and is removed from site columns. Always is copied for both list fields and
		/// site columns.
		/// </summary>
		private enum EAttributeDuplicationType { None, OnDemand, Always };
		private List<FieldProperty> _fieldCustomPropertyNames = null;
		/// <summary>
		/// Set while OnUpdated copies properties, so an OnUpdated raised by that copy's own schema
		/// save returns at once.
		/// </summary>
		private bool _fieldUpdating = false;
		/// <summary>
		/// These static maps are shared across requests, so they are concurrent ones. Entries stay
		/// until AfterUpdate removes them for the same ContextId.
		/// </summary>
		private static ConcurrentDictionary<int, Dictionary<string, object>> staticFieldAttributeList = new ConcurrentDictionary<int, Dictionary<string, object>>();
		/// <summary>
		/// Holds the last choices staged per context; a new call replaces the whole collection.
		/// </summary>
		private static ConcurrentDictionary<int, StringCollection> staticFieldChoices = new ConcurrentDictionary<int, StringCollection>();
		/// <summary>
		/// Holds the staged validation pair per context, with the formula as Key and the message as
		/// Value.
		/// </summary>
		private static ConcurrentDictionary<int, KeyValuePair<string, string>> staticFieldValidations = new ConcurrentDictionary<int, KeyValuePair<string, string>>();
		/// <summary>
		/// When the context has an entry here, the two-argument SetPropertyValue treats the field
		/// as new and keeps staging into this map.
		/// </summary>
		private static ConcurrentDictionary<int, Dictionary<string, object>> staticPropertyList = new ConcurrentDictionary<int, Dictionary<string, object>>();
		#endregion

		public delegate string GetFieldValueAsTextDelegate();

		public CommonFieldHelper(SPField field) {
			this._field = field;
			this._fieldCustomPropertyNames = new List<FieldProperty>();
		}

		#region methods

		public void AfterFieldAdded() {
			TryCatch.Run(delegate {
				Field.Update();
			});
		}

		/// <summary>
		/// Clears the flag and removes all four staged entries for this context, so later reads
		/// fall back to the saved field. Init then reloads Properties from the field's custom
		/// properties.
		/// </summary>
		public void AfterUpdate() {
			_fieldUpdating = false;

			TryCatch.Run(delegate {
				int contId = ContextId;
				if (staticPropertyList.ContainsKey(contId)) staticPropertyList.TryRemove(contId, out _);
				if (staticFieldAttributeList.ContainsKey(contId)) staticFieldAttributeList.TryRemove(contId, out _);
				if (staticFieldChoices.ContainsKey(contId)) staticFieldChoices.TryRemove(contId, out _);
				if (staticFieldValidations.ContainsKey(contId)) staticFieldValidations.TryRemove(contId, out _);

				Init();
			});
		}

		/// <summary>
		/// Writes each registered property that has a non-null value as a custom property. A null
		/// value is skipped, so the stored custom property keeps its old value. ConfigureSchemaXml
		/// then applies the staged XML edits.
		/// </summary>
		public void BeforeUpdate() {
			TryCatch.Run(delegate {
				//restore properties from field
				foreach (FieldProperty fieldProperty in _fieldCustomPropertyNames) {
					string propertyName = fieldProperty.Name;
					object propertyValue = GetPropertyValue(propertyName);
					if (propertyValue != null) {
						Field.SetCustomProperty(propertyName, propertyValue);
					}
				}

				//restore properycs attributes
				ConfigureSchemaXml();
				});

			_fieldUpdating = false;
		}

		/// <summary>
		/// Applies staged attributes, choices and validation to a single XML copy and saves it
		/// once. For a site column, Always attributes are written too, and OnDemand and None
		/// attributes are removed so that they do not reach the site schema.
		/// </summary>
		private void ConfigureSchemaXml() {
			// All edits go into one parsed copy of SchemaXml and are saved once at the end.
			// UpdateXMLSchema saves nothing while the field's Id is still empty.
			XmlNode xmlField = GetXmlField();

			//attributes -------------------------------------------
			if (staticFieldAttributeList.ContainsKey(ContextId)) {
				Dictionary<string, object> attr = staticFieldAttributeList[ContextId];
				foreach (var kvp in attr) {
					string attrName = kvp.Key;
					object attrValue = kvp.Value;
					SetFieldAttributeValue(xmlField, attrName, attrValue);
				}
			}

			//choices ----------------------------------------------
			if (staticFieldChoices.ContainsKey(ContextId)) {
				StringCollection choices = staticFieldChoices[ContextId];
				SetFieldChoicesValue(xmlField, choices);
			}

			//validation --------------------------------------------
			if (staticFieldValidations.ContainsKey(ContextId)) {
				KeyValuePair<string, string> kvp = staticFieldValidations[ContextId];
				SetFieldValidationValue(xmlField, kvp.Key, kvp.Value);
			}

			if (Field.ParentList != null) {
				CopyFieldPropertiesToAttributes(Field, xmlField);
			} else {
				CopyFieldPropertiesToAttributes(Field, xmlField);
				RemoveFieldPropertyAttributes(Field, xmlField);
			}

			UpdateXMLSchema(xmlField);
		}

		/// <summary>
		/// Reopens the web by ID and gets a fresh instance of the same field from its list. When
		/// that instance implements ICommonColumn, its helper's registered property values are
		/// written into fieldHost's XML. The schema is saved only when that helper has at least one
		/// registered property. The using block disposes only the reopened web.
		/// </summary>
		private static void CopyFieldPropertiesToAttributes(SPField fieldHost) {
			SPList list = fieldHost.ParentList;
			if (list != null) {
				XmlNode xmlField = GetXmlField(fieldHost);

				bool bUpdateSchema = false;
				SPWeb parentWeb = list.ParentWeb;
				using (SPWeb web = parentWeb.Site.OpenWeb(parentWeb.ID)) {
					SPList fieldList = web.Lists[list.ID];
					SPField field = fieldList.Fields[fieldHost.Id];
					if (field is ICommonColumn) {
						bUpdateSchema = ((ICommonColumn)field).Helper.CopyFieldPropertiesToAttributes(fieldHost, xmlField);
					}
				}

				if (bUpdateSchema) {
					UpdateXMLSchema(fieldHost, xmlField);
				}
			}
		}

		/// <summary>
		/// Returns true whenever at least one property is registered, even if none matched the
		/// duplication rule. A null value falls back to DefaultValue. If both are null, the
		/// attribute is removed.
		/// </summary>
		private bool CopyFieldPropertiesToAttributes(SPField field, XmlNode xmlField) {
			bool bHasProperties = false;
			bool bIsListField = field.ParentList != null;
			foreach (FieldProperty fieldProperty in _fieldCustomPropertyNames) {
				if (fieldProperty.DuplicationType == EAttributeDuplicationType.Always
					|| (bIsListField && fieldProperty.DuplicationType == EAttributeDuplicationType.OnDemand)
					) {
					string propertyName = fieldProperty.Name;
					object propertyValue = GetPropertyValue(propertyName);
					if (propertyValue == null) {
						propertyValue = fieldProperty.DefaultValue;
					}
					SetFieldAttributeValue(xmlField, propertyName, propertyValue);
				}
				bHasProperties = true;
			}
			return bHasProperties;
		}

		/// <summary>
		/// An initialized field is read straight from its SchemaXml. Otherwise the value staged for
		/// this context is used, and "" is returned when nothing is staged.
		/// </summary>
		public string GetFieldAttributeValue(string attrName) {
			string sVal = "";
			if (GetIsFieldInitialized()) {
				return GetFieldAttributeValue(Field, attrName);
			} 
			
			if (staticFieldAttributeList.ContainsKey(ContextId)) {
				// An attribute this context did not stage reads as empty.
				object val;
				staticFieldAttributeList[ContextId].TryGetValue(attrName, out val);
				if (val != null) {
					sVal = ToFieldAttributeValue(val);
}
}
			return sVal;
		}

		/// <summary>
		/// Parses SchemaXml again on every call.
		/// </summary>
		public static string GetFieldAttributeValue(SPField field, string attrName) {
			return GetFieldAttributeValue(GetXmlField(field), attrName);
		}

		/// <summary>
		/// A missing attribute reads as "", the same as an attribute whose value is empty.
		/// </summary>
		private static string GetFieldAttributeValue(XmlNode xmlField, string attrName) {
			string sVal = "";
			XmlAttribute attr = xmlField.Attributes[attrName];
			if (attr != null) {
				sVal = attr.Value;
			}
			return sVal;
		}

		/// <summary>
		/// While a site is being saved as a template, returns the raw value's ToString() (null for
		/// null) instead of calling the delegate.
		/// </summary>
		public static string GetFieldValueAsText(GetFieldValueAsTextDelegate dlg, object value) {
			string sVal = null;
			if (InSavedToTemplateState) {
				if (value != null) {
					sVal = value.ToString();
				}
				return sVal;
			}
			return dlg();
		}

		/// <summary>
		/// The stored value must be a string or null, or the cast throws InvalidCastException.
		/// SetIntegerPropertyValue stores strings for this reason.
		/// </summary>
		public int GetIntegerPropertyValue(string propertyName, int defValue) {
			string sVal = (string)GetPropertyValue(propertyName);
			return ConvertUtility.ConvertStringToInteger(sVal, defValue);
		}

		public bool GetIsFieldInitialized() {
			return GetIsFieldInitialized(_field);
		}

		/// <summary>
		/// A field counts as initialized when its Id is not Guid.Empty. Any exception thrown while
		/// reading Id counts as not initialized.
		/// </summary>
		private static bool GetIsFieldInitialized(SPField field) {
			bool bIs = false;
			try {
				Guid id = field.Id;
				Guid emptyId = Guid.Empty;
				bIs = !emptyId.Equals(id);
			} catch {
			}
			return bIs;
		}

		/// <summary>
		/// Once the context has a staged property map, that map is the only source and the instance
		/// Properties are ignored. A missing name returns null.
		/// </summary>
		public object GetPropertyValue(string propertyName) {
			object val = null;

			Dictionary<string, object> properties;
			if (staticPropertyList.ContainsKey(ContextId)) {
				properties = staticPropertyList[ContextId];
			} else {
				properties = this.Properties;
			}

			if (properties != null && properties.ContainsKey(propertyName)) {
				val = properties[propertyName];
			}

			return val;
		}

		public object GetPropertyValue(string propertyName, object defaultValue) {
			object val = GetPropertyValue(propertyName);
			if (val == null) val = defaultValue;
			return val;
		}

		private XmlNode GetXmlField() {
			return GetXmlField(_field);
		}

		/// <summary>
		/// Each call builds a new XmlDocument, so edits reach the field only through
		/// UpdateXMLSchema. The document's first child is taken as the field element.
		/// </summary>
		private static XmlNode GetXmlField(SPField field) {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(field.SchemaXml);
			return doc.FirstChild;
		}

		/// <summary>
		/// A failed read stores null, and every registered name gets a key, even when its value is
		/// null.
		/// </summary>
		public void Init() {
			foreach (FieldProperty fieldProperty in _fieldCustomPropertyNames) {
				string propertyName = fieldProperty.Name;
				object val = null;
				TryCatch.RunWithoutException(delegate {
					val = Field.GetCustomProperty(propertyName);
				});

				this.Properties[propertyName] = val;
			}
		}

		/// <summary>
		/// Only list fields are handled. The flag is raised for the copy and lowered afterwards, so
		/// a nested call made while the schema is saved does nothing.
		/// </summary>
		public void OnUpdated() {
			if (!_fieldUpdating && Field.ParentList != null) {
				bool curValue = _fieldUpdating;
				_fieldUpdating = true;

				CopyFieldPropertiesToAttributes(Field);

				if (!curValue) {
					_fieldUpdating = false;
				}
			}
		}

		/// <summary>
		/// Holds one registered property: its name, a fallback value used when the property is
		/// null, and the duplication rule.
		/// </summary>
		private class FieldProperty {
			public FieldProperty(string propertyName, EAttributeDuplicationType duplicationType) : this(propertyName, null, duplicationType) {
			}
			public FieldProperty(string propertyName, object defaultValue, EAttributeDuplicationType duplicationType) {
				this.Name = propertyName;
				this.DefaultValue = defaultValue;
				this.DuplicationType = duplicationType;
			}
			public object DefaultValue { get; set; }
			public EAttributeDuplicationType DuplicationType { get; set; }
			public string Name { get; set; }
		}

		[Obsolete("Use RegisterFieldProperty() instead.")]
		public void RegisterFieldCustomProperty(string propertyName) {
			RegisterFieldCustomProperty(propertyName, null);
		}

		[Obsolete("Use RegisterFieldProperty() instead.")]
		public void RegisterFieldCustomProperty(string propertyName, object defaultValue) {
			EAttributeDuplicationType duplicationType = EAttributeDuplicationType.Always;
			FieldProperty fp = new FieldProperty(propertyName, defaultValue, duplicationType);
			_fieldCustomPropertyNames.Add(fp);
		}

		public void RegisterFieldProperty(string propertyName, bool addToAttribute) {
			RegisterFieldProperty(propertyName, addToAttribute, null);
		}

		/// <summary>
		/// When addToAttribute is true the rule is OnDemand, otherwise it is None. Names are not
		/// checked for duplicates, so a name registered twice is processed twice.
		/// </summary>
		public void RegisterFieldProperty(string propertyName, bool addToAttribute, object defaultValue) {
			EAttributeDuplicationType duplicationType = addToAttribute ? EAttributeDuplicationType.OnDemand : EAttributeDuplicationType.None;
			FieldProperty fp = new FieldProperty(propertyName, defaultValue, duplicationType);
			_fieldCustomPropertyNames.Add(fp);
		}

		/// <summary>
		/// Passing null to SetFieldAttributeValue deletes each None or OnDemand attribute. Like the
		/// copy method, this returns true whenever any property is registered.
		/// </summary>
		private bool RemoveFieldPropertyAttributes(SPField field, XmlNode xmlField) {
			bool bHasProperties = false;
			foreach (FieldProperty fieldProperty in _fieldCustomPropertyNames) {
				if (fieldProperty.DuplicationType == EAttributeDuplicationType.None
					|| fieldProperty.DuplicationType == EAttributeDuplicationType.OnDemand
					) {
					string propertyName = fieldProperty.Name;
					SetFieldAttributeValue(xmlField, propertyName, null);
				}
				bHasProperties = true;
			}
			return bHasProperties;
		}

		/// <summary>
		/// An initialized field is updated in SchemaXml at once. Otherwise the value is staged for
		/// this context, and a later call with the same name overwrites it.
		/// </summary>
		public void SetFieldAttributeValue(string attrName, object attrValue) {
			if (GetIsFieldInitialized()) {
				XmlNode xmlField = GetXmlField();
				SetFieldAttributeValue(xmlField, attrName, attrValue);
				UpdateXMLSchema(xmlField);
			} else {
				if (!staticFieldAttributeList.ContainsKey(ContextId)) staticFieldAttributeList.TryAdd(ContextId, new Dictionary<string, object>());
				staticFieldAttributeList[ContextId][attrName] = attrValue;
			}
		}

		public static void SetFieldAttributeValue(SPField field, string attrName, object attrValue) {
			XmlNode xmlField = GetXmlField(field);
			SetFieldAttributeValue(xmlField, attrName, attrValue);
			UpdateXMLSchema(field, xmlField);
		}

		/// <summary>
		/// A null value removes an existing attribute and does nothing when the attribute is
		/// absent. Non-null values are converted by ToFieldAttributeValue.
		/// </summary>
		private static void SetFieldAttributeValue(XmlNode xmlField, string attrName, object attrValue) {
			XmlAttribute attr = xmlField.Attributes[attrName];
			if (attr == null) {
				if (attrValue != null) {
					attr = xmlField.OwnerDocument.CreateAttribute(attrName);
					attr.Value = ToFieldAttributeValue(attrValue);
					xmlField.Attributes.Append(attr);
				}
			} else {
				if (attrValue != null) {
					attr.Value = ToFieldAttributeValue(attrValue);
				} else {
					xmlField.Attributes.Remove(attr);
				}
			}
		}

		/// <summary>
		/// The collection reference is stored, not copied, so changes made to it before
		/// BeforeUpdate show up in the schema.
		/// </summary>
		public void SetFieldChoicesValue(StringCollection choices) {
			if (GetIsFieldInitialized()) {
				XmlNode xmlField = GetXmlField();
				SetFieldChoicesValue(xmlField, choices);
				UpdateXMLSchema(xmlField);
			} else {
				if (!staticFieldChoices.ContainsKey(ContextId)) {
					staticFieldChoices.TryAdd(ContextId, choices);
				} else {
					staticFieldChoices[ContextId] = choices;
				}
			}
		}

		/// <summary>
		/// An existing CHOICES element is emptied, including its attributes. Then each string
		/// becomes a CHOICE child, so {"A","B"} gives
		/// &lt;CHOICES&gt;&lt;CHOICE&gt;A&lt;/CHOICE&gt;&lt;CHOICE&gt;B&lt;/CHOICE&gt;&lt;/CHOICES&gt;.
		/// </summary>
		private static void SetFieldChoicesValue(XmlNode xmlField, StringCollection choices) {
			XmlNode xmlChoices = xmlField.SelectSingleNode("CHOICES");

			if (xmlChoices != null) {
				xmlChoices.RemoveAll();
			} else {
				xmlChoices = xmlField.OwnerDocument.CreateElement("CHOICES");
				// ImportNode makes a copy, so xmlChoices is pointed at the appended copy.
				xmlChoices = xmlField.AppendChild(xmlField.OwnerDocument.ImportNode(xmlChoices, true));
			}

			foreach (string choice in choices) {
				XmlElement xmlChoice = xmlField.OwnerDocument.CreateElement("CHOICE");
				XmlNode newNode = xmlField.OwnerDocument.ImportNode(xmlChoice, true);
				xmlChoices.AppendChild(newNode);
				newNode.InnerText = choice;
			}
		}

		/// <summary>
		/// Before the field exists, the formula and message are staged as a pair, and a later call
		/// replaces the pair.
		/// </summary>
		public void SetFieldValidationValue(string formula, string message) {
			if (GetIsFieldInitialized()) {
				XmlNode xmlField = GetXmlField();
				SetFieldValidationValue(xmlField, formula, message);
				UpdateXMLSchema(xmlField);
			} else {
				KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(formula, message);
				if (!staticFieldValidations.ContainsKey(ContextId)) {
					staticFieldValidations.TryAdd(ContextId, kvp);
				} else {
					staticFieldValidations[ContextId] = kvp;
				}
			}
		}

		/// <summary>
		/// The formula is trimmed and given a leading '=', so " [A]&gt;0 " becomes "=[A]&gt;0",
		/// while null or blank stays "". A null or empty message removes the Message attribute. An
		/// existing Validation element is cleared before it is refilled.
		/// </summary>
		private static void SetFieldValidationValue(XmlNode xmlField, string formula, string message) {
			if (string.IsNullOrEmpty(formula)) {
				formula = "";
			} else {
				formula = formula.Trim();
			}
			if (formula.Length > 0 && formula[0] != '=') {
				formula = "=" + formula;
			}
			if (!string.IsNullOrEmpty(message)) message = message.Trim();

			XmlNode xmlValidation = xmlField.SelectSingleNode("Validation");
			if (xmlValidation != null) {
				xmlValidation.RemoveAll();
			} else {
				xmlValidation = xmlField.OwnerDocument.CreateElement("Validation");
				xmlField.AppendChild(xmlValidation);
			}
			SetFieldAttributeValue(xmlValidation, "Message", string.IsNullOrEmpty(message) ? null : message);
			xmlValidation.InnerText = formula;
		}

		/// <summary>
		/// The value is stored as a string, so that GetIntegerPropertyValue's string cast succeeds.
		/// </summary>
		public void SetIntegerPropertyValue(string propertyName, int value, bool newField) {
			SetPropertyValue(propertyName, ConvertUtility.ConvertIntegerToString(value), newField);
		}

		/// <summary>
		/// Infers newField from whether this context already has a staged property map, so once
		/// staging has begun in a context, it continues.
		/// </summary>
		public void SetPropertyValue(string propertyName, object propertyValue) {
			bool newField = staticPropertyList.ContainsKey(ContextId);
			SetPropertyValue(propertyName, propertyValue, newField);
		}

		/// <summary>
		/// When newField is true, the context's staged map is created on first use. Otherwise the
		/// value goes to the instance Properties.
		/// </summary>
		public void SetPropertyValue(string propertyName, object propertyValue, bool newField) {
			if (newField) {
				if (!staticPropertyList.ContainsKey(ContextId)) staticPropertyList.TryAdd(ContextId, new Dictionary<string, object>());
				staticPropertyList[ContextId][propertyName] = propertyValue;
			} else {
				if (this.Properties != null) this.Properties[propertyName] = propertyValue;
			}
		}

		/// <summary>
		/// Gives "" for null, "TRUE" or "FALSE" for bool, and the number for an enum, so
		/// EAttributeDuplicationType.Always becomes "2". The enum unboxing succeeds only for enums
		/// whose underlying type is int. Any other value uses ToString().
		/// </summary>
		private static string ToFieldAttributeValue(object value) {
			string s = "";
			if (value == null) {
				return s;
			}

			if (value is bool) {
				return ((bool)value).ToString(CultureInfo.InvariantCulture).ToUpperInvariant();
			}

			if (value is Enum) {
				return ((int)value).ToString(CultureInfo.InvariantCulture);
			}

			return value.ToString();
		}

		private bool UpdateXMLSchema(XmlNode xmlField) {
			return UpdateXMLSchema(_field, xmlField);
		}

		/// <summary>
		/// Replaces the whole SchemaXml with the edited document. When the field's Id is empty it
		/// skips the write and returns false.
		/// </summary>
		private static bool UpdateXMLSchema(SPField field, XmlNode xmlField) {
			bool bIsUpdated = false;

			if (GetIsFieldInitialized(field)) {
				field.SchemaXml = xmlField.OwnerDocument.OuterXml;
				bIsUpdated = true;
			}

			return bIsUpdated;
		}

		#endregion
	}
}
