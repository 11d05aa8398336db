/*
 * Wraps a SharePoint web, list, folder or file as a small handle that can be written as a string
 * such as SPList:<guid>?SPWeb:<guid> and read back. Instances built from live SharePoint objects
 * record only the type and IDs. Instances built from a string parse the type and IDs lazily on
 * first access. The Web, List, Folder and File properties open the real objects on demand and
 * cache them, throwing FileNotFoundException or UnauthorizedAccessException when an object is
 * missing or not viewable. Equality and hashing compare the serialized strings. Dispose releases
 * only the SPWeb and SPSite this instance opened itself.
 */
using System;
using System.IO;
using System.Security.Permissions;

using System.Security;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.DirectoryServices;
using System.Security.Principal;
using System.DirectoryServices.AccountManagement;
using System.Collections.Generic;

namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// Represents a central object, which can hold all the necessary informations about the node.
    /// </summary>
    public class SPObject : IDisposable
    {
        /// <summary>
        /// Used to identify the serialized String of a file.
        /// </summary>
        private const string SP_FILE_KEY = "SPFile";

        /// <summary>
        /// Used to identify the serialized String of a folder.
        /// </summary>
        private const string SP_FOLDER_KEY = "SPFolder";

        /// <summary>
        /// Used to identify the serialized String of a list.
        /// </summary>
        private const string SP_LIST_KEY = "SPList";

        /// <summary>
        /// Used to identify the serialized String of a web.
        /// </summary>
        private const string SP_WEB_KEY = "SPWeb";

        /// <summary>
        /// 	Guid id of the invalid Guid
        /// </summary>
        private static readonly System.Guid INVALID_ID = new System.Guid("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF");

        /// <summary>
        /// Joins two URL parts so that one slash sits between them. For example, "/a/" plus "/b"
        /// gives "/a/b", and "/a" plus "b" gives "/a/b". TrimEnd removes every trailing slash from
        /// the first part, so "/a//" plus "/b" also gives "/a/b".
        /// </summary>
        internal static string ConcatUrls(string firstPart, string secondPart)
        {
            if (firstPart.EndsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                if (secondPart.StartsWith("/", StringComparison.OrdinalIgnoreCase))
                {
                    firstPart = firstPart.TrimEnd("/".ToCharArray());
                }
                return (firstPart + secondPart);
            }
            else if (secondPart.StartsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                return (firstPart + secondPart);
            }
            return (firstPart + "/" + secondPart);
        }
        /// <summary>
        /// Used when deserializing the string to see which item it is
        /// </summary>
        private static readonly KeyValuePair<string, ESPObjectType>[] Keys = new KeyValuePair<string, ESPObjectType>[] { new KeyValuePair<string, ESPObjectType>(SPObject.SP_WEB_KEY, ESPObjectType.SPWeb), new KeyValuePair<string, ESPObjectType>(SPObject.SP_LIST_KEY, ESPObjectType.SPList), new KeyValuePair<string, ESPObjectType>(SPObject.SP_FOLDER_KEY, ESPObjectType.SPFolder), new KeyValuePair<string, ESPObjectType>(SPObject.SP_FILE_KEY, ESPObjectType.SPFile) };

        /// <summary>
        /// The key/value separator sits between a key and its GUID, and the parameters separator
        /// sits between pairs; a serialized file reads SPFile:&lt;guid&gt;?SPWeb:&lt;guid&gt;.
        /// </summary>
        protected const string KEY_VALUE_SEPARATOR = ":";

        protected const string PARAMETERS_SEPARATOR = "?";
        /// <summary>
        /// Cached SharePoint objects and their IDs. Each ID stays Guid.Empty until a constructor
        /// sets it or its ID property parses it from _serializedValue.
        /// </summary>
        private SPFile _file;
        private Guid _fileID;

        private SPFolder _folder;
        private Guid _folderID;

        private string _iconToolTip;

        private string _iconUrl;

        private bool _isDisposed;

        private SPList _list;

        private Guid _listID;

        private Guid _listItemID;

        /// <summary>
        /// Stays null until the type is known; ObjectType parses it from the serialized prefix on
        /// first read.
        /// </summary>
        private ESPObjectType? _nodeType;

        /// <summary>
        /// Serialized representation of the current object-
        /// </summary>
        private string _serializedValue;
        /// <summary>
        /// A site taken from the request context or passed in by the caller is borrowed.
        /// _siteNeedDisposal is set only when this instance creates the SPSite from _siteID itself.
        /// </summary>
        private SPSite _site;

        private Guid _siteID;

        private bool _siteNeedDisposal;

        private SPWeb _web;

        private Guid _webID;

        /// <summary>
        /// Set whenever Web opens a web, because that SPWeb comes from OpenWeb and belongs to this
        /// instance.
        /// </summary>
        private bool _webNeedsDisposal;

        /// <summary>
        /// Creates a new SPObject instance out of SPFile object.
        /// </summary>
        /// <param name="file">A valid SPFile object.</param>
        public SPObject(SPFile file)
        {
            // The ID fields start as Guid.Empty, which the ID properties read as "not parsed yet";
            // the empty strings keep IconUrl and Serialize on their lazy paths.
            _siteID = Guid.Empty;
            _webID = Guid.Empty;
            _listID = Guid.Empty;
            _folderID = Guid.Empty;
            _fileID = Guid.Empty;
            _listItemID = Guid.Empty;
            _nodeType = null;
            _iconUrl = string.Empty;
            _iconToolTip = string.Empty;
            _serializedValue = string.Empty;

            // Only the web, site and file IDs are kept. The SPFile itself is not cached, so File
            // reopens it later through Web.GetFile.
            _webID = file.ParentFolder.ParentWeb.ID;
            _fileID = file.UniqueId;
            _siteID = file.ParentFolder.ParentWeb.Site.ID;
            _nodeType = ESPObjectType.SPFile;
        }

        /// <summary>
        /// Creates a new SPObject instance out of SPFolder object.
        /// </summary>
        /// <param name="folder">A valid SPFolder object.</param>
        public SPObject(SPFolder folder)
        {
            _siteID = Guid.Empty;
            _webID = Guid.Empty;
            _listID = Guid.Empty;
            _folderID = Guid.Empty;
            _fileID = Guid.Empty;
            _listItemID = Guid.Empty;
            _nodeType = null;
            _iconUrl = string.Empty;
            _iconToolTip = string.Empty;
            _serializedValue = string.Empty;
            // The list ID is not stored; List later finds it through Folder.ParentListId.
            _webID = folder.ParentWeb.ID;
            _folderID = folder.UniqueId;
            _siteID = folder.ParentWeb.Site.ID;
            _nodeType = ESPObjectType.SPFolder;
        }

        /// <summary>
        /// Creates a new SPObject instance out of SPList object.
        /// </summary>
        /// <param name="list">A valid SPList object.</param>
        public SPObject(SPList list)
        {
            _siteID = Guid.Empty;
            _webID = Guid.Empty;
            _listID = Guid.Empty;
            _folderID = Guid.Empty;
            _fileID = Guid.Empty;
            _listItemID = Guid.Empty;
            _nodeType = null;
            _iconUrl = string.Empty;
            _iconToolTip = string.Empty;
            _serializedValue = string.Empty;
            // The list's own ID and its web ID are exactly what SerializeListID writes out.
            _webID = list.ParentWeb.ID;
            _listID = list.ID;
            _siteID = list.ParentWeb.Site.ID;
            _nodeType = ESPObjectType.SPList;
        }

        /// <summary>
        /// Creates a new SPObject instance out of SPWeb object.
        /// </summary>
        /// <param name="web">A valid SPWeb object.</param>
        public SPObject(SPWeb web)
        {
            _siteID = Guid.Empty;
            _webID = Guid.Empty;
            _listID = Guid.Empty;
            _folderID = Guid.Empty;
            _fileID = Guid.Empty;
            _listItemID = Guid.Empty;
            _nodeType = null;
            _iconUrl = string.Empty;
            _iconToolTip = string.Empty;
            _serializedValue = string.Empty;
            // A web node needs only its own ID and its site's ID; Serialize then yields just
            // SPWeb:<guid>.
            _webID = web.ID;
            _siteID = web.Site.ID;
            _nodeType = ESPObjectType.SPWeb;
        }

        /// <summary>
        /// Creates a new SPObject instance out of an serialized string.
        /// </summary>
        /// <param name="serializedValue">A valid object description.</param>
        protected SPObject(string serializedValue)
        {
            _siteID = Guid.Empty;
            _webID = Guid.Empty;
            _listID = Guid.Empty;
            _folderID = Guid.Empty;
            _fileID = Guid.Empty;
            _listItemID = Guid.Empty;
            _nodeType = null;
            _iconUrl = string.Empty;
            _iconToolTip = string.Empty;
            _serializedValue = string.Empty;
            // No parsing happens here. The type and IDs are extracted when ObjectType or an ID
            // property is first read.
            _serializedValue = serializedValue;
        }

        /// <summary>
        /// Creates a new SPObject instance out of an serialized string and a SPSite.
        /// </summary>
        /// <param name="serializedValue">A valid object description.</param>
        /// <param name="site">A valid SPSite object.</param>
        protected SPObject(string serializedValue, SPSite site) : this(serializedValue)
        {
            // The supplied site is used as given and _siteNeedDisposal stays false, so the caller
            // still owns it and must dispose it.
            _site = site;
        }

        /// <summary>
        /// Creates a new SPObject instance out of an serialized string.
        /// </summary>
        /// <param name="serializedValue">A valid object description.</param>
        /// <param name="siteID">The GUID of a valid SPSite.</param>
        protected SPObject(string serializedValue, Guid siteID) : this(serializedValue)
        {
            // The site is opened only when Site is first needed; if this ID equals the current
            // context's site ID, that site is reused instead.
            _siteID = siteID;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Releases the SharePoint objects this instance owns, then suppresses the finalizer
            // because nothing is left for it to do.
            Dispose(true /*isDisposing*/);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposing)
        {
            // Allow dispose to run only once
            if (!_isDisposed)
            {
                // When called from the finalizer, isDisposing is false. Other managed objects may
                // already be finalized then, so they are not touched and the references are only
                // dropped.
                if (isDisposing)
                {
                    if (_webNeedsDisposal && _web != null)
                    {
                        _web.Dispose();
                        _webNeedsDisposal = false;
                    }
                    if (_siteNeedDisposal && _site != null)
                    {
                        _site.Dispose();
                        _siteNeedDisposal = false;
                    }
                }
                _web = null;
                _site = null;
                _isDisposed = true;
            }
        }

        #endregion IDisposable Members

        #region Public Methods

        /// <summary>
        /// Deserializes the internal serialized string and populates this object.
        /// </summary>
        /// <param name="serializedValue">A serialized object info.</param>
        /// <returns>Returns a new instance of SPObject.</returns>
        public static SPObject Deserialize(string serializedValue)
        {
            // Only stores the string; the type, IDs and SharePoint objects are resolved lazily,
            // against the context site.
            return new SPObject(serializedValue);
        }

        /// <summary>
        /// Deserializes the internal serialized string and populates this object.
        /// </summary>
        /// <param name="serializedValue">A serialized object info.</param>
        /// <param name="site">A SPSite instance. The SPObject will be dependent of this site.</param>
        /// <returns>Returns a new instance of SPObject.</returns>
        public static SPObject Deserialize(string serializedValue, SPSite site)
        {
            // The resulting object depends on the given site but never disposes it.
            return new SPObject(serializedValue, site);
        }

        /// <summary>
        /// Deserializes the internal serialized string and populates this object.
        /// </summary>
        /// <param name="serializedValue">A serialized object info.</param>
        /// <param name="siteID">The GUID of the parent SPSite. The SPObject will be dependent of this site.</param>
        /// <returns>Returns a new instance of SPObject.</returns>
        public static SPObject Deserialize(string serializedValue, Guid siteID)
        {
            // The site is opened by ID on demand, and this instance owns and disposes it unless it
            // matches the context site.
            return new SPObject(serializedValue, siteID);
        }

        /// <summary>
        /// Returns Guid.Empty when the value is missing or empty, and INVALID_ID when it cannot be
        /// parsed. The ID properties cache INVALID_ID, so a bad value is parsed once and then
        /// treated as no object.
        /// </summary>
        protected virtual Guid DeserializeGuidParameter(string paramName)
        {
            var result = Guid.Empty;
            var guidStr = DeserializeParameter(paramName);
            if (string.IsNullOrEmpty(guidStr))
            {
                return result;
            }
            try
            {
                // Accepts any form the Guid constructor parses, such as 32 hex digits with or
                // without hyphens or braces.
                return new Guid(guidStr);
            }
            catch (Exception)
            {
                return INVALID_ID;
            }
        }

        /// <summary>
        /// Compares the string's leading key with Keys in the order SPWeb, SPList, SPFolder,
        /// SPFile. The prefix alone decides the type, so SPList:…?SPWeb:… is a list. When nothing
        /// matches, _nodeType stays null.
        /// </summary>
        protected virtual void DeserializeObjectType()
        {
            if (!string.IsNullOrEmpty(_serializedValue))
            {
                for (var i = 0; i < Keys.Length; i++)
                {
                    if (_serializedValue.StartsWith(Keys[i].Key + KEY_VALUE_SEPARATOR))
                    {
                        _nodeType = Keys[i].Value;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first occurrence of the parameter name followed by a colon anywhere in the
        /// string, and returns the text up to the next '?' or to the end. For example, in
        /// "SPList:L?SPWeb:W", SPWeb yields "W" and SPList yields "L".
        /// </summary>
        protected virtual string DeserializeParameter(string paramName)
        {
            var retVal = string.Empty;

            if (string.IsNullOrEmpty(_serializedValue))
            {
                return retVal;
            }

            var startIndex = _serializedValue.IndexOf(paramName + KEY_VALUE_SEPARATOR);
            if (startIndex <= -1)
            {
                return retVal;
            }

            startIndex += paramName.Length + KEY_VALUE_SEPARATOR.Length;
            var nextParamIndex = _serializedValue.IndexOf(PARAMETERS_SEPARATOR, startIndex);
            var paramLength = 0;
            // With an empty value the '?' sits exactly at startIndex, so this test fails and the
            // remainder of the string is returned; DeserializeGuidParameter then cannot parse it
            // and yields INVALID_ID.
            if (nextParamIndex > startIndex)
            {
                paramLength = nextParamIndex - startIndex;
            }
            else
            {
                paramLength = _serializedValue.Length - startIndex;
            }

            return _serializedValue.Substring(startIndex, paramLength);
        }

        /// <summary>
        /// Two instances are equal when their serialized strings match ordinally. A list built from
        /// an SPList therefore equals one deserialized from the string that Serialize produced for
        /// it.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // If both are same instance, return true.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var o = obj as SPObject;
            if ((object)o == null)
            {
                return false;
            }

            return Serialize().Equals(o.Serialize(),StringComparison.Ordinal);
        }

        /// <summary>
        /// Runs only if Dispose was never called; it drops references without disposing any
        /// SharePoint object.
        /// </summary>
        ~SPObject()
        {
            Dispose(false);
        }

        /// <summary>
        /// Hashes the same string that Equals compares, so equal instances land in the same bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return Serialize().GetHashCode();
        }

        /// <summary>
        /// Sets _iconUrl according to the node type. Nothing is set when Web is null or the object
        /// cannot be loaded, which leaves _iconUrl empty so IconUrl tries again on its next read. A
        /// web uses the first item of MapWebToIcon under /_layouts/images/, a list uses its own
        /// ImageUrl, and a file is mapped from its URL and ProgID.
        /// </summary>
        protected virtual void GetIconInfo()
        {
            SPWeb web = null;
            if (Web != null)
            {
                switch (ObjectType)
                {
                    case ESPObjectType.Unknown:
                    case ESPObjectType.ALL:
                    default:
                        _iconUrl = "/_layouts/Images/warn_lg.gif";
                        break;

                    case ESPObjectType.SPWeb:
                        var webIcon = SPUtility.MapWebToIcon(Web);
                        if (webIcon != null)
                        {
                            _iconUrl = SPObject.ConcatUrls("/_layouts/images/", (string)webIcon.First);
                        }
                        else
                        {
                            _iconUrl = "/_layouts/Images/SharePointFoundation16.png";
                        }
                        break;

                    case ESPObjectType.SPList:
                        if (List != null)
                        {
                            _iconUrl = List.ImageUrl;
                        }
                        break;

                    case ESPObjectType.SPFolder:
                        if (Folder != null)
                        {
                            _iconUrl = "/_layouts/Images/folder.gif";
                        }
                        break;

                    case ESPObjectType.SPFile:
                        if (File != null)
                        {
                            web = File.ParentFolder.ParentWeb;
                            var progID = string.Empty;
                            try
                            {
                                // Reading ProgID can throw SPException; in that case an empty
                                // ProgID is passed and the icon is still mapped from the file's
                                // URL.
                                progID = File.ProgID == null ? string.Empty : File.ProgID;
                            }
                            catch (SPException)
                            {
                                progID = string.Empty;
                            }
                            _iconUrl = SPObject.ConcatUrls("/_layouts/images/", SPUtility.MapToIcon(web, File.ServerRelativeUrl, progID));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Handles a null left side without calling Equals. A non-null left side defers to Equals,
        /// which returns false for a null right side.
        /// </summary>
        public static bool operator ==(SPObject x, SPObject y)
        {
            if (ReferenceEquals(x, null))
            {
                return ReferenceEquals(y, null);
            }
            return x.Equals(y);
        }

        public static bool operator !=(SPObject x, SPObject y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Serializes the internal data.
        /// </summary>
        /// <returns>A serialized string value.</returns>
        public virtual String Serialize()
        {
            // The result is cached in _serializedValue. For a deserialized object this is the
            // original input string, returned unchanged rather than rebuilt.
            if (string.IsNullOrEmpty(_serializedValue))
            {
                switch (ObjectType)
                {
                    case ESPObjectType.Unknown:
                    case ESPObjectType.ALL:
                    default:
                        _serializedValue = string.Empty;
                        break;

                    case ESPObjectType.SPWeb:
                        _serializedValue = SerializeWebID();
                        break;

                    case ESPObjectType.SPList:
                        _serializedValue = SerializeListID();
                        break;

                    case ESPObjectType.SPFolder:
                        _serializedValue = SerializeFolderID();
                        break;

                    case ESPObjectType.SPFile:
                        _serializedValue = SerializeFileID();
                        break;
                }
            }

            return _serializedValue;
        }

        protected virtual string SerializeFileID()
        {
            return string.Concat(SP_FILE_KEY, KEY_VALUE_SEPARATOR, _fileID.ToString(), PARAMETERS_SEPARATOR, SerializeWebID());
        }

        protected virtual string SerializeFolderID()
        {
            return string.Concat(SP_FOLDER_KEY, KEY_VALUE_SEPARATOR, _folderID.ToString(), PARAMETERS_SEPARATOR, SerializeWebID());
        }

        protected virtual string SerializeListID()
        {
            return string.Concat(SP_LIST_KEY, KEY_VALUE_SEPARATOR, _listID.ToString(), PARAMETERS_SEPARATOR, SerializeWebID());
        }

        /// <summary>
        /// The site ID is never written out. Reading the string back in another site therefore
        /// needs the overload that takes a site or site ID; otherwise the context site is used.
        /// </summary>
        protected virtual string SerializeWebID()
        {
            return string.Concat(SP_WEB_KEY, KEY_VALUE_SEPARATOR, _webID.ToString());
        }

        #endregion Public Methods

        #region Properties

        /// <summary>
        /// Gets the corresponding SPFile object.
        /// </summary>
        public SPFile File
        {
            get
            {
                // Opens the file only once, and only when the ID parsed to a real GUID. Web is
                // read first, and that read may itself throw for a web that is missing or not
                // viewable.
                if (_file == null && ObjectType == ESPObjectType.SPFile && Web != null && FileID != Guid.Empty && FileID != INVALID_ID)
                {
                    SecurityUtility.RunWithoutAccessDenied(() =>
                    {
                        try
                        {
                            _file = Web.GetFile(FileID);
                        }
                        catch (SPException) { }
                        // Touching Name forces the file to load, so a missing file surfaces here
                        // as FileNotFoundException instead of later. A lookup that threw leaves none.
                        try //to trigger exceptions 
                        {
                            var c = _file?.Name;
                        }
                        catch (FileNotFoundException ex)
                        {
                            _file = null;
                            throw ex;
                        }

                        // A file that does not exist is reported as UnauthorizedAccessException,
                        // not FileNotFoundException.
                        if (_file != null && !_file.Exists)
                        {
                            _file = null;
                            throw new UnauthorizedAccessException();
                        }
                    });
                }

                return _file;
            }
        }

        protected Guid FileID
        {
            get
            {
                // Parsed only while still Guid.Empty. A missing key parses back to Guid.Empty, so
                // the lookup repeats on every read, while a bad value caches INVALID_ID.
                if (_fileID == Guid.Empty)
                {
                    _fileID = DeserializeGuidParameter(SP_FILE_KEY);
                }
                return _fileID;
            }
        }

        /// <summary>
        /// Gets the corresponding SPFolder object.
        /// </summary>
        public SPFolder Folder
        {
            get
            {
                if (_folder == null)
                {
                    // A folder node opens its folder by ID; a file node instead returns the file's
                    // parent folder.
                    if (ObjectType == ESPObjectType.SPFolder && Web != null && FolderID != Guid.Empty && FolderID != INVALID_ID)
                    {
                        SecurityUtility.RunWithoutAccessDenied(() =>
                        {
                            try
                            {
                                _folder = Web.GetFolder(FolderID);
                            }
                            catch (SPException) { }
                            try //to trigger exceptions 
                            {
                                var c = _folder?.Name;
                            }
                            catch (FileNotFoundException ex)
                            {
                                _folder = null;
                                throw ex;
                            }

                            if (_folder != null && !_folder.Exists)
                            {
                                _folder = null;
                                throw new UnauthorizedAccessException();
                            }
                        });
                    }
                    else if (ObjectType == ESPObjectType.SPFile && File != null)
                    {
                        // Title and Url then treat a file node's Folder as its parent folder.
                        _folder = File.ParentFolder;
                    }
                }

                return _folder;
            }
        }

        protected Guid FolderID
        {
            get
            {
                if (_folderID == Guid.Empty)
                {
                    _folderID = DeserializeGuidParameter(SP_FOLDER_KEY);
                }
                return _folderID;
            }
        }

        public string IconUrl
        {
            get
            {
                // An empty value means the icon has not been computed yet. Because GetIconInfo can
                // leave it empty, each later read tries again.
                if (string.IsNullOrEmpty(_iconUrl))
                {
                    GetIconInfo();
                }
                return _iconUrl;
            }
        }

        /// <summary>
        /// Get the ID of the corresponding object, if it exist
        /// </summary>
        public Guid ID
        {
            // Returns the ID that matches the node's own type, parsing it if needed; for a file
            // this is FileID, not the web ID. An unparsable value comes back as INVALID_ID.
            get
            {
                Guid result = Guid.Empty;
                switch (ObjectType)
                {
                    case ESPObjectType.Unknown:
                    case ESPObjectType.ALL:
                        return result;

                    case ESPObjectType.SPWeb:
                        return WebID;

                    case ESPObjectType.SPList:
                        return ListID;

                    case ESPObjectType.SPFolder:
                        return FolderID;

                    case ESPObjectType.SPFile:
                        return FileID;
                }
                return result;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the given node is valid.
        /// </summary>
        public virtual bool IsValide
        {
            // A node is valid when the matching property can load its object. Those getters may
            // throw rather than return null, for example when the web is not viewable.
            get
            {
                var retVal = false;

                switch (ObjectType)
                {
                    case ESPObjectType.Unknown:
                    case ESPObjectType.ALL:
                        return retVal;

                    case ESPObjectType.SPWeb:
                        return Web != null;

                    case ESPObjectType.SPList:
                        return List != null;

                    case ESPObjectType.SPFolder:
                        return Folder != null;

                    case ESPObjectType.SPFile:
                        return File != null;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Gets the corresponding SPList object.
        /// </summary>
        public SPList List
        {
            get
            {
                // Resolves the list by its own ID for a list node, or by the parent list ID for a
                // folder or file node. Any other type, including SPWeb, leaves _list null and
                // throws FileNotFoundException, just as a lookup that finds nothing does.
                if (_list == null && Web != null)
                {
                    switch (ObjectType)
                    {
                        case ESPObjectType.SPList:
                            if (ListID != Guid.Empty && ListID != INVALID_ID)
                            {
                                _list = Utility.GetListById(Web.Lists, ListID);
                            }
                            break;

                        case ESPObjectType.SPFolder:
                            if (Folder != null)
                            {
                                _list = Utility.GetListById(Web.Lists, Folder.ParentListId);
                            }
                            break;

                        case ESPObjectType.SPFile:
                            if (File != null)
                            {
                                _list = Utility.GetListById(Web.Lists, File.ParentFolder.ParentListId);
                            }
                            break;
                    }

                    if (_list == null)
                    {
                        throw new FileNotFoundException();
                    }

                    // ViewListItems permission is required. Without it the cached list is cleared,
                    // so a later read checks again.
                    if (!_list.DoesUserHavePermissions(SPBasePermissions.ViewListItems))
                    {
                        _list = null;
                        throw new UnauthorizedAccessException();
                    }
                }

                return _list;
            }
        }

        protected Guid ListID
        {
            get
            {
                if (_listID == Guid.Empty)
                {
                    _listID = DeserializeGuidParameter(SP_LIST_KEY);
                }
                return _listID;
            }
        }

        /// <summary>
        /// Gets the type of the node.
        /// </summary>
        public ESPObjectType ObjectType
        {
            get
            {
                // The type is parsed only once; constructors that take live objects set it
                // directly.
                if (!_nodeType.HasValue)
                {
                    DeserializeObjectType();
                }
                return _nodeType.Value;
            }
        }

        internal SPSite Site
        {
            get
            {
                if (_site == null)
                {
                    // A missing site ID, or one that matches the context site, reuses
                    // SPContext.Current.Site without taking ownership of it.
                    if (_siteID == Guid.Empty || _siteID == SPContext.Current.Site.ID)
                    {
                        _site = SPContext.Current.Site;
                    }
                    else
                    {
                        try
                        {
                            // A site that cannot be opened leaves _site null; Web's own catch then
                            // turns the failed OpenWeb into a null web.
                            _site = new SPSite(_siteID);
                            _siteNeedDisposal = true;
                        }
                        catch
                        {
                        }
                    }
                }
                return _site;
            }
        }

        /// <summary>
        /// Gets the object title (if it exist).
        /// </summary>
        public virtual string Title
        {
            // For a type with no matching case, the raw serialized string is returned as the
            // title.
            get
            {
                var retVal = string.Empty;

                switch (ObjectType)
                {
                    case ESPObjectType.SPWeb:
                        if (Web != null)
                        {
                            retVal = Web.Title;
                        }
                        return retVal;

                    case ESPObjectType.SPList:
                        if (List != null)
                        {
                            retVal = List.Title;
                        }
                        return retVal;

                    case ESPObjectType.SPFolder:
                        if (Folder != null)
                        {
                            retVal = Folder.Name;
                        }
                        return retVal;

                    case ESPObjectType.SPFile:
                        if (File != null)
                        {
                            retVal = File.Name;
                        }
                        return retVal;

                    default:
                        return _serializedValue;
                }
            }
        }

        /// <summary>
        /// Gets the relative URL of the object (if it exist).
        /// </summary>
        public virtual string Url
        {
            // Builds a server-relative URL by joining the web's URL with the object's web-relative
            // URL; for example, /sites/a and Shared Documents/x.docx give /sites/a/Shared
            // Documents/x.docx.
            get
            {
                var retVal = string.Empty;

                switch (ObjectType)
                {
                    case ESPObjectType.SPWeb:
                        if (Web != null)
                        {
                            retVal = Web.ServerRelativeUrl;
                        }
                        return retVal;

                    case ESPObjectType.SPList:
                        if (List != null)
                        {
                            retVal = SPUrlUtility.CombineUrl(Web.ServerRelativeUrl, List.RootFolder.Url);
                        }
                        return retVal;

                    case ESPObjectType.SPFolder:
                        if (Folder != null)
                        {
                            retVal = SPUrlUtility.CombineUrl(Web.ServerRelativeUrl, Folder.Url);
                        }
                        return retVal;

                    case ESPObjectType.SPFile:
                        if (File != null)
                        {
                            retVal = SPUrlUtility.CombineUrl(Web.ServerRelativeUrl, File.Url);
                        }
                        return retVal;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Gets the corresponding SPWeb object.
        /// </summary>
        public SPWeb Web
        {
            get
            {
                // Opens the web from Site by WebID only once. Any failure inside the lookup,
                // including the second handler passed to RunWithoutAccessDenied, leaves _web null.
                if (_web == null && WebID != Guid.Empty && WebID != INVALID_ID)
                {
                    SecurityUtility.RunWithoutAccessDenied(() =>
                    {
                        try
                        {
                            _web = Site.OpenWeb(WebID);
                        }
                        catch
                        {
                            _web = null;
                        }
                    },
                    (i) =>
                    {
                        _web = null;
                    });
                    if (_web != null)
                    {
                        // Permission is checked before existence, so a web that is not viewable
                        // throws UnauthorizedAccessException and a deleted web throws
                        // FileNotFoundException. Either way the opened web is disposed first.
                        if (!_web.DoesUserHavePermissions(SPBasePermissions.ViewListItems))
                        {
                            _web.Dispose();
                            _web = null;
                            throw new UnauthorizedAccessException();
                        }
                        if (!_web.Exists)
                        {
                            _web.Dispose();
                            _web = null;
                            throw new FileNotFoundException();
                        }
                        // Ownership is recorded only after both checks pass, because each failure
                        // path disposes the web itself.
                        _webNeedsDisposal = true;
                    }
                }
                return _web;
            }
        }

        protected Guid WebID
        {
            get
            {
                // Every serialized form contains SPWeb:<guid>, so this parse works for every node
                // type.
                if (_webID == Guid.Empty)
                {
                    _webID = DeserializeGuidParameter(SP_WEB_KEY);
                }
                return _webID;
            }
        }

        #endregion Properties
    }
}
