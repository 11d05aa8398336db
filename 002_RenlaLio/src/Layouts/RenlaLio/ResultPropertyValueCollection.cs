/*
 * Holds a fixed, read-only list of result values copied from an array, where a null array gives an
 * empty list. The indexer throws any Exception stored as a value instead of returning it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace RenlaLio.Layouts.RenlaLio
{
    public class ResultPropertyValueCollection : ReadOnlyCollectionBase
    {
        // Methods
        internal ResultPropertyValueCollection(object[] values)
        {
            if (values == null)
            {
                values = new object[0];
            }
            base.InnerList.AddRange(values);
        }

        public bool Contains(object value)
        {
            return base.InnerList.Contains(value);
        }

        public void CopyTo(object[] values, int index)
        {
            base.InnerList.CopyTo(values, index);
        }

        public int IndexOf(object value)
        {
            return base.InnerList.IndexOf(value);
        }

        // Properties
        public object this[int index]
        {
            get
            {
                object item = base.InnerList[index];
                // Only the indexer rethrows; Contains, IndexOf, CopyTo and enumeration hand out a
                // stored Exception as an ordinary object.
                if (item is Exception)
                {
                    throw (Exception)item;
                }
                return item;
            }
        }
    }

}
