/*
 * Final removal step for one project to be removed.
 */
namespace GalroRel.RemoveProject;

internal interface IRemoveProjectFinalise
{
  void Finalise(ProjectRemoveModel project);
}
