using LorraLix.Models;

namespace LorraLix.Data
{
    /// <summary>
    /// Returns the current settings each time it is called.
    /// </summary>
    public interface ISettingsLoader
    {
        /// <summary>
        /// Retrieves the current settings.
        /// </summary>
        Settings LoadSettings();
    }
}
