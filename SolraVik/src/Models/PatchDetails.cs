/*
 * Holds one manifest entry: its version identifiers, flags for whether it ships core and resource
 * archives, and the temp folders where those archives are saved and extracted. The retriever, both
 * processors, the finaliser and cleanup all read these paths, so they depend on this folder
 * layout.
 */
using LorraLix.Models;


namespace SolraVik.Models
{

    internal class PatchDetails
    {

        internal string VersionToken { get; private set; }

        internal string VersionNumber { get; private set; }

        internal bool HasCore { get; private set; }

        internal bool RequiresCore { get; private set; }
        
        internal bool HasResources { get; private set; }
        
        /// <summary>
        /// The manifest does not supply this flag; the manifest retriever sets it afterwards by
        /// scanning entries from last to first.
        /// </summary>
        internal bool ApplyCore { get; set; } = false;


        internal string PatchPath { get; private set; }

        internal string CorePath { get; private set; }

        internal string ResourcesPath { get; private set; }



        internal PatchDetails(string versionToken, 
                              string versionNumber, 
                              bool hasCore, 
                              bool requiresCore, 
                              bool hasResources,
                              Settings settings)
        {
            VersionToken = versionToken;
            VersionNumber = versionNumber;
            HasCore = hasCore;
            RequiresCore = requiresCore;
            HasResources = hasResources;

            // Example: temp folder T and token X give T/Patch/X, with archives under
            // T/Patch/X/Core and T/Patch/X/Resources; cleanup deletes T/Patch/X after each patch
            // and T/Patch at the end.
            PatchPath = Path.Combine(settings.TempFolderPath, "Patch", versionToken);
            CorePath = Path.Combine(PatchPath, "Core");
            ResourcesPath = Path.Combine(PatchPath, "Resources");
        }

    }

}
