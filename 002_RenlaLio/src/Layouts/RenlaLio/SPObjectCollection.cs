/*
 * Keeps serialized SPObject strings for one site, stores them as a single '|'-separated string,
 * and renders them as a JavaScript array. ToJavaScriptArrayString rebuilds each entry through the
 * object factory with the site id, passes it to a handler, and joins the non-empty results. The
 * default handler writes a DocItem constructor call for each valid object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static RenlaLio.Layouts.RenlaLio.JavaScriptSerializer;
using Microsoft.SharePoint;

namespace RenlaLio.Layouts.RenlaLio
{
    public class SPObjectCollection : List<string>
    {
        /// <summary>
        /// Serialize writes the separator after every entry, including the last, so ["a","b"]
        /// becomes "a|b|"; Deserialize drops the empty trailing piece.
        /// </summary>
        private const char OBJECT_SEPARATOR = '|';

        private ISPObjectFactory _objectFactory;

        /// <summary>
        /// Passed with each entry to the factory's Deserialize when objects are rebuilt.
        /// </summary>
        private Guid _siteID = Guid.Empty;

        public delegate string SPObjectToJavaScriptHandler(SPObject obj);

        public SPObjectCollection(Guid siteID)
        {
            _siteID = siteID;
        }

        public SPObjectCollection(IEnumerable<string> collection, Guid siteID)
            : base(collection)
        {
            _siteID = siteID;
        }

        public SPObjectCollection(int capacity, Guid siteID)
            : base(capacity)
        {
            _siteID = siteID;
        }

        public void Deserialize(string serialisedString)
        {
            if (!String.IsNullOrEmpty(serialisedString))
            {
                // Empty pieces are skipped, so "a||b|" yields two entries; these are appended to
                // any entries already in the list.
                foreach (string entry in serialisedString.Split(OBJECT_SEPARATOR))
                {
                    if (!String.IsNullOrEmpty(entry))
                    {
                        Add(entry);
                    }
                }
            }
        }

        public string Serialize()
        {
            StringBuilder output = new StringBuilder();
            foreach (string entry in this)
            {
                output.Append(entry + OBJECT_SEPARATOR);
            }

            return output.ToString();
        }

        public string SPObjectToJavaScript(SPObject obj)
        {
            string data = String.Empty;

            // Objects that are not valid produce an empty string, which ToJavaScriptArrayString
            // leaves out of the array.
            if (obj.IsValide)
            {
                // Each of the four values goes through QuoteString before being placed between
                // double quotes in the generated call.
                data =
                 string.Format("new DocItem(\"{0}\", \"{1}\", \"{2}\", \"{3}\")",
                                    JavaScriptString.QuoteString(obj.IconUrl),
                                    JavaScriptString.QuoteString(obj.Url),
                                    JavaScriptString.QuoteString(obj.Title),
                                    JavaScriptString.QuoteString(obj.Serialize())
                                    );
            }
            return data;
        }
        public string ToJavaScriptArrayString()
        {
            return
                ToJavaScriptArrayString(new SPObjectCollection.SPObjectToJavaScriptHandler(SPObjectToJavaScript));
        }
        public string ToJavaScriptArrayString(SPObjectToJavaScriptHandler handler)
        {
            if (Count > 0)
            {
                StringBuilder data = new StringBuilder();

                data.Append(@"[");
                // Marks the length just after "[" so the trailing comma is removed only when at
                // least one value was appended.
                int contentLength = data.Length;

                foreach (string objSerialized in this)
                {
                    // Each rebuilt object is disposed as soon as its handler returns.
                    using (SPObject obj = ObjectFactory.Deserialize(objSerialized, SiteID))
                    {
                        string value = handler(obj);

                        if (!String.IsNullOrEmpty(value))
                        {
                            data.Append(value);
                            data.Append(",");
                        }
                    }
                }

                // With two non-empty values the text "[x,y," becomes "[x,y]"; if every handler
                // returns empty, the result is "[]".
                if (data.Length > contentLength)
                {
                    data.Remove(data.Length - 1, 1);
                }

                data.Append(@"]");

                return data.ToString();
            }

            return @"[]";
        }

        /// <summary>
        /// Creates an SPObjectFactory on first use and reuses it afterwards; derived classes can
        /// override this to supply a different factory.
        /// </summary>
        protected virtual ISPObjectFactory ObjectFactory
        {
            get
            {
                if (_objectFactory == null)
                {
                    _objectFactory = new SPObjectFactory();
                }
                return _objectFactory;
            }
        }

        public Guid SiteID
        {
            get
            {
                return _siteID;
            }
        }
    }
}
