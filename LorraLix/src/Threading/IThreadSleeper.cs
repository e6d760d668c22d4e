using System.Threading.Tasks;

namespace LorraLix.Threading
{
    /// <summary>
    /// Waiting is behind an interface so callers such as SQLiteAccessRetry can swap in a sleeper
    /// that does not actually wait.
    /// </summary>
    public interface IThreadSleeper
    {
        /// <summary>
        /// Allows the program to wait a certian amount of time for the specificed time.
        /// </summary>
        /// <param name="milliseconds"> Sets how long the program should sleep. </param>
        void Sleep(int milliseconds);

        /// <summary>
        /// Allows the program to wait a certian amount of time for the specificed time asynchronously.
        /// </summary>
        /// <param name="milliseconds"> Sets how long the program should sleep. </param>
        /// <returns> Asynchronous task of the Thread sleeping. </returns>
        Task SleepAsync(int milliseconds);
    }
}
