/*
 * Shared helpers for web-form controls. They fill list controls with sorted items and set their
 * selection, search control trees by type upward or downward, render a control to an HTML string,
 * move account keys between PeopleEditor pickers and string lists, and read and write view state
 * with default values. SetViewStateValue and GetViewStateValue work as a pair: a value equal to
 * its default is never stored, and reading a missing key returns the default.
 */
namespace RenlaLio.Layouts.RenlaLio
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public static class ControlUtility
    {
        /// <summary>
        /// Decides for each field whether it is added to a field drop-down.
        /// </summary>
        public delegate bool CanFieldToBeShownForUserHanler(SPField field);

        public static void AddFieldsToDropDown(ListControl ddlList, SPFieldCollection fields, string value, CanFieldToBeShownForUserHanler handler)
        {
            AddFieldsToDropDown(ddlList, fields, value, false, handler);
        }

        /// <summary>
        /// Clears the control, optionally adds a "none" option with value "", and collects every
        /// field that handler accepts, showing its display name and using its internal name as the
        /// value. The empty option is added first, so it stays at the top and is left out of the
        /// sort.
        /// </summary>
        public static void AddFieldsToDropDown(ListControl ddlList, SPFieldCollection fields, string value, bool addEmptyOption, CanFieldToBeShownForUserHanler handler)
        {
            ddlList.Items.Clear();
            if (addEmptyOption)
            {
                ListItem item = new ListItem(SPResource.GetString("LookupFieldNoneOption", new object[0]), "");
                ddlList.Items.Add(item);
            }
            List<ListItem> items = new List<ListItem>();
            Utility.GoToAllFields(fields, f =>
            {
                if (handler(f))
                {
                    ListItem fieldItem = new ListItem
                    {
                        Text = FieldUtility.GetFieldDisplayNameForUser(f),
                        Value = f.InternalName
                    };
                    items.Add(fieldItem);
                }
            });
            AddItemToDropDown(ddlList, items, value);
        }

        public static void AddItemToDropDown(ListControl ddlList, List<ListItem> items, string value)
        {
            AddItemToDropDown(ddlList, items, value, true);
        }

        /// <summary>
        /// An empty items list changes nothing, not even the selection. When sort is true, items
        /// are sorted by Text with string.CompareTo, which uses the current culture.
        /// </summary>
        public static void AddItemToDropDown(ListControl ddlList, List<ListItem> items, string value, bool sort)
        {
            if (items.Count > 0)
            {
                if (sort)
                {
                    items.Sort((item1, item2) => item1.Text.CompareTo(item2.Text));
                }
                ddlList.Items.AddRange(items.ToArray());
                SetDropDownSelectedValue(ddlList, value);
            }
        }

        /// <summary>
        /// Clears listAccounts and then fills it with the trimmed Key of every resolved entity, so
        /// accounts the picker did not resolve are left out.
        /// </summary>
        public static void BuildAccountsFromPeoplePicker(PeopleEditor peoplePicker, List<string> listAccounts)
        {
            ArrayList resolvedEntities = peoplePicker.ResolvedEntities;
            listAccounts.Clear();
            foreach (PickerEntity entity in resolvedEntities)
            {
                listAccounts.Add(entity.Key.Trim());
            }
        }

        /// <summary>
        /// Builds picker entries that carry only a trimmed Key. A null accounts list gives an empty
        /// ArrayList.
        /// </summary>
        public static ArrayList BuildPeoplePickerEntries(List<string> accounts)
        {
            ArrayList entries = new ArrayList();
            if (accounts != null)
            {
                foreach (string userLogin in accounts)
                {
                    PickerEntity entry = new PickerEntity {
                        Key = userLogin.Trim()
                    };
                    entries.Add(entry);
                }
            }
            return entries;
        }

        /// <summary>
        /// A null input gives null and an empty list gives an empty list. Only Text and Value are
        /// copied, so the Selected, Enabled and Attributes values of the source items are not
        /// carried over.
        /// </summary>
        public static List<ListItem> CloneListItems(List<ListItem> items)
        {
            List<ListItem> newItems = null;
            if (items != null)
            {
                newItems = new List<ListItem>();
                if (0 >= items.Count)
                {
                    return newItems;
                }
                foreach (ListItem item in items)
                {
                    newItems.Add(new ListItem(item.Text, item.Value));
                }
            }
            return newItems;
        }

        public static T GetChildControlByType<T>(Control ctrlParent) where T: Control
        {
            return GetChildControlByTypeRecursive<T>(ctrlParent);
        }

        /// <summary>
        /// Searches depth-first in child order and returns the first descendant that is a T, or
        /// null. ctrlParent itself is never tested.
        /// </summary>
        private static T GetChildControlByTypeRecursive<T>(Control ctrlParent) where T: Control
        {
            T ctrlResult = default(T);
            for (int i = 0; i < ctrlParent.Controls.Count; i++)
            {
                Control item = ctrlParent.Controls[i];
                if (item is T)
                {
                    return (T) item;
                }
                ctrlResult = GetChildControlByTypeRecursive<T>(item);
                if (ctrlResult != null)
                {
                    return ctrlResult;
                }
            }
            return ctrlResult;
        }

        public static List<T> GetChildControlsByType<T>(Control ctrlParent) where T: Control
        {
            List<T> result = new List<T>();
            GetChildControlsByTypeRecursive<T>(ctrlParent, result);
            return result;
        }

        /// <summary>
        /// Unlike the single-result search, this also adds ctrlParent itself when it is a T,
        /// followed by all matching descendants in depth-first order.
        /// </summary>
        private static void GetChildControlsByTypeRecursive<T>(Control ctrlParent, List<T> result) where T: Control
        {
            if (ctrlParent is T)
            {
                result.Add((T) ctrlParent);
            }
            for (int i = 0; i < ctrlParent.Controls.Count; i++)
            {
                Control ctrl = ctrlParent.Controls[i];
                GetChildControlsByTypeRecursive<T>(ctrl, result);
            }
        }

        /// <summary>
        /// Renders the control into a string rather than to the response, so the control must be in
        /// a state where it can render at that point.
        /// </summary>
        public static string GetControlHTML(Control ctrl)
        {
            StringWriter sw = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(sw);
            ctrl.RenderControl(writer);
            writer.Close();
            return sw.GetStringBuilder().ToString();
        }

        public static T GetParentControlByType<T>(Control child) where T: Control
        {
            return GetParentControlByTypeRecursive<T>(child);
        }

        /// <summary>
        /// Walks up from the parent of ctrl, so ctrl itself is never returned, and gives null when
        /// no ancestor is a T.
        /// </summary>
        private static T GetParentControlByTypeRecursive<T>(Control ctrl) where T: Control
        {
            if (ctrl == null)
            {
                return default(T);
            }
            Control parent = ctrl.Parent;
            if (parent is T)
            {
                return (T) parent;
            }
            return GetParentControlByTypeRecursive<T>(parent);
        }

        public static T GetViewStateValue<T>(StateBag viewstate, string key, T valueDefault)
        {
            object value = viewstate[key];
            // The cast throws if the stored value is of a type other than T.
            return ((value == null) ? valueDefault : ((T) value));
        }

        /// <summary>
        /// Selects the item whose value matches. If there is no match or value is empty, it selects
        /// the first item, or -1 when the list is empty. A CheckBoxList is left unchanged, because
        /// it may have several selections.
        /// </summary>
        public static void SetDropDownSelectedValue(ListControl ddlList, string value)
        {
            ListItem item = null;
            if (!string.IsNullOrEmpty(value))
            {
                item = ddlList.Items.FindByValue(value);
            }
            if (!(ddlList is CheckBoxList))
            {
                if (item == null)
                {
                    ddlList.SelectedIndex = (0 < ddlList.Items.Count) ? 0 : -1;
                }
                else
                {
                    ddlList.SelectedIndex = ddlList.Items.IndexOf(item);
                }
            }
        }

        public static void SetViewStateValue<T>(StateBag viewstate, string key, T value, T valueDefault)
        {
            // A null value, or one equal to valueDefault, removes the key instead of storing it,
            // which keeps view state small. GetViewStateValue then gives valueDefault back.
            if ((value != null) && !value.Equals(valueDefault))
            {
                viewstate[key] = value;
            }
            else
            {
                viewstate.Remove(key);
            }
        }
    }
}
