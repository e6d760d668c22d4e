/*
 * Shared date-time pattern with millisecond precision for formatting timestamps.
 */
namespace LorraLix.DataProcessing
{
    public static class Formatting
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
    }
}
