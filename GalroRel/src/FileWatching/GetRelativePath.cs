/*
 * Removes the project root, and its upper-case form, from a full path, then drops one leading
 * separator. Example: "C:\P\src\a.cs" with root "C:\P" becomes "src\a.cs".
 */
namespace GalroRel.FileWatching;

internal class GetRelativePath : IGetRelativePath
{
    public string GetPath(string fullPath, string pathRoot)
    {
        string folderPath = fullPath.Replace(pathRoot, "");
        folderPath = folderPath.Replace(pathRoot.ToUpper(), "");
        if (folderPath.StartsWith(System.IO.Path.DirectorySeparatorChar))
        {
            folderPath = folderPath[1..];
        }
        return folderPath;
    }
}
