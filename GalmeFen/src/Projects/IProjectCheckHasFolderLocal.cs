/*
 * Contract for asking whether a project user token has a local folder.
 */
namespace GalmeFen.Projects
{
    internal interface IProjectCheckHasFolderLocal
	{
		bool HasLocalFolder(Guid projectUserToken);
        Task<bool> HasLocalFolderAsync(Guid projectUserToken);
    }
}
