namespace EvleLia.Models;

/// <summary>
/// One file or folder in the upload or download list of a project's summary, already formatted
/// for display. ToolTip holds the full path only when the path is long, else null.
/// </summary>
public class TransferItemModel
{
    public TransferItemModel(string itemType, string relativePath, string? toolTip, string status, string size, string modifiedDate)
    {
        ItemType = itemType;
        RelativePath = relativePath;
        ToolTip = toolTip;
        Status = status;
        Size = size;
        ModifiedDate = modifiedDate;
    }

    public string ItemType { get; private set; }
    public string RelativePath { get; private set; }
    public string? ToolTip { get; private set; }
    public string Status { get; private set; }
    public string Size { get; private set; }
    public string ModifiedDate { get; private set; }
}
