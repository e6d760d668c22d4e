/*
 * Numbered kinds of protocol action, starting at 1, so the default value 0 matches no named
 * member.
 */
namespace EvleLia.Models;

public enum ProtocolTypes
{
    FullRegistration = 1,
    ShareFolder = 2,
    OpenFolder = 3
}
