/*
 * Pairs an update-required flag with the reply string returned by the service. Both are fixed at
 * construction.
 */
namespace GalmeFen.Product.Models;

public class UpdateCheckResult
{
    #region Constructor

    public UpdateCheckResult(bool updateRequired, string targetUpdateToken)
    {
        UpdateRequired = updateRequired;
        TargetUpdateToken = targetUpdateToken;
    }

    #endregion

    #region Properties

    public bool UpdateRequired { get; private set; }

    public string TargetUpdateToken { get; private set; }

    #endregion
}
