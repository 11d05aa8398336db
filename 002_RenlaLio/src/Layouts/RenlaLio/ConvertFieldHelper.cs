/*
 * Converts an SPField between a custom column type and a CysaRix column type by rewriting the Type
 * attribute in its schema. Subclasses supply the two target type names and all UI text. The
 * Convert_* properties pick the ConvertFrom_* or ConvertTo_* text depending on IsNewField, which
 * is true when no field was passed in. ConvertToCysaRixColumn and ConvertToCustomColumn each
 * compute the target type, update the field and then redirect the current request to a settings
 * page, so they need a live HttpContext.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Web;

namespace RenlaLio.Layouts.RenlaLio
{
    public abstract class ConvertFieldHelper
    {
        /// <summary>
        /// field may be null, which puts the helper in column-picker mode (see IsNewField).
        /// </summary>
        public ConvertFieldHelper( SPField field, SPList list )
        {
            _field = field;
            _list = list;
        }

        protected virtual void AfterFieldConvertedToCysarixColumn( SPField field )
        {
            // Sends the browser to the field edit page for the converted field, passing the
            // URL-encoded list ID and the field's internal name.
            SPUtility.Redirect( string.Format( "{0}/_layouts/FldEditEx.aspx?List={1}&Field={2}", List.ParentWeb.Url, SPHttpUtility.UrlKeyValueEncode( List.ID ), field.InternalName ), SPRedirectFlags.None, HttpContext.Current );
        }

        protected virtual void AfterFieldConvertedToCustomColumn( SPField field )
        {
            // Returns to the settings page of the same list.
            SPUtility.Redirect( string.Format( "{0}/_layouts/listedit.aspx?List={1}", List.ParentWeb.Url, SPHttpUtility.UrlKeyValueEncode( List.ID ) ), SPRedirectFlags.None, HttpContext.Current );
        }

        protected internal virtual bool CanFieldBeConvertedToCysaRixColumn( SPField field )
        {
            // Hidden and read-only fields are excluded, as are fields whose type already equals
            // the CysaRix target, compared case-insensitively.
            return !field.Hidden && !field.ReadOnlyField && !field.TypeAsString.Equals( GetNewFieldCysaRixType( field ), StringComparison.InvariantCultureIgnoreCase );
        }

        protected virtual SPField ConvertFieldTo( SPField field, string newType )
        {
            var helper = new CommonFieldHelper( field );
            // Only the Type attribute of the schema changes; Update() persists it to the list.
            helper.SetFieldAttributeValue( "Type", newType );
            field.Update();

            return field;
        }

        protected abstract string GetNewFieldCysaRixType( SPField field );

        protected abstract string GetNewFieldCustomType( SPField field );

        protected internal virtual void ConvertToCysaRixColumn( SPField field )
        {
            string newType = GetNewFieldCysaRixType( field );
            ConvertFieldTo( field, newType );

            AfterFieldConvertedToCysarixColumn( field );
        }

        protected internal virtual void ConvertToCustomColumn( SPField field )
        {
            string newType = GetNewFieldCustomType( field );
            ConvertFieldTo( field, newType );

            AfterFieldConvertedToCustomColumn( field );
        }

        /// <summary>
        /// Text of the placeholder entry that FieldConverter puts first in its column drop-down.
        /// </summary>
        protected internal abstract string Convert_ListColumns_SelectColumn { get; }

        internal string Convert_ButtonText
        {
            // With no field the ConvertFrom_ text is used, otherwise the ConvertTo_ text; the
            // other four Convert_ properties follow the same rule.
            get { return IsNewField ? ConvertFrom_ButtonText : ConvertTo_ButtonText; }
        }

        internal string Convert_ConfirmMessage
        {
            get { return IsNewField ? ConvertFrom_ConfirmMessage : ConvertTo_ConfirmMessage; }
        }

        internal string Convert_FormControlTitle
        {
            get { return IsNewField ? ConvertFrom_FormControlTitle : ConvertTo_FormControlTitle; }
        }

        internal string Convert_FormSectionDescription
        {
            get { return IsNewField ? ConvertFrom_FormSectionDescription : ConvertTo_FormSectionDescription; }
        }

        internal string Convert_FormSectionTitle
        {
            get { return IsNewField ? ConvertFrom_FormSectionTitle : ConvertTo_FormSectionTitle; }
        }

        protected abstract string ConvertFrom_ButtonText { get; }

        protected abstract string ConvertFrom_ConfirmMessage { get; }

        protected abstract string ConvertFrom_FormControlTitle { get; }

        protected abstract string ConvertFrom_FormSectionDescription { get; }

        protected abstract string ConvertFrom_FormSectionTitle { get; }

        protected abstract string ConvertTo_ButtonText { get; }

        protected abstract string ConvertTo_ConfirmMessage { get; }

        protected abstract string ConvertTo_FormControlTitle { get; }

        protected abstract string ConvertTo_FormSectionDescription { get; }

        protected abstract string ConvertTo_FormSectionTitle { get; }

        public SPField Field
        {
            get { return _field; }
        }

        public bool IsNewField
        {
            // When this is true, FieldConverter shows a column picker instead of acting on Field.
            get { return null == Field; }
        }

        public SPList List
        {
            get { return _list; }
        }

        private SPField _field;
        private SPList _list;
    }
}
