namespace ZenvoLix.Transfer.Shared;

/// <summary>
/// Represents an Error show to the user.
/// </summary>
public readonly struct ErrorData
{
    /// <summary>
    /// The Error Code.
    /// </summary>
    internal readonly string ErrorCode;

    /// <summary>
    /// Whether the error is critical or not.
    /// Non-critical Errors doesn't stop the syncing
    /// process, and are only shown to the user for
    /// reference purposes.
    /// </summary>
    internal readonly bool IsCritical;

    /// <summary>
    /// Initializes a new instance of ErrorData.
    /// </summary>
    /// <param name="errorCode">
    /// The Error Code.
    /// </param>
    /// <param name="isCritical">
    /// Whether the error is critical or not.
    /// </param>
    internal ErrorData(string errorCode, bool isCritical)
    {
        // An empty ErrorCode with IsCritical false is the value GetErrorData uses for no error.
        this.ErrorCode = errorCode;
        this.IsCritical = isCritical;
    }
}
