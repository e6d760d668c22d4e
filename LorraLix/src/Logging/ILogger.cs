using System.Threading.Tasks;

namespace LorraLix.Logging
{
    /// <summary>
    /// Log messages are formatted by the implementation before they are written.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Formats a message and logs it.
        /// </summary>
        /// <param name="message"> The string to be logged </param>
        void Log(string message);

        /// <summary>
        /// Formats a message, logs it, and returns a task with no result.
        /// </summary>
        /// <param name="message"> The string to be logged asynchronously, and added to the return task. </param>
        /// <returns> A resulting task of the logged message. </returns>
        Task LogAsync(string message);
    }
}
