using EvleLia;
using Microsoft.Maui.Controls;

namespace Pelmerex.Tests;

/// <summary>
/// The pages as the Shell of the started app creates them, with the resources and elements their code names.
/// </summary>
[Collection("App")]
public class PageTests(AppFixture fixture)
{
    [Fact]
    public void AppAndStartPagesInflateWithTheStylesTheyName()
    {
        // App's resources hold the colours; a page's own resources hold the styles its handlers swap in.
        Assert.IsType<Color>(Application.Current.Resources["ZPButtonDefault"]);
        foreach (Page page in new Page[] { fixture.Page<EULAPage>("EULAPage"), fixture.Page<UpdatePage>("UpdatePage") })
        {
            foreach (string key in new[] { "ZPHeaderBackground", "ZPLogo", "ZPActionButtonUnselected", "ZPActionButtonHover", "ZPActionButtonPressed", "ZPMenuButtonBase" })
            {
                Assert.True(page.Resources.TryGetValue(key, out object style) && style is Style, key);
            }
        }
    }
}
