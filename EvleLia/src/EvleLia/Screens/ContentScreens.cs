/*
 * String keys for content screens, each prefixed "Content_". Five of them share a base name with a
 * MenuScreens key, while ManageProjectsSummary, Login, Subscribe and PrepareUpdate have no menu
 * key.
 */
namespace EvleLia.Screens;

internal static class ContentScreens
{
    internal const string UploadsAndDownloads = "Content_UploadsAndDownloads";
    internal const string ManageProjects = "Content_ManageProjects";
    internal const string ManageProjectsSummary = "Content_ManageProjectsSummary";
    internal const string ShareProject = "Content_ShareProject";
    internal const string AttachProject = "Content_AttachProject";
    internal const string About = "Content_About";
    internal const string Login = "Content_Login";
    internal const string Subscribe = "Content_Subscribe";
    internal const string PrepareUpdate = "Content_PrepareUpdate";
}
