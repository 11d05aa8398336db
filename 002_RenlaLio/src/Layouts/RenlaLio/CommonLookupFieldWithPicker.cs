/*
 * Edits a SharePoint lookup field through a picker entity editor instead of a plain drop-down.
 * CreateChildControls adds a hidden input and the editor, then configures the editor from the
 * field's picker data and its multi-value setting. The Value getter turns the editor's resolved
 * entities into lookup values, and the setter maps lookup ids back to picker entities. Both
 * accessors call EnsureChildControls first, so the editor exists before any value is read or
 * written. Validate then checks a required field against whatever the getter returns.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Collections;
using System.Collections.Generic;

namespace RenlaLio.Layouts.RenlaLio
{
    public class CommonLookupFieldWithPicker : BaseFieldControl
    {
        /// <summary>
        /// Stays null until CreateChildControls runs, so SetFieldControlValue and the Value getter
        /// test it before use.
        /// </summary>
        CommonLookupEntityEditor lookupEditor = null;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            TryCatch.Run(delegate
            {
                // Create a hidden field
                HtmlInputHidden hidden = new HtmlInputHidden()
                {
                    ID = "HiddenLookupWithPickerValue"
                };

                this.Controls.Add(hidden);

                // Create the picker entity 
                this.lookupEditor = new CommonLookupEntityEditor();

                this.lookupEditor.ID = "LookupWithPickerFld";
                this.lookupEditor.ValidatorEnabled = true;
                this.Controls.Add(this.lookupEditor);

                // The cast throws if the bound field is not a CommonLookupField;
                // AllowMultipleValues depends on the same cast.
                CommonLookupPickerData pickerData = ((CommonLookupField) Field).ToPickerData();
                
                this.lookupEditor.SetCustomProperty(pickerData);
                this.lookupEditor.MultiSelect = this.AllowMultipleValues;
            });
        }

        /// <summary>
        /// Calls BaseFieldControl's Render directly, so any Render override in a derived class is
        /// bypassed.
        /// </summary>
        protected virtual void OwnRender(HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        #region Overrides
        protected void SetFieldControlValue(object value)
        {
            TryCatch.Run(delegate
            {
                if (this.lookupEditor != null)
                {
                    ArrayList entities = new ArrayList();
                    // The editor is cleared before any lookup, so a value with no matching entity,
                    // or of any other type such as null, leaves the editor empty.
                    this.lookupEditor.Entities.Clear();
                    if (value is SPFieldLookupValueCollection)
                    {
                        SPFieldLookupValueCollection values = value as SPFieldLookupValueCollection;
                        foreach (SPFieldLookupValue itemValue in values)
                        {
                            // Ids that GetEntityById cannot match are skipped, so the editor may
                            // end up showing fewer items than the value held.
                            PickerEntity entity = this.lookupEditor.GetEntityById(itemValue.LookupId);
                            if (entity != null)
                            {
                                entities.Add(entity);
                            }
                        }

                        this.lookupEditor.UpdateEntities(entities);
                    } else if (value is SPFieldLookupValue)
                    {
                        SPFieldLookupValue itemValue = value as SPFieldLookupValue;
                        PickerEntity entity = this.lookupEditor.GetEntityById(itemValue.LookupId);

                        if (entity != null)
                        {
                            entities.Add(entity);
                            this.lookupEditor.UpdateEntities(entities); 
                        }
                    }
                }
            });
        }        

        public override void Validate()
        {
            // Runs only in edit or new mode, and only while no earlier check has already marked
            // the control invalid.
            if (this.ControlMode != Microsoft.SharePoint.WebControls.SPControlMode.Display && this.IsValid)
            {
                base.Validate();
                if (this.Field.Required)
                {

                    if (this.AllowMultipleValues)
                    {
                        // The getter always returns a collection when multiple values are allowed,
                        // so the cast matches; an empty selection gives Count 0.
                        if (((this.Value as SPFieldLookupValueCollection)).Count == 0)
                        {
                            this.ErrorMessage = SPResource.GetString("MissingRequiredField", new object[0]);
                            this.IsValid = false;
                        }
                    }
                    else
                    {
                        // In single mode an empty selection comes back as a value built with no
                        // arguments, and any id of zero or less is treated as missing.
                        if ((this.Value as SPFieldLookupValue).LookupId <= 0)
                        {
                            this.ErrorMessage = SPResource.GetString("MissingRequiredField", new object[0]);
                            this.IsValid = false;
                        }
                    }
                }
            }
        }
        #endregion
        #region Property Overrides

        private bool AllowMultipleValues
        {
            get
            {
                return ((CommonLookupField) Field).AllowMultipleValues;
            }
        }

        public override object Value
        {
            get
            {
                
                object value = null;
                
                this.EnsureChildControls();
                if (this.lookupEditor == null)
                {
                    return value;
                }

                string entries;
                PickerEntity entity;

                // Only resolved entities count, so text typed into the editor but not resolved is
                // not part of the value.
                ArrayList entities = this.lookupEditor.ResolvedEntities;
                if (this.AllowMultipleValues)
                {
                    entries = "";

                    if (entities.Count > 0)
                    {
                        IEnumerator enumerator = entities.GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            entity = (PickerEntity)enumerator.Current;
                            if (entries.Length > 0)
                            {
                                // The separator goes between entities, never before the first one.
                                // With entities (Key "3", Description "Alpha") and (Key "7",
                                // Description "Beta") the string becomes "3;#Alpha;#7;#Beta".
                                entries = entries + ";#";
                            }

                            entries += entity.Key + ";#" + entity.Description;
                        }
                    }

                    if (!string.IsNullOrEmpty(entries))
                    {
                        return new Microsoft.SharePoint.SPFieldLookupValueCollection(entries);
                    }
                    else
                    {
                        // An empty collection rather than null is returned, so callers such as
                        // Validate can read Count without a null check.
                        return new Microsoft.SharePoint.SPFieldLookupValueCollection();
                    }
                }
                else
                {
                    entries = "";
                    if (entities.Count > 0)
                    {
                        // In single mode only the first resolved entity is used; any others are
                        // ignored.
                        entity = entities[0] as PickerEntity;
                        entries += entity.Key + ";#" + entity.Description;
                    }
                    if (!string.IsNullOrEmpty(entries))
                    {
                        return new Microsoft.SharePoint.SPFieldLookupValue(entries);
                    }
                    else
                    {
                        return new Microsoft.SharePoint.SPFieldLookupValue();
                    }
                }
            }
            set
            {
                // Builds the editor first so SetFieldControlValue has a control to fill instead of
                // silently doing nothing.
                this.EnsureChildControls();
                this.SetFieldControlValue(value);
            }
        }
        #endregion
    }
}
