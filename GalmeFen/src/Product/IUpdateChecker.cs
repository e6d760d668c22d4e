/*
 * Contract for checking, using the settings, whether an update is available.
 */
using GalmeFen.Product.Models;
using LorraLix.Models;

namespace GalmeFen.Product
{
    public interface IUpdateChecker
    {
        Task<UpdateCheckResult> CheckForUpdateAsync(Settings settings);
    }
}
