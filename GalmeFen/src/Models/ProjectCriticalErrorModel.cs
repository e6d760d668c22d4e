/*
 * Carries one transfer outcome: whether it was critical, whether it was an upload, and the amount
 * transferred, all fixed once constructed.
 */
using GalmeFen.Helper;

namespace GalmeFen.Models;

public class ProjectCriticalErrorModel
{
    #region Constructor

    public ProjectCriticalErrorModel(bool _isCritical, bool _isUpload, long _transferAmount)
    {
        IsCritical = _isCritical;
        IsUpload = _isUpload;
        TransferAmount = _transferAmount;
    }

    #endregion

    #region Properties

    public bool IsCritical { get; private set; }

    public bool IsUpload { get; private set; }

    public long TransferAmount { get; private set; }

    #endregion
}
