using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// Represents the document mode, which can be used for lookup document.
    /// </summary>
    public enum LookupDocumentViewMode
    {
        /// <summary>Items and folders.</summary>
        ItemsAndFolders = 0,

        /// <summary>Items and folders; recursively.</summary>
        ItemsAndFoldersRecursively = 1,

        /// <summary>Items only.</summary>
        ItemsOnly = 2,

        /// <summary>Items only; recursively.</summary>
        ItemsOnlyRecursively = 3,

        /// <summary>Folders only.</summary>
        FoldersOnly = 4,

        /// <summary>Folders only; recursively.</summary>
        FoldersOnlyRecursively = 5
    }
}
