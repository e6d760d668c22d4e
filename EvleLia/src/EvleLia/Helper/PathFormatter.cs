namespace EvleLia.Helper;

internal static class PathFormatter
{
    internal static string FormatPath(string folderPath)
    {
        string path = folderPath;

        // A null path gives an empty string instead of throwing.
        if (folderPath == null) return String.Empty;

        if (folderPath.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
        {
            path = folderPath.Substring("file://".Length)
                .TrimEnd('/');
        }

        path = Uri.UnescapeDataString(path);

        return path;
    }
}
