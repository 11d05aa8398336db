// Stand-in for SharePoint's server object model: lists, items, folders, files, views, content
// types and regional settings, kept in memory per web. An item holds its values by field id; its
// Update() stores a copy in the list, and every read of Items or GetItems gives fresh copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace Microsoft.SharePoint
{
    public enum SPBaseType
    {
        GenericList = 0, DocumentLibrary = 1
    }

    public enum SPListTemplateType
    {
        GenericList = 100, DocumentLibrary = 101
    }

    public enum SPViewScope
    {
        Default = 0, Recursive = 1, RecursiveAll = 2, FilesOnly = 3
    }

    public enum PAGETYPE
    {
        PAGE_INVALID = -1, PAGE_DEFAULTVIEW = 0, PAGE_NORMALVIEW = 1, PAGE_DIALOGVIEW = 2, PAGE_VIEW = 3,
        PAGE_DISPLAYFORM = 4, PAGE_DISPLAYFORMDIALOG = 5, PAGE_EDITFORM = 6, PAGE_EDITFORMDIALOG = 7,
        PAGE_NEWFORM = 8, PAGE_NEWFORMDIALOG = 9
    }

    public enum SPCalendarType
    {
        None = 0, Gregorian = 1, Japan = 3, Taiwan = 4, Korea = 5, Hijri = 6, Thai = 7, Hebrew = 8,
        GregorianMEFrench = 9, GregorianArabic = 10, GregorianXLITEnglish = 11, GregorianXLITFrench = 12,
        KoreaJapanLunar = 14, ChineseLunar = 15, SakaEra = 16, UmAlQura = 23
    }

    public partial class SPQuery
    {
        public string Query { get; set; }

        public string ViewFields { get; set; }

        /// <summary>Only Scope="..." is read.</summary>
        public string ViewAttributes { get; set; }

        /// <summary>The folder whose items are returned; the list's root folder when null.</summary>
        public SPFolder Folder { get; set; }
    }

    /// <summary>The lists of one web.</summary>
    public partial class SPListCollection : IEnumerable
    {
        private readonly List<SPList> _lists = new List<SPList>();

        internal SPListCollection(SPWeb web)
        {
            Web = web;
        }

        internal SPWeb Web { get; set; }

        public int Count
        {
            get { return _lists.Count; }
        }

        public SPList this[Guid uniqueID]
        {
            get
            {
                foreach (SPList list in _lists)
                {
                    if (list.ID == uniqueID)
                    {
                        return list;
                    }
                }
                throw new SPException("List does not exist.");
            }
        }

        public SPList this[string strListName]
        {
            get
            {
                SPList list = TryGetList(strListName);
                if (list == null)
                {
                    throw new ArgumentException("List '" + strListName + "' does not exist.");
                }
                return list;
            }
        }

        public SPList TryGetList(string listTitle)
        {
            foreach (SPList list in _lists)
            {
                if (string.Equals(list.Title, listTitle, StringComparison.OrdinalIgnoreCase))
                {
                    return list;
                }
            }
            return null;
        }

        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            if (TryGetList(title) != null)
            {
                throw new SPException("A list with the title '" + title + "' already exists.");
            }
            SPList list = new SPList(this, title, templateType == SPListTemplateType.DocumentLibrary ? SPBaseType.DocumentLibrary : SPBaseType.GenericList);
            _lists.Add(list);
            return list.ID;
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPList>(_lists).GetEnumerator();
        }
    }

    public partial class SPList
    {
        /// <summary>The built-in columns every list gets, with SharePoint's field ids.</summary>
        private static readonly string[] BaseFields =
        {
            "<Field ID='{1d22ea11-1e32-424e-89ab-9fedbadb6ce1}' Name='ID' DisplayName='ID' Type='Counter' ReadOnly='TRUE'/>",
            "<Field ID='{fa564e0f-0c70-4ab9-b863-0177e6ddd247}' Name='Title' DisplayName='Title' Type='Text' Required='TRUE'/>",
            "<Field ID='{82642ec8-ef9b-478f-acf9-31f7d45fbc31}' Name='LinkTitle' DisplayName='Title' Type='Computed' ReadOnly='TRUE' DisplayNameSrcField='Title'/>",
            "<Field ID='{bc91a437-52e7-49e1-8c4e-4698904b2b6d}' Name='LinkTitleNoMenu' DisplayName='Title' Type='Computed' ReadOnly='TRUE' DisplayNameSrcField='Title'/>",
            "<Field ID='{03e45e84-1992-4d42-9116-26f756012634}' Name='ContentTypeId' DisplayName='Content Type ID' Type='ContentTypeId' Hidden='TRUE' ReadOnly='TRUE'/>",
            "<Field ID='{c042a256-787d-4a6f-8a8a-cf6ab767f12d}' Name='ContentType' DisplayName='Content Type' Type='Computed' ReadOnly='TRUE'/>",
            "<Field ID='{8c06beca-0777-48f7-91c7-6da68bc07b69}' Name='Created' DisplayName='Created' Type='DateTime' ReadOnly='TRUE'/>",
            "<Field ID='{28cf69c5-fa48-462a-b5cd-27b6f9d2bd5f}' Name='Modified' DisplayName='Modified' Type='DateTime' ReadOnly='TRUE'/>",
            "<Field ID='{1df5e554-ec7e-46a6-901d-d85a3881cb18}' Name='Author' DisplayName='Created By' Type='User' List='UserInfo' ReadOnly='TRUE'/>",
            "<Field ID='{d31655d1-1d5b-4511-95a1-7a09e9b75bf2}' Name='Editor' DisplayName='Modified By' Type='User' List='UserInfo' ReadOnly='TRUE'/>",
            "<Field ID='{67df98f4-9dec-48ff-a553-29bece9c5bf4}' Name='Attachments' DisplayName='Attachments' Type='Attachments'/>"
        };

        private readonly SPListCollection _lists;
        private readonly SortedDictionary<int, SPListItem> _rows = new SortedDictionary<int, SPListItem>();
        private int _lastId;

        internal SPList(SPListCollection lists, string title, SPBaseType baseType)
        {
            _lists = lists;
            ID = Guid.NewGuid();
            Title = title;
            BaseType = baseType;
            EnableAttachments = baseType != SPBaseType.DocumentLibrary;
            Fields = new SPFieldCollection(this, null);
            foreach (string schema in BaseFields)
            {
                Fields.AddExisting(SPField.Create(Fields, schema));
            }
            string urlName = title.Replace(" ", "");
            RootFolder = new SPFolder(lists.Web, this, null, urlName, baseType == SPBaseType.DocumentLibrary ? urlName : "Lists/" + urlName);
            ContentTypes = new SPContentTypeCollection();
            ContentTypes.Add(new SPContentType(baseType == SPBaseType.DocumentLibrary ? "0x0101" : "0x01", baseType == SPBaseType.DocumentLibrary ? "Document" : "Item", Fields));
            ContentTypes.Add(new SPContentType("0x0120", "Folder", Fields));
            Views = new SPViewCollection();
            Views.Add("All Items", new StringCollection(), "", 30, true, true);
        }

        public Guid ID { get; private set; }

        public string Title { get; set; }

        public SPBaseType BaseType { get; private set; }

        public bool EnableAttachments { get; set; }

        public SPFieldCollection Fields { get; private set; }

        public SPFolder RootFolder { get; private set; }

        public SPContentTypeCollection ContentTypes { get; private set; }

        public SPViewCollection Views { get; private set; }

        public SPWeb ParentWeb
        {
            get { return _lists.Web; }
        }

        public string ImageUrl
        {
            get { return BaseType == SPBaseType.DocumentLibrary ? "/_layouts/images/itdl.png" : "/_layouts/images/itgen.png"; }
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            // This always answers with the web's permissions. SharePoint checks the list's own
            // permissions, which differ from the web's when the list breaks role inheritance.
            return ParentWeb.DoesUserHavePermissions(permissionMask);
        }

        /// <summary>Copies of all stored items (folders included), by ID.</summary>
        public SPListItemCollection Items
        {
            get
            {
                List<SPListItem> items = new List<SPListItem>();
                // Folder items are included here. SharePoint's Items leaves folders out, and
                // SPList.Folders returns them.
                foreach (SPListItem row in _rows.Values)
                {
                    items.Add(row.Clone());
                }
                return new SPListItemCollection(this, items);
            }
        }

        public SPListItem GetItemById(int id)
        {
            SPListItem row;
            if (!_rows.TryGetValue(id, out row))
            {
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            }
            return row.Clone();
        }

        /// <summary>
        /// Items of the query's folder and scope (ViewAttributes Scope) for which its CAML Where
        /// holds; all of them when the query has no Where.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            // Only the query's Where, its Folder and the Scope attribute are used here; items
            // always come in ID order. SharePoint sorts by the query's OrderBy and returns only
            // the fields named in ViewFields.
            System.Xml.XmlElement where = CamlWhere.Parse(query.Query);
            SPFolder folder = query.Folder ?? RootFolder;
            Match scopeMatch = Regex.Match(query.ViewAttributes ?? "", "Scope\\s*=\\s*[\"']?(\\w+)");
            string scope = scopeMatch.Success ? scopeMatch.Groups[1].Value : "";
            List<SPListItem> items = new List<SPListItem>();
            foreach (SPListItem row in _rows.Values)
            {
                bool isFolder = row.Folder != null;
                bool directly = row.ParentFolder.UniqueId == folder.UniqueId;
                bool inScope;
                switch (scope)
                {
                    case "Recursive":
                        inScope = !isFolder && row.ParentFolder.IsWithin(folder);
                        break;
                    case "RecursiveAll":
                        inScope = row.ParentFolder.IsWithin(folder);
                        break;
                    case "FilesOnly":
                        inScope = !isFolder && directly;
                        break;
                    default:
                        inScope = directly;
                        break;
                }
                if (inScope && (where == null || CamlWhere.Matches(where, row)))
                {
                    items.Add(row.Clone());
                }
            }
            return new SPListItemCollection(this, items);
        }

        /// <summary>Stores a copy of the item; a new item gets the next ID, Created and Author.</summary>
        internal void Commit(SPListItem item)
        {
            DateTime now = DateTime.Now;
            if (item.ID == 0)
            {
                item.ID = ++_lastId;
                SetIfEmpty(item, "Created", now);
                SetIfEmpty(item, "Author", CurrentUserValue());
                SetIfEmpty(item, "ContentType", item.Folder != null ? "Folder" : ContentTypes[0].Name);
                SetIfEmpty(item, "ContentTypeId", item.Folder != null ? ContentTypes[1].Id : ContentTypes[0].Id);
            }
            item["Modified"] = now;
            // Editor is kept once it is set, so a later Update by another user leaves the first
            // editor in place. SharePoint's Update sets Modified By to the current user every
            // time.
            SetIfEmpty(item, "Editor", CurrentUserValue());
            _rows[item.ID] = item.Clone();
        }

        private static void SetIfEmpty(SPListItem item, string fieldName, object value)
        {
            if (value != null && item[fieldName] == null)
            {
                item[fieldName] = value;
            }
        }

        private string CurrentUserValue()
        {
            SPUser user = ParentWeb == null ? null : ParentWeb.CurrentUser;
            return user == null ? null : new SPFieldLookupValue(user.ID, user.Name).ToString();
        }
    }

    public partial class SPListItemCollection : IEnumerable
    {
        private readonly SPList _list;
        private readonly List<SPListItem> _items;

        internal SPListItemCollection(SPList list, List<SPListItem> items)
        {
            _list = list;
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public SPListItem this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>A new item of the list's root folder; it is stored by its Update().</summary>
        public SPListItem Add()
        {
            return new SPListItem(_list, _list.RootFolder);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public partial class SPListItem
    {
        private readonly SPList _list;
        private Dictionary<Guid, object> _values = new Dictionary<Guid, object>();

        internal SPListItem(SPList list, SPFolder parentFolder)
        {
            _list = list;
            ParentFolder = parentFolder;
            Attachments = new SPAttachmentCollection();
        }

        public int ID { get; internal set; }

        public SPList ParentList
        {
            get { return _list; }
        }

        public SPFieldCollection Fields
        {
            get { return _list.Fields; }
        }

        public SPWeb Web
        {
            get { return _list.ParentWeb; }
        }

        public SPAttachmentCollection Attachments { get; private set; }

        /// <summary>The folder this item stands for, or null when it is not a folder.</summary>
        public SPFolder Folder { get; internal set; }

        internal SPFolder ParentFolder { get; private set; }

        public object this[Guid fieldId]
        {
            get { return GetValue(_list.Fields[fieldId]); }
            set { SetValue(_list.Fields[fieldId], value); }
        }

        public object this[string fieldName]
        {
            get { return GetValue(_list.Fields[fieldName]); }
            set { SetValue(_list.Fields[fieldName], value); }
        }

        internal object GetValue(SPField field)
        {
            if (field.InternalName == "ID")
            {
                return ID == 0 ? null : (object)ID;
            }
            string source = field.Attr("DisplayNameSrcField");
            if (!string.IsNullOrEmpty(source))
            {
                return this[source];
            }
            object value;
            return _values.TryGetValue(field.Id, out value) ? value : null;
        }

        /// <summary>Lookup, user and choice values are kept as their text ("1;#a", ";#x;#"), as SharePoint returns them.</summary>
        private void SetValue(SPField field, object value)
        {
            if (value != null && !(value is string) && (field is SPFieldLookup || field is SPFieldMultiChoice))
            {
                value = value.ToString();
            }
            value = WithLookupTexts(field, value);
            _values[field.Id] = value;
        }

        public void Update()
        {
            _list.Commit(this);
        }

        internal SPListItem Clone()
        {
            SPListItem copy = new SPListItem(_list, ParentFolder);
            copy.ID = ID;
            copy.Folder = Folder;
            copy._values = new Dictionary<Guid, object>(_values);
            copy.Attachments = Attachments.Clone();
            return copy;
        }
    }

    /// <summary>The files attached to an item, by name; they are stored with the item's Update().</summary>
    public partial class SPAttachmentCollection : IEnumerable
    {
        private readonly List<KeyValuePair<string, byte[]>> _files = new List<KeyValuePair<string, byte[]>>();

        public int Count
        {
            get { return _files.Count; }
        }

        public string this[int index]
        {
            get { return _files[index].Key; }
        }

        public void Add(string leafName, byte[] data)
        {
            foreach (KeyValuePair<string, byte[]> file in _files)
            {
                if (string.Equals(file.Key, leafName, StringComparison.OrdinalIgnoreCase))
                {
                    throw new SPException("A file with the name " + leafName + " already exists.");
                }
            }
            _files.Add(new KeyValuePair<string, byte[]>(leafName, data));
        }

        public IEnumerator GetEnumerator()
        {
            List<string> names = new List<string>();
            foreach (KeyValuePair<string, byte[]> file in _files)
            {
                names.Add(file.Key);
            }
            return names.GetEnumerator();
        }

        internal SPAttachmentCollection Clone()
        {
            SPAttachmentCollection copy = new SPAttachmentCollection();
            copy._files.AddRange(_files);
            return copy;
        }
    }

    public partial class SPFolder
    {
        private readonly SPWeb _web;
        private readonly SPList _list;
        private readonly string _name;

        internal SPFolder(SPWeb web, SPList list, SPFolder parent, string name, string url)
        {
            _web = web;
            _list = list;
            _name = name;
            ParentFolder = parent;
            Url = url;
            Exists = name != null;
            UniqueId = Exists ? Guid.NewGuid() : Guid.Empty;
            SubFolders = new SPFolderCollection(this);
            Files = new SPFileCollection(this);
        }

        public SPWeb ParentWeb
        {
            get { return _list != null ? _list.ParentWeb : _web; }
        }

        public Guid ParentListId
        {
            get { return _list == null ? Guid.Empty : _list.ID; }
        }

        internal SPList List
        {
            get { return _list; }
        }

        public Guid UniqueId { get; private set; }

        /// <summary>Throws FileNotFoundException for a folder that does not exist.</summary>
        public string Name
        {
            get
            {
                if (!Exists)
                {
                    throw new FileNotFoundException("The folder does not exist.");
                }
                return _name;
            }
        }

        public string Url { get; private set; }

        public bool Exists { get; private set; }

        public SPFolder ParentFolder { get; private set; }

        public SPFolderCollection SubFolders { get; private set; }

        public SPFileCollection Files { get; private set; }

        internal bool IsWithin(SPFolder folder)
        {
            for (SPFolder f = this; f != null; f = f.ParentFolder)
            {
                if (f.UniqueId == folder.UniqueId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>This folder and every folder below it.</summary>
        internal IEnumerable<SPFolder> AllFolders()
        {
            yield return this;
            foreach (SPFolder sub in SubFolders)
            {
                foreach (SPFolder f in sub.AllFolders())
                {
                    yield return f;
                }
            }
        }
    }

    public partial class SPFolderCollection : IEnumerable
    {
        private readonly SPFolder _parent;
        private readonly List<SPFolder> _folders = new List<SPFolder>();

        internal SPFolderCollection(SPFolder parent)
        {
            _parent = parent;
        }

        public int Count
        {
            get { return _folders.Count; }
        }

        public SPFolder this[int index]
        {
            get { return _folders[index]; }
        }

        /// <summary>A new folder; in a list it is also a list item of content type Folder.</summary>
        public SPFolder Add(string strUrl)
        {
            SPFolder folder = new SPFolder(_parent.ParentWeb, _parent.List, _parent, strUrl, _parent.Url + "/" + strUrl);
            _folders.Add(folder);
            if (_parent.List != null)
            {
                SPListItem item = new SPListItem(_parent.List, _parent);
                item.Folder = folder;
                item["Title"] = strUrl;
                item.Update();
            }
            return folder;
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPFolder>(_folders).GetEnumerator();
        }
    }

    public partial class SPFileCollection : IEnumerable
    {
        private readonly SPFolder _folder;
        private readonly List<SPFile> _files = new List<SPFile>();

        internal SPFileCollection(SPFolder folder)
        {
            _folder = folder;
        }

        public int Count
        {
            get { return _files.Count; }
        }

        public SPFile this[int index]
        {
            get { return _files[index]; }
        }

        public SPFile Add(string urlOfFile, byte[] file)
        {
            // No list item is made for the file here, and a name already in the folder is not
            // checked. In a SharePoint document library, every added file is also a list item,
            // reached through SPFile.Item.
            SPFile added = new SPFile(_folder, urlOfFile, file);
            _files.Add(added);
            return added;
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPFile>(_files).GetEnumerator();
        }
    }

    public partial class SPFile
    {
        private readonly string _name;
        private readonly byte[] _content;

        internal SPFile(SPFolder folder, string name, byte[] content)
        {
            ParentFolder = folder;
            _name = name;
            _content = content;
            Exists = name != null;
            UniqueId = Exists ? Guid.NewGuid() : Guid.Empty;
        }

        public SPFolder ParentFolder { get; private set; }

        public Guid UniqueId { get; private set; }

        public bool Exists { get; private set; }

        /// <summary>Throws FileNotFoundException for a file that does not exist.</summary>
        public string Name
        {
            get
            {
                if (!Exists)
                {
                    throw new FileNotFoundException("The file does not exist.");
                }
                return _name;
            }
        }

        public string Url
        {
            get { return ParentFolder.Url + "/" + Name; }
        }

        public string ServerRelativeUrl
        {
            get { return ParentFolder.ParentWeb.ServerRelativeUrl.TrimEnd('/') + "/" + Url; }
        }

        /// <summary>The ProgID of the program that made the document; none for uploaded bytes.</summary>
        public string ProgID { get; internal set; }

        public byte[] OpenBinary()
        {
            // This returns the stored array itself, so a caller that changes it changes the file's
            // content. SharePoint returns a new array read from the content database.
            return _content;
        }
    }

    public partial struct SPContentTypeId
    {
        private readonly string _id;

        /// <summary>A hexadecimal id such as "0x0101".</summary>
        public SPContentTypeId(string id)
        {
            if (id == null || !Regex.IsMatch(id, "^0x([0-9A-Fa-f]{2})*$"))
            {
                throw new ArgumentException("Invalid content type id: " + id);
            }
            _id = id.ToUpperInvariant().Replace("0X", "0x");
        }

        public override string ToString()
        {
            return _id;
        }

        public override bool Equals(object obj)
        {
            return obj is SPContentTypeId && ((SPContentTypeId)obj)._id == _id;
        }

        public override int GetHashCode()
        {
            return _id == null ? 0 : _id.GetHashCode();
        }
    }

    public partial class SPContentType
    {
        internal SPContentType(string id, string name, SPFieldCollection fields)
        {
            Id = new SPContentTypeId(id);
            Name = name;
            Fields = fields;
        }

        public SPContentTypeId Id { get; private set; }

        public string Name { get; set; }

        public SPFieldCollection Fields { get; private set; }
    }

    public partial class SPContentTypeCollection : IEnumerable
    {
        private readonly List<SPContentType> _types = new List<SPContentType>();

        public int Count
        {
            get { return _types.Count; }
        }

        public SPContentType this[int index]
        {
            get { return _types[index]; }
        }

        /// <summary>Null when there is no content type with that id.</summary>
        public SPContentType this[SPContentTypeId id]
        {
            get
            {
                foreach (SPContentType type in _types)
                {
                    if (type.Id.Equals(id))
                    {
                        return type;
                    }
                }
                return null;
            }
        }

        internal void Add(SPContentType type)
        {
            _types.Add(type);
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPContentType>(_types).GetEnumerator();
        }
    }

    public partial class SPView
    {
        internal SPView(string title, string query)
        {
            ID = Guid.NewGuid();
            Title = title;
            Query = query;
        }

        public Guid ID { get; private set; }

        public string Title { get; set; }

        /// <summary>The view's CAML query (Where, OrderBy) without a Query element.</summary>
        public string Query { get; set; }
    }

    public partial class SPViewCollection : IEnumerable
    {
        private readonly List<SPView> _views = new List<SPView>();

        public int Count
        {
            get { return _views.Count; }
        }

        public SPView this[Guid guid]
        {
            get
            {
                foreach (SPView view in _views)
                {
                    if (view.ID == guid)
                    {
                        return view;
                    }
                }
                throw new ArgumentException("View does not exist.");
            }
        }

        public SPView Add(string strViewName, StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged, bool bMakeViewDefault)
        {
            // Only the name and query are kept: the view fields, row limit, paging and
            // default-view flag are ignored, and no view URL is made. SharePoint applies all of
            // these to the new view.
            SPView view = new SPView(strViewName, strQuery);
            _views.Add(view);
            return view;
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPView>(_views).GetEnumerator();
        }
    }

    public partial class SPTimeZone
    {
        private readonly TimeZoneInfo _zone;

        internal SPTimeZone(TimeZoneInfo zone)
        {
            _zone = zone;
            // FindIndex gives -1 for a zone not in the system list. SharePoint numbers its time
            // zones with its own ids, which this index does not follow.
            ID = new List<TimeZoneInfo>(TimeZoneInfo.GetSystemTimeZones()).FindIndex(z => z.Id == zone.Id);
        }

        /// <summary>The zone's place in the system's list of zones.</summary>
        public int ID { get; private set; }

        public string Description
        {
            get { return _zone.DisplayName; }
        }

        public DateTime UTCToLocalTime(DateTime date)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(date, DateTimeKind.Utc), _zone);
        }
    }

    /// <summary>A web's regional settings; a new web takes them from the server's culture and time zone.</summary>
    public partial class SPRegionalSettings
    {
        internal SPRegionalSettings(CultureInfo culture)
        {
            LocaleId = (uint)culture.LCID;
            FirstDayOfWeek = (uint)culture.DateTimeFormat.FirstDayOfWeek;
            CalendarType = (short)SPCalendarType.Gregorian;
            WorkDays = 62;
            TimeZone = new SPTimeZone(TimeZoneInfo.Local);
        }

        public uint LocaleId { get; set; }

        /// <summary>Bit per day, Sunday highest: 62 is Monday to Friday.</summary>
        public short WorkDays { get; set; }

        public short CalendarType { get; set; }

        public uint FirstDayOfWeek { get; set; }

        public short AdjustHijriDays { get; set; }

        public SPTimeZone TimeZone { get; set; }
    }

    /// <summary>What a web keeps of lists and columns; kept by web ID, so every SPWeb object of one web shares it.</summary>
    internal partial class SPWebListsStore
    {
        private static readonly Dictionary<Guid, SPWebListsStore> Stores = new Dictionary<Guid, SPWebListsStore>();

        internal SPListCollection Lists;
        internal SPFieldCollection AvailableFields;
        internal SPContentTypeCollection AvailableContentTypes;
        internal SPRegionalSettings RegionalSettings;

        internal static SPWebListsStore Of(SPWeb web)
        {
            lock (Stores)
            {
                SPWebListsStore store;
                if (!Stores.TryGetValue(web.ID, out store))
                {
                    store = new SPWebListsStore();
                    store.Lists = new SPListCollection(web);
                    store.AvailableFields = new SPFieldCollection(null, web);
                    store.AvailableContentTypes = new SPContentTypeCollection();
                    SPFieldCollection itemFields = new SPFieldCollection(null, web);
                    itemFields.AddExisting(SPField.Create(itemFields, "<Field ID='{fa564e0f-0c70-4ab9-b863-0177e6ddd247}' Name='Title' DisplayName='Title' Type='Text' Required='TRUE'/>"));
                    store.AvailableContentTypes.Add(new SPContentType("0x01", "Item", itemFields));
                    store.AvailableContentTypes.Add(new SPContentType("0x0101", "Document", itemFields));
                    store.AvailableContentTypes.Add(new SPContentType("0x0120", "Folder", itemFields));
                    store.RegionalSettings = new SPRegionalSettings(CultureInfo.CurrentCulture);
                    Stores[web.ID] = store;
                }
                store.Lists.Web = web;
                store.AvailableFields.Web = web;
                return store;
            }
        }
    }

    public partial class SPWeb
    {
        public SPListCollection Lists
        {
            get { return SPWebListsStore.Of(this).Lists; }
        }

        /// <summary>The web's site columns.</summary>
        public SPFieldCollection AvailableFields
        {
            get { return SPWebListsStore.Of(this).AvailableFields; }
        }

        public SPContentTypeCollection AvailableContentTypes
        {
            get { return SPWebListsStore.Of(this).AvailableContentTypes; }
        }

        public SPRegionalSettings RegionalSettings
        {
            get { return SPWebListsStore.Of(this).RegionalSettings; }
        }

        public CultureInfo Locale
        {
            get { return CultureInfo.GetCultureInfo((int)RegionalSettings.LocaleId); }
        }

        /// <summary>The file of any list of the web; a file whose Exists is false when there is none.</summary>
        public SPFile GetFile(Guid uniqueId)
        {
            foreach (SPList list in Lists)
            {
                foreach (SPFolder folder in list.RootFolder.AllFolders())
                {
                    foreach (SPFile file in folder.Files)
                    {
                        if (file.UniqueId == uniqueId)
                        {
                            return file;
                        }
                    }
                }
            }
            return new SPFile(null, null, null);
        }

        /// <summary>The folder of any list of the web; a folder whose Exists is false when there is none.</summary>
        public SPFolder GetFolder(Guid uniqueId)
        {
            foreach (SPList list in Lists)
            {
                foreach (SPFolder folder in list.RootFolder.AllFolders())
                {
                    if (folder.UniqueId == uniqueId)
                    {
                        return folder;
                    }
                }
            }
            return new SPFolder(this, null, null, null, null);
        }
    }

    public partial class SPContext
    {
        /// <summary>The list named by the request's List parameter (its id), or null.</summary>
        public SPList List
        {
            get
            {
                HttpContext context = HttpContext.Current;
                string listId = context == null ? null : context.Request.QueryString["List"];
                Guid id;
                if (Web == null || !Guid.TryParse(listId, out id))
                {
                    return null;
                }
                foreach (SPList list in Web.Lists)
                {
                    if (list.ID == id)
                    {
                        return list;
                    }
                }
                return null;
            }
        }

        public SPRegionalSettings RegionalSettings
        {
            get { return Web == null ? null : Web.RegionalSettings; }
        }
    }
}
