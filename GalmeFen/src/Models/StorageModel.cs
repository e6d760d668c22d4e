/*
 * Holds the result of a storage check as values fixed at construction: a token for the check,
 * whether it passed, the storage required, the shortfall, and an owner flag.
 */
namespace GalmeFen.Models;
public class StorageModel
{
    /// <summary>
    /// All values are set once here, and the private setters keep them unchanged afterwards.
    /// </summary>
    public StorageModel(Guid _storageCheckToken, bool _passed, long _storageRequired, long _storageDeficit, bool _isOwner)
    {
        StorageCheckToken = _storageCheckToken;
        Passed = _passed;
        StorageRequired = _storageRequired;
        StorageDeficit = _storageDeficit;
        IsOwner = _isOwner;
    }

    /// <summary>
    /// A check that needs no storage figures, such as before a download.
    /// </summary>
    public StorageModel(Guid _storageCheckToken, bool _passed) : this(_storageCheckToken, _passed, 0, 0, false)
    {
    }

    public Guid StorageCheckToken { get; private set; }
    public bool Passed { get; private set; }
    public long StorageRequired { get; private set; }
    public long StorageDeficit { get; private set; }
    public bool IsOwner { get; private set; }
}
