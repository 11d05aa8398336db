/*
 * Implements ISPObjectFactory by forwarding to SPObject. The Deserialize overloads call the static
 * SPObject.Deserialize with the same arguments. The NewInstance overloads call the SPObject
 * constructor for a file, folder, list or web. Callers that depend on the interface can therefore
 * create SPObject instances without referring to the class directly.
 */
using System;

namespace RenlaLio.Layouts.RenlaLio
{
    public class SPObjectFactory : ISPObjectFactory
    {
        public SPObject Deserialize(string serializedValue)
        {
            return SPObject.Deserialize(serializedValue);
        }

        public SPObject Deserialize(string serializedValue, Microsoft.SharePoint.SPSite site)
        {
            return SPObject.Deserialize(serializedValue, site);
        }

        public SPObject Deserialize(string serializedValue, Guid siteID)
        {
            return SPObject.Deserialize(serializedValue, siteID);
        }

        public SPObject NewInstance(Microsoft.SharePoint.SPFile file)
        {
            return new SPObject(file);
        }

        public SPObject NewInstance(Microsoft.SharePoint.SPFolder folder)
        {
            return new SPObject(folder);
        }

        public SPObject NewInstance(Microsoft.SharePoint.SPList list)
        {
            return new SPObject(list);
        }

        public SPObject NewInstance(Microsoft.SharePoint.SPWeb web)
        {
            return new SPObject(web);
        }
    }
}
