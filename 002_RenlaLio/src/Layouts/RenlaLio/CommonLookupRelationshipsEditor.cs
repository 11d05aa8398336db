/*
 * Drives the lookup column editor section that sets whether a lookup field is a relationship and
 * how it enforces delete behaviour. InitializeWithField must run first: on the first load, or when
 * the target list changes, it decides which parts are visible and stores that in view state.
 * GetDeleteBehaviorInternal gives the checkbox and radio states for rendering, taken from the
 * field on the first load and from the posted form on a postback. OnSaveChange later reads the
 * posted form and writes IsRelationship, RelationshipDeleteBehavior and, when needed, Indexed onto
 * the field, but only for the parts that were visible.
 */
namespace RenlaLio.Layouts.RenlaLio
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using System;
    using System.Web.UI;

    public class CommonLookupRelationshipsEditor : UserControl
    {
        protected SPFieldLookup fldLookup;
        protected InputFormSection inputSectionLookupRelationships;
        protected string m_allowMultiValClientId;

        /// <summary>
        /// Returns None and false unless the "EnforceRI" checkbox was posted as "on". With
        /// enforcement on, only the posted values "Cascade" or "Restrict" are turned into a
        /// behaviour. Any other value leaves None.
        /// </summary>
        private void GetDeleteBehaviorFromRequestForm(out SPRelationshipDeleteBehavior deleteBehavior, out bool bRIEnforced)
        {
            deleteBehavior = SPRelationshipDeleteBehavior.None;
            bRIEnforced = false;
            string enforceRI = base.Request.Form["EnforceRI"];
            string strDeleteBehavior = base.Request.Form["ChooseRelationshipDeleteBehavior"];
            if (!string.IsNullOrEmpty(enforceRI) && Utility.StsCompareStrings(enforceRI, "on"))
            {
                bRIEnforced = true;
            }
            if (bRIEnforced && !string.IsNullOrEmpty(strDeleteBehavior) && (Utility.StsCompareStrings(strDeleteBehavior, "Cascade") || Utility.StsCompareStrings(strDeleteBehavior, "Restrict")))
            {
                deleteBehavior = (SPRelationshipDeleteBehavior) System.Enum.Parse(typeof(SPRelationshipDeleteBehavior), strDeleteBehavior);
            }
        }

        /// <summary>
        /// On a new field (fldLookup null) during the first load, enforcement is off, Restrict is
        /// checked and the relationship box is checked. Restrict is also forced on whenever
        /// enforcement is off, so the radio pair always shows a default choice.
        /// </summary>
        protected void GetDeleteBehaviorInternal(out bool bCascadeDeleteChecked, out bool bRestrictDeleteChecked, out bool bEnforceRI, out bool bIsRelationship)
        {
            if (!base.Page.IsPostBack)
            {
                SPRelationshipDeleteBehavior deleteBehavior;
                if (fldLookup == null)
                {
                    deleteBehavior = SPRelationshipDeleteBehavior.None;
                }
                else
                {
                    deleteBehavior = fldLookup.RelationshipDeleteBehavior;
                }
                bEnforceRI = deleteBehavior != SPRelationshipDeleteBehavior.None;
                bCascadeDeleteChecked = deleteBehavior == SPRelationshipDeleteBehavior.Cascade;
                bRestrictDeleteChecked = (deleteBehavior == SPRelationshipDeleteBehavior.Restrict) || !bEnforceRI;
                bool relationship;
                if (fldLookup == null)
                {
                    relationship = true;
                }
                else
                {
                    relationship = fldLookup.IsRelationship;
                }
                bIsRelationship = relationship;
            }
            else
            {
                string enforceRI = base.Request.Form["EnforceRI"];
                string strDeleteBehavior = base.Request.Form["ChooseRelationshipDeleteBehavior"];
                bool enforceChecked;
                if (!string.IsNullOrEmpty(enforceRI))
                {
                    enforceChecked = Utility.StsCompareStrings(enforceRI, "on");
                }
                else
                {
                    enforceChecked = false;
                }
                bEnforceRI = enforceChecked;
                bool cascadeChecked;
                if (!string.IsNullOrEmpty(strDeleteBehavior))
                {
                    cascadeChecked = Utility.StsCompareStrings(strDeleteBehavior, "Cascade");
                }
                else
                {
                    cascadeChecked = false;
                }
                bCascadeDeleteChecked = cascadeChecked;
                bool restrictChecked;
                if (!string.IsNullOrEmpty(strDeleteBehavior))
                {
                    restrictChecked = Utility.StsCompareStrings(strDeleteBehavior, "Restrict");
                }
                else
                {
                    restrictChecked = false;
                }
                bRestrictDeleteChecked = restrictChecked;
                // This matches the first-load rule: with enforcement off, the Restrict radio still
                // shows as the default.
                if (!bEnforceRI)
                {
                    bRestrictDeleteChecked = true;
                }
                string isRelationship = base.Request.Form["IsRelationship"];
                bool relationshipChecked;
                if (!string.IsNullOrEmpty(isRelationship))
                {
                    relationshipChecked = Utility.StsCompareStrings(isRelationship, "on");
                }
                else
                {
                    relationshipChecked = false;
                }
                bIsRelationship = relationshipChecked;
            }
        }

        /// <summary>
        /// The visibility flags are recomputed only on the first load or after the target list
        /// changes. On other postbacks they keep the values stored in view state, which
        /// OnSaveChange relies on.
        /// </summary>
        public void InitializeWithField(SPFieldLookup lookupField, string allowMultiValClientId, bool bTargetListChanged)
        {
            this.fldLookup = lookupField;
            this.m_allowMultiValClientId = allowMultiValClientId;
            if (!base.Page.IsPostBack || bTargetListChanged)
            {
                this.inputSectionLookupRelationships.Visible = true;
                this.IsRIPanelVisible = true;
                this.IsRelationshipCheckboxVisible = true;
                // A hidden field, or a page with no current list, shows neither part.
                if (this.IsHidden || (SPContext.Current.List == null))
                {
                    this.IsRIPanelVisible = false;
                    this.IsRelationshipCheckboxVisible = false;
                }
                else if (lookupField != null)
                {
                    if (!SPUtility.DoesFieldSupportIsRelationship(lookupField))
                    {
                        this.IsRelationshipCheckboxVisible = false;
                        this.IsRIPanelVisible = false;
                    }
                    // The RI panel is hidden when the lookup targets a list in another web, or
                    // when CountRelated is set on the field.
                    if ((lookupField.LookupWebId != SPContext.Current.Web.ID) || lookupField.CountRelated)
                    {
                        this.IsRIPanelVisible = false;
                    }
                    // A field that is already a relationship does not show the checkbox, so
                    // OnSaveChange leaves its IsRelationship value unchanged.
                    if (lookupField.IsRelationship)
                    {
                        this.IsRelationshipCheckboxVisible = false;
                    }
                }
                else
                {
                    this.IsRelationshipCheckboxVisible = false;
                }
                // The whole section is hidden once both of its parts are hidden, and OnSaveChange
                // then changes nothing.
                if (!this.IsRelationshipCheckboxVisible && !this.IsRIPanelVisible)
                {
                    this.inputSectionLookupRelationships.Visible = false;
                }
            }
        }

        /// <summary>
        /// Writes the posted choices onto lookupField. It does not call Update on the field, so
        /// saving the field is left to the caller.
        /// </summary>
        public void OnSaveChange(SPFieldLookup lookupField)
        {
            if (this.inputSectionLookupRelationships.Visible)
            {
                bool relationshipChecked;
                SPRelationshipDeleteBehavior deleteBehavior = SPRelationshipDeleteBehavior.None;
                bool bEnforceRI = false;
                string isRelationship = base.Request.Form["IsRelationship"];
                bool isRelationshipActually = true;
                if (this.IsRIPanelVisible)
                {
                    this.GetDeleteBehaviorFromRequestForm(out deleteBehavior, out bEnforceRI);
                    // Enforcing referential integrity needs the field to be indexed. Before it
                    // turns indexing on, the method counts the indexed fields in the current list.
                    // If the count has already reached SPFieldIndexCollection.Capacity, it throws
                    // SPException with a localised message instead of going past the limit.
                    if (bEnforceRI && !lookupField.Indexed)
                    {
                        int indexedCount = 0;
                        foreach (SPField field in SPContext.Current.List.Fields)
                        {
                            if (field.Indexed)
                            {
                                indexedCount++;
                            }
                        }
                        if (indexedCount >= SPFieldIndexCollection.Capacity)
                        {
                            throw new SPException(SPResource.GetString("TooManyIndexedFieldsFromFldEdit", new object[] { SPFieldIndexCollection.Capacity }));
                        }
                        lookupField.Indexed = true;
                    }
                    // With the panel visible, this always writes the behaviour, so an unchecked
                    // "EnforceRI" resets it to None.
                    lookupField.RelationshipDeleteBehavior = deleteBehavior;
                }
                if (this.IsRelationshipCheckboxVisible)
                {
                    if (!string.IsNullOrEmpty(isRelationship) && Utility.StsCompareStrings(isRelationship, "on"))
                    {
                        relationshipChecked = true;
                    }
                    else
                    {
                        relationshipChecked = false;
                    }
                    isRelationshipActually = relationshipChecked;
                    // A delete behaviour other than None forces IsRelationship to true, even if
                    // the relationship box was left unchecked.
                    if (deleteBehavior != SPRelationshipDeleteBehavior.None)
                    {
                        isRelationshipActually = true;
                    }
                    lookupField.IsRelationship = isRelationshipActually;
                }
            }
        }

        /// <summary>
        /// This value and the two visibility flags below are kept in ViewState and read as false
        /// until they are set, so they survive postbacks between InitializeWithField and
        /// OnSaveChange.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                if (this.ViewState["IsHidden"] == null)
                {
                    return false;
                }
                return (bool) this.ViewState["IsHidden"];
            }
            set
            {
                this.ViewState["IsHidden"] = value;
            }
        }

        protected bool IsRelationshipCheckboxVisible
        {
            get
            {
                if (this.ViewState["IsRelationshipCheckboxVisible"] == null)
                {
                    return false;
                }
                return (bool) this.ViewState["IsRelationshipCheckboxVisible"];
            }
            set
            {
                this.ViewState["IsRelationshipCheckboxVisible"] = value;
            }
        }

        protected bool IsRIPanelVisible
        {
            get
            {
                if (this.ViewState["IsRIPanelVisible"] == null)
                {
                    return false;
                }
                return (bool) this.ViewState["IsRIPanelVisible"];
            }
            set
            {
                this.ViewState["IsRIPanelVisible"] = value;
            }
        }
    }
}
