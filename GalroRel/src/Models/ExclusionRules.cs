/*
 * Holds three lists of exclusion rules, for folders, extensions and files, each starting empty and
 * reachable only from code inside the assembly.
 */
using System.Collections.Generic;

namespace GalroRel.Models
{
    public class ExclusionRules
    {
        internal List<string> FolderRules = new List<string>();
        internal List<string> ExtensionRules = new List<string>();
        internal List<string> FileRules = new List<string>();


        //
        // Construction
        //
        public ExclusionRules()
        {
            
        }
        
    }
    
}
