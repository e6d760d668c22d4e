/*
 * Defines the three outcomes a file block validation can report.
 */
namespace ZenvoLix.Transfer.Download
{
    internal enum FileBlockResults
    {
        ReadyToProcess, Complete, Failed
    }
}
