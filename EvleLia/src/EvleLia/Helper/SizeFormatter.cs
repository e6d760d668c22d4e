/*
 * Turns a byte count into a short text with a unit suffix, dividing by 1024 per step up to
 * yottabytes.
 */
namespace EvleLia.Helper;

internal static class SizeFormatter
{
    /// <summary>
    /// Format a byte size into a human readable string.
    /// </summary>
    /// <example>FormatByteAmount(1024) = "1.0 Kb"</example>
    /// <example>FormatByteAmount(1024 * 1024) = "1.0 Mb"</example>
    internal static string FormatByteAmount(long byteSize, int decimalPlaces = 1)
    {
        int i = 0;
        decimal dblSByte = byteSize;
        if (byteSize < 0)
        {
            // A negative size is formatted as its positive value with a leading minus sign.
            return "-" + FormatByteAmount(-byteSize, decimalPlaces);
        }
        else
        {
            // The check uses the rounded value, and the threshold of 1000 stops the number from
            // reaching four digits. Example: 1023 rounds to 1023.0, which is at least 1000, so it
            // becomes about 0.999 and prints as "1.0 Kb".
            while (Math.Round(dblSByte, decimalPlaces) >= 1000)
            {
                dblSByte /= 1024;
                i++;
            }
        }
        // The "n" format adds group separators and follows the current culture.
        return String.Format("{0:n" + decimalPlaces + "} {1}", dblSByte, _dataSuffixes[i]);
    }
    private static readonly string[] _dataSuffixes = { "b", "Kb", "Mb", "Gb", "Tb", "Pb", "Eb", "Zb", "Yb" };
}
