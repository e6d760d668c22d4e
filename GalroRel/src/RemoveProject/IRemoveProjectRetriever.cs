namespace GalroRel.RemoveProject;

//---------------------------------
// Retrieves the projects to be removed
//---------------------------------
internal interface IRemoveProjectRetriever
{
  /// <summary>
  /// Returns the projects marked for removal.
  /// </summary>
  List<ProjectRemoveModel> Retrieve();
}
