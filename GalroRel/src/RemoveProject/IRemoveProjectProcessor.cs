/*
 * Removes one project described by a remove model.
 */
namespace GalroRel.RemoveProject;

internal interface IRemoveProjectProcessor
{
  void RemoveProject(ProjectRemoveModel project);
}
