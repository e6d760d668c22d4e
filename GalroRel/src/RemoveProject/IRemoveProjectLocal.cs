/*
 * Local removal step for one project to be removed.
 */
namespace GalroRel.RemoveProject;

internal interface IRemoveProjectLocal
{
  void Remove(ProjectRemoveModel project);
}
