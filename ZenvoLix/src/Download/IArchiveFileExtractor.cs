/*
 * Declares how one ZipArchiveEntry is written to an output path.
 */
using System.IO.Compression;

namespace ZenvoLix.Transfer.Download
{
    internal interface IArchiveFileExtractor
    {
        void Extract(ZipArchiveEntry entry, string outputPath);
    }
}
