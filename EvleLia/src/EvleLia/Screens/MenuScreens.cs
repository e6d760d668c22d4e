/*
 * String keys for menu items, each prefixed "Menu_", matching ContentScreens keys of the same base
 * name.
 */
namespace EvleLia.Screens;

internal static class MenuScreens
{
    // Menu Items:
    internal const string UploadsAndDownloads = "Menu_UploadsAndDownloads";
    internal const string ManageProjects = "Menu_ManageProjects";
    internal const string ShareProject = "Menu_ShareProject";
    internal const string AttachProject = "Menu_AttachProject";
    internal const string About = "Menu_About";
}
