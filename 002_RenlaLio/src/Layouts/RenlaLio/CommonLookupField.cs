using System;
using System.Data;
using System.Xml;
using Microsoft.SharePoint;

namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// Lookup field whose controls take their values from the lookup list through DataSource or the
    /// picker; LookupEditItem and UsePickerDialog are kept as custom properties.
    /// </summary>
    public class CommonLookupField : SPFieldLookup
    {
        public delegate void OpenLookupWebDelegate(SPWeb web, SPList list, SPField field);
        public delegate T OpenLookupWebWithParamsDelegate<T>(SPWeb web, SPList list, SPField field, object param);

        /// <summary>
        /// The view, document mode and folder that limit the lookup list's items.
        /// </summary>
        public class FilterParam
        {
            public string ViewId { get; set; }
            public LookupDocumentViewMode DocumentViewMode { get; set; }
            public int FolderId { get; set; }
        }

        public CommonLookupField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public CommonLookupField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        public bool LookupEditItem
        {
            get
            {
                return Convert.ToBoolean(GetCustomProperty("LookupEditItem"));
            }
        }

        public bool UsePickerDialog
        {
            get
            {
                return Convert.ToBoolean(GetCustomProperty("UsePickerDialog"));
            }
        }

        /// <summary>
        /// One row per item the picker data's query finds in the lookup list: the item id as
        /// "ValueField" and the shown field's text as "TextField".
        /// </summary>
        public DataView DataSource
        {
            get
            {
                CommonLookupPickerData data = ToPickerData();
                SPQuery query = data.GetFilterQuery();
                DataTable table = new DataTable();
                table.Columns.Add("ValueField", typeof(int));
                table.Columns.Add("TextField", typeof(string));
                OpenLookupWeb(this, delegate(SPWeb web, SPList list, SPField field)
                {
                    foreach (SPListItem item in list.GetItems(query))
                    {
                        table.Rows.Add(item.ID, Utility.GetItemValueAsText(item, field));
                    }
                });
                return table.DefaultView;
            }
        }

        public CommonLookupPickerData ToPickerData()
        {
            CommonLookupPickerData data = new CommonLookupPickerData(LookupWebId, LookupList, LookupField);
            data.ShowFields.Add(LookupField);
            return data;
        }

        public static void OpenLookupWeb(SPFieldLookup field, OpenLookupWebDelegate fn)
        {
            OpenLookupWebWithParams<bool>(field.LookupWebId, new Guid(field.LookupList), field.LookupField, delegate(SPWeb web, SPList list, SPField lookupField, object param)
            {
                fn(web, list, lookupField);
                return true;
            }, null);
        }

        public static T OpenLookupWebWithParams<T>(CommonLookupPickerData data, OpenLookupWebWithParamsDelegate<T> fn, object param)
        {
            return OpenLookupWebWithParams<T>(data.WebId, data.ListId, data.FieldName, fn, param);
        }

        /// <summary>
        /// Opens the lookup web of the current site collection and its list with elevated rights
        /// and hands them, with the list's field named fieldName, to fn. If anything fails the
        /// error is traced and default(T) is returned.
        /// </summary>
        public static T OpenLookupWebWithParams<T>(Guid webId, Guid listId, string fieldName, OpenLookupWebWithParamsDelegate<T> fn, object param)
        {
            T result = default(T);
            TryCatch.RunWithoutException(delegate
            {
                Guid siteId = SPContext.Current.Site.ID;
                SecurityUtility.RunWithElevatedPrivileges(delegate
                {
                    using (SPSite site = new SPSite(siteId))
                    {
                        using (SPWeb web = site.OpenWeb(webId))
                        {
                            SPList list = web.Lists[listId];
                            result = fn(web, list, Utility.GetFieldByInternalName(list.Fields, fieldName), param);
                        }
                    }
                });
            });
            return result;
        }

        /// <summary>
        /// Query of the document mode and folder (QueryBuilder.BuildDocumentQuery), And-ed with
        /// the Where of the view when a view id is given.
        /// </summary>
        public static SPQuery GetFilterQueryStatic(SPWeb web, SPList list, SPField field, object param)
        {
            FilterParam filter = (FilterParam)param;
            SPFolder folder = null;
            if (filter.FolderId > 0)
            {
                folder = Utility.GetListItemById(list, filter.FolderId).Folder;
            }
            SPQuery query = QueryBuilder.BuildDocumentQuery(list, folder, filter.DocumentViewMode);
            if (!string.IsNullOrEmpty(filter.ViewId))
            {
                XmlDocument viewQuery = new XmlDocument();
                viewQuery.LoadXml("<Query>" + list.Views[new Guid(filter.ViewId)].Query + "</Query>");
                XmlNode where = viewQuery.DocumentElement.SelectSingleNode("Where");
                if (where != null)
                {
                    QueryBuilder.AppendQueryOperandToQuery(query, where.InnerXml, QueryBuilder.ArithmeticOperator.And);
                }
            }
            return query;
        }
    }
}
