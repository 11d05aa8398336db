using System;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Web;

namespace RenlaLio.Layouts.RenlaLio
{
	/// <summary>
	/// Interface to create new/empty SPObject instances.
	/// </summary>
	public interface ISPObjectFactory
	{
		/// <summary>
		/// Creates a new SPObject instance out of SPFile object.
		/// </summary>
		/// <param name="file">A valid SPFile object.</param>
		SPObject NewInstance(SPFile file);

		/// <summary>
		/// Creates a new SPObject instance out of SPFolder object.
		/// </summary>
		/// <param name="folder">A valid SPFolder object.</param>
		SPObject NewInstance(SPFolder folder);

		/// <summary>
		/// Creates a new SPObject instance out of SPList object.
		/// </summary>
		/// <param name="list">A valid SPList object.</param>
		SPObject NewInstance(SPList list);

		/// <summary>
		/// Creates a new SPObject instance out of SPWeb object.
		/// </summary>
		/// <param name="web">A valid SPWeb object.</param>
		SPObject NewInstance(SPWeb web);

		/// <summary>
		/// Creates a new SPObject instance out of an serialized string.
		/// </summary>
		/// <param name="serializedValue">A valid object description.</param>
		SPObject Deserialize(string serializedValue);

		/// <summary>
		/// Creates a new SPObject instance out of an serialized string.
		/// </summary>
		/// <param name="serializedValue">A valid object description.</param>
		/// <param name="site">A valid SPSite object.</param>
		SPObject Deserialize(string serializedValue, SPSite site);

		/// <summary>
		/// Creates a new SPObject instance out of an serialized string.
		/// </summary>
		/// <param name="serializedValue">A valid object description.</param>
		/// <param name="siteID">The GUID of a valid SPSite.</param>
		SPObject Deserialize(string serializedValue, Guid siteID);

	}
}
