using System;
using System.IO;
using System.Linq;
using GalroRel.Models;

namespace GalroRel.FileWatching
{
    internal class CheckExcluded : ICheckExcluded
    {
        /// <summary>
        /// The rules are checked in order and the first match wins. Folder rules are prefixes of
        /// objectPath, extension rules are suffixes, and file rules must equal the whole path, all
        /// ignoring case. A folder rule without a trailing separator also matches siblings that
        /// share the same prefix.
        /// </summary>
        public bool IsExcluded(string objectPath, ExclusionRules rules)
        {
            // Does it match a folder rule?
            if (rules.FolderRules.FirstOrDefault(stringToCheck => objectPath.StartsWith(stringToCheck, StringComparison.OrdinalIgnoreCase)) != null)
            {
                return true;
            }

            // Does it match an extension rule?
            if (rules.ExtensionRules.FirstOrDefault(extensionToCheck => objectPath.EndsWith(extensionToCheck, StringComparison.OrdinalIgnoreCase)) != null)
            {
                return true;
            }

            // Does it match a file name?
            if (rules.FileRules.FirstOrDefault(fileToCheck => objectPath.Equals(fileToCheck, StringComparison.OrdinalIgnoreCase)) != null)
            {
                return true;
            }

            // Is it a file or a folder with a space at the end? (Should never get this but just in case)
            if (objectPath.EndsWith(' ') || objectPath.Contains(" " + Path.DirectorySeparatorChar))
            {
                return true;
            }

            return false;
        }
    }
}
