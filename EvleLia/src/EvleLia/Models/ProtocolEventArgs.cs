namespace EvleLia.Models;

/// <summary>
/// A protocol link received at launch or from a second instance, split into its type and its
/// named arguments.
/// </summary>
public class ProtocolEventArgs : EventArgs
{
    public ProtocolEventArgs(ProtocolTypes protocolType, Dictionary<string, string> protocolArgs)
    {
        ProtocolType = protocolType;
        ProtocolArgs = protocolArgs;
    }

    public ProtocolTypes ProtocolType { get; private set; }
    public Dictionary<string, string> ProtocolArgs { get; private set; }
}
