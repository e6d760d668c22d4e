/*
 * Wraps a blocking Thread.Sleep and a non-blocking Task.Delay behind IThreadSleeper, registered as
 * a singleton by each storage setup.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LorraLix.Threading
{
    public class ThreadSleep : IThreadSleeper
    {
        public void Sleep(int milliseconds)
        {
            System.Threading.Thread.Sleep(milliseconds);
        }

        public async Task SleepAsync(int milliseconds)
        {
            await Task.Delay(milliseconds);
        }
    }
}
