/*
 * Describes one changed item queued for upload: its kind, relative path, status text, size and
 * modified date. Each value is stored as given and cannot change afterwards.
 */
namespace GalmeFen.Models;

public class ProjectTransferItemModel
{
    #region Constructor

    public ProjectTransferItemModel(string _itemType, string _relativePath, string _status, long _size, string _modifiedDate)
    {
        // The item type is free text; ProjectUploadItemsRetrieve fills it with Folder or File.
        ItemType = _itemType;
        RelativePath = _relativePath;
        Status = _status;
        Size = _size;
        ModifiedDate = _modifiedDate;
    }

    #endregion

    #region Properties

    public string ItemType { get; private set; }

    public string RelativePath { get; private set; }

    public string Status { get; private set; }

    public long Size { get; private set; }

    public string ModifiedDate { get; private set; }

    #endregion
}
