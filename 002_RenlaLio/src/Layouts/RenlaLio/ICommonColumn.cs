using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using System.Xml.Serialization;

namespace RenlaLio.Layouts.RenlaLio {
	/// <summary>
	/// Implement ICommonColumn to perform custom action after the column has been added to a list. 
	/// </summary>
	public interface ICommonColumn {
		/// <summary>
		/// OnAdded receives the options used when the column was added to the list.
		/// </summary>
		CommonFieldHelper Helper { get; }
		void OnAdded(SPAddFieldOptions op);
		void OnUpdated();		
		void Update();
	}
}
