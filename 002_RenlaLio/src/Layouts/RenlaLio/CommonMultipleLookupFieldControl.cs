/*
 * Fills the multiple-lookup picker from the DataSource of the control's CommonLookupField. After
 * the base control builds its child controls, UpdatePicker finds the GroupedItemPicker with id
 * "MultiLookupPicker" in the template container and clears it. It then adds every data row whose
 * text is not empty. Finally it marks as selected the rows whose ids appear in ItemIds. Setting
 * Value runs UpdatePicker again, so the selection follows the new value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Web.UI;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace RenlaLio.Layouts.RenlaLio
{
    public class CommonMultipleLookupFieldControl : MultipleLookupField
    {
        /// <summary>
		/// Creates the child controls and sets up GroupedItemPicker data.
		/// </summary>
		protected override void CreateChildControls()
        {
            // Must run first: UpdatePicker looks up the picker inside the template container,
            // which the base control builds here.
            base.CreateChildControls();

            TryCatch.Run
                (
                delegate()
                {
                    this.UpdatePicker();
                }
                );
        }

        /// <summary>
        /// Resolves how content of the CommonLookupField is rendered.
        /// </summary>
        /// <param name="writer">The HTML writer.</param>
        protected virtual void OwnRender(HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        /// <summary>
        /// Resets and reinitializes the data source of the GroupedItemPicker.
        /// </summary>
        protected virtual void UpdatePicker()
        {
            // The cast throws InvalidCastException if the control is bound to any field type other
            // than CommonLookupField.
            CommonLookupField lookupField = (CommonLookupField)this.Field;

            DataView data = lookupField.DataSource;

            GroupedItemPicker multiLookupPicker
                = this.TemplateContainer.FindControl("MultiLookupPicker") as GroupedItemPicker;

            // If the picker or the data view is missing, the picker keeps whatever the base
            // control put in it.
            if (null != multiLookupPicker && null != data)
            {
                multiLookupPicker.Clear();

                // Holds the display text of each item that is both present in the data and listed
                // in ItemIds. An id in ItemIds with no matching row, or whose row has empty text,
                // is never selected.
                Dictionary<int, string> selectedItems
                    = new Dictionary<int, string>(this.ItemIds.Count);

                IEnumerator iterator = data.GetEnumerator();

                while (iterator.MoveNext())
                {
                    DataRowView dataRowView = (DataRowView)iterator.Current;

                    // The ValueField column must hold a boxed int, otherwise this cast throws.
                    int itemId = (int)dataRowView["ValueField"];

                    string idValue = itemId.ToString(CultureInfo.InvariantCulture);

                    string textValue = (string)dataRowView["TextField"];

                    // Rows with null or empty text are neither offered nor selectable.
                    if (!string.IsNullOrEmpty(textValue))
                    {
                        if (lookupField.PrependId)
                        {
                            textValue = SPResource.GetString("PrependIdFormat", new object[] { idValue, textValue });
                        }

                        multiLookupPicker.AddItem(idValue, textValue, " ", " ");

                        if (this.ItemIds.Contains(itemId))
                        {
                            selectedItems[itemId] = textValue;
                        }
                    }
                }

                // Selections are added in ItemIds order, not data order. For example, ItemIds [7,
                // 3] with rows 3 then 7 selects 7 first, then 3.
                for (int i = 0; i < this.ItemIds.Count; i++)
                {
                    int id = this.ItemIds[i];

                    if (selectedItems.ContainsKey(id))
                    {
                        multiLookupPicker.AddSelectedItem(id.ToString(CultureInfo.InvariantCulture), selectedItems[id]);
                    }
                }
            }
        }

        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = value;
                UpdatePicker();
            }
        }
    }
}
