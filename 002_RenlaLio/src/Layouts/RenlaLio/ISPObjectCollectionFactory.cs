using System;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Collections.Generic;
using System.Web;

namespace RenlaLio.Layouts.RenlaLio
{
	/// <summary>
	/// Interface to create new SPObjectCollection instances.
	/// </summary>
	public interface ISPObjectCollectionFactory
	{
		/// <summary>
		/// Creacte a new instance from SPObjectCollection.
		/// </summary>
		SPObjectCollection NewInstance(Guid siteID);

		/// <summary>
		/// Creates a new instance from SPObjectCollection.
		/// </summary>
		/// <param name="collection">An enumeration of serialized SPObject values, to build the collection.</param>
		/// <param name="siteID">The GUID of a valid SPSite.</param>
		SPObjectCollection NewInstance(IEnumerable<string> collection, Guid siteID);

		/// <summary>
		/// Creacte a new instance from SPObjectCollection.
		/// </summary>
		/// <param name="capacity">The initial number of elements that the collection can contain.</param>
		/// <param name="siteID">The GUID of a valid SPSite.</param>
		SPObjectCollection NewInstance(Int32 capacity, Guid siteID);

	}
}
