/*
 * Removes one project in two steps: its local rows first, then finalise. If the local removal
 * throws, finalise does not run and the exception passes to the caller.
 */
namespace GalroRel.RemoveProject;

internal class RemoveProjectProcessor : IRemoveProjectProcessor
{
    #region Properties
    private readonly IRemoveProjectLocal localRemover;
    private readonly IRemoveProjectFinalise removeProjectFinalise;
    #endregion

    #region Constructors
    public RemoveProjectProcessor(IRemoveProjectLocal _removeProjectLocal, IRemoveProjectFinalise _removeProjectFinalise)
    {
        this.localRemover = _removeProjectLocal;
        this.removeProjectFinalise = _removeProjectFinalise;
    }
    #endregion

    #region IRemoveProjectProcessor methods
    public void RemoveProject(ProjectRemoveModel project)
    {
        try
        {
            this.localRemover.Remove(project);

            this.removeProjectFinalise.Finalise(project);
        }
        catch
        {
            throw;
        }
    }
    #endregion
}
