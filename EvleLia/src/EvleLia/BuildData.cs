/*
 * Holds fixed build constants: a version token, a product string and a pipe name, all compile-time
 * strings.
 */
namespace EvleLia;

internal static class BuildData
{
    internal const string VersionToken = "E517ABE6-51E2-4E63-ACE1-65DCBAA59024";
    internal const string ProductString = "UAT";
    internal const string PipeName = "D2915945-7A43-45E1-A1EC-3659A1229A36";
}
