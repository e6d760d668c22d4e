using System.Collections.ObjectModel;

#if WINDOWS
using Pelmerex.Platforms.Windows.Utils;
using LorraLix.Utils.Files;
#endif

namespace EvleLia;

public partial class MainPage : ContentPage
{
    public ObservableCollection<GalmeFen.Models.ProjectUserModel> Users = [
        new ()
        {
            Name = "Jane Sample",
            Email = "jane.sample@mail.example",
            DeviceName = "SM-A256M",
            ShareTypeDescription = "video",
            ShareDate = "15/11/2024 08:53",
            ShareType = "media"
        },
        new ()
        {
            Name = "Jane Sample",
            Email = "jane.sample@mail.example",
            DeviceName = "SM-A256M",
            ShareTypeDescription = "application",
            ShareDate = "15/11/2024 08:53:07",
            ShareType = "link"
        },
        new ()
        {
            Name = "Jane Sample",
            Email = "jane.sample@mail.example",
            DeviceName = "SM-A256M",
            ShareTypeDescription = "image",
            ShareDate = "15/11/2024 08:53:06",
            ShareType = "media"
        },
        new ()
        {
            Name = "Jane Sample",
            Email = "jane.sample@mail.example",
            DeviceName = "SM-A256M",
            ShareTypeDescription = "media",
            ShareDate = "15/11/2024 08:54",
            ShareType = "media"
        },
        new ()
        {
            Name = "Jane Sample",
            Email = "jane.sample@mail.example",
            DeviceName = "SM-A256M",
            ShareTypeDescription = "image",
            ShareDate = "15/11/2024 08:55",
            ShareType = "media"
        }
    ];
}
