/*
 * Platform hook that lets the user pick a folder and returns its path asynchronously.
 */
namespace EvleLia.PlatformsInterfaces;

public interface IFolderPicker
{
    public Task<string> PickFolderAsync();
}
