/*
 * Implements ISPObjectCollectionFactory by passing each overload's arguments unchanged to the
 * matching SPObjectCollection constructor, so callers get collections through the interface.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace RenlaLio.Layouts.RenlaLio
{
    public class SPObjectCollectionFactory : ISPObjectCollectionFactory
    {
        public SPObjectCollection NewInstance(Guid siteID)
        {
            return new SPObjectCollection(siteID);
        }

        public SPObjectCollection NewInstance(IEnumerable<string> collection, Guid siteID)
        {
            return new SPObjectCollection(collection, siteID);
        }

        public SPObjectCollection NewInstance(int capacity, Guid siteID)
        {
            return new SPObjectCollection(capacity, siteID);
        }
    }
}
