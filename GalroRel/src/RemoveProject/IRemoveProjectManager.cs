namespace GalroRel.RemoveProject;

//---------------------------------
// Setup for remove projects
//---------------------------------
internal interface IRemoveProjectManager
{
  /// <summary>
  /// Setup starts the removal work and Dispose stops it.
  /// </summary>
  void Setup();
  void Dispose();
}
