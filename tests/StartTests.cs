/*
 * Checks how the program starts. A window created through the running application lands on a Shell
 * route that depends on the stored version token and the license agreement. Command-line links
 * passed to HandToRunningInstance arrive as ProtocolEvent arguments. Both tests share one
 * application fixture through the "App" collection, so they run one at a time and settings changed
 * by one persist for the other.
 */
using System.Collections.Concurrent;
using EvleLia;
using EvleLia.Host;
using EvleLia.Models;
using GalmeFen.Product;
using LorraLix.DataAccess;
using Microsoft.Extensions.DependencyInjection;

namespace Pelmerex.Tests;

/// <summary>
/// The program's start: the page its window opens by the settings, and links a second start hands on.
/// </summary>
[Collection("App")]
public class StartTests(AppFixture fixture)
{
    string OpenWindow()
    {
        // Creates a window the way the platform would, from the fixture's services; the Shell's
        // current route, such as "//MainPage", shows which page it opened.
        IWindow window = IPlatformApplication.Current.Application.CreateWindow(new ActivationState(new MauiContext(fixture.MauiApp.Services)));
        return ((Shell)((Window)window).Page).CurrentState.Location.OriginalString;
    }

    void SetVersionToken(string versionToken)
    {
        // Rewrites the VTOKEN row of zp_Settings directly, and the next OpenWindow reads the new
        // value.
        fixture.MauiApp.Services.GetRequiredService<IDataAccessor>().Execute([new DataRequest(
            "UPDATE zp_Settings SET SettingValue = $value WHERE SettingName = 'VTOKEN'",
            [new DataParameter { Key = "$value", Value = versionToken }], null)]);
    }

    [Fact]
    public async Task TheWindowOpensTheUpdatePageForAnotherVersionTheEulaPageBeforeTheAgreementElseTheMainPage()
    {
        // With the fixture's initial settings the agreement has not been made yet.
        Assert.Equal("//EULAPage", OpenWindow());

        SetVersionToken("");
        // An empty token sends the window to the update page even though the agreement is still
        // missing, so the version check comes before the agreement check.
        Assert.Equal("//UpdatePage", OpenWindow());
        // Puts back a token that passes the check, leaving the agreement as the only gate.
        SetVersionToken("E517ABE6-51E2-4E63-ACE1-65DCBAA59024");

        await fixture.MauiApp.Services.GetRequiredService<IEULA>().AgreeAsync();
        Assert.Equal("//MainPage", OpenWindow());
    }

    [Fact]
    public void LinksHandedToTheRunningInstanceReachItsProtocolEvent()
    {
        // A blocking collection is used because the event may be raised on another thread; each
        // TryTake below waits up to 10 seconds.
        BlockingCollection<ProtocolEventArgs> received = [];
        EventHandler receive = (sender, e) => received.Add((ProtocolEventArgs)e);
        MauiProgram.ProtocolEvent += receive;
        try
        {
            // The first event taken belongs to the access-token link, so the leading non-link
            // argument raised none. A bare token host becomes FullRegistration, the
            // percent-decoded folder query of ShareFolder becomes folderpath, and a "folder" host
            // followed by a token becomes OpenFolder.
            Assert.True(Program.HandToRunningInstance(["--not-a-link", "pelmerex://6F9619FF-8B86-D011-B42D-00CF4FC964FF/",
                "pelmerex://ShareFolder?folder=/tmp/Shared%20Work", "pelmerex://ShareFolder?folder=/tmp/R%26D", "pelmerex://folderA0B1C2D3-0000-4000-8000-000000000001/"]));

            Assert.True(received.TryTake(out ProtocolEventArgs registration, 10000));
            Assert.Equal(ProtocolTypes.FullRegistration, registration.ProtocolType);
            Assert.Equal(new Dictionary<string, string> { ["accesstoken"] = "6F9619FF-8B86-D011-B42D-00CF4FC964FF" }, registration.ProtocolArgs);
            Assert.True(received.TryTake(out ProtocolEventArgs shareFolder, 10000));
            Assert.Equal(ProtocolTypes.ShareFolder, shareFolder.ProtocolType);
            Assert.Equal(new Dictionary<string, string> { ["folderpath"] = "/tmp/Shared Work" }, shareFolder.ProtocolArgs);
            // An encoded ampersand belongs to the path.
            Assert.True(received.TryTake(out shareFolder, 10000));
            Assert.Equal(new Dictionary<string, string> { ["folderpath"] = "/tmp/R&D" }, shareFolder.ProtocolArgs);
            Assert.True(received.TryTake(out ProtocolEventArgs openFolder, 10000));
            Assert.Equal(ProtocolTypes.OpenFolder, openFolder.ProtocolType);
            Assert.Equal(new Dictionary<string, string> { ["projectUserToken"] = "A0B1C2D3-0000-4000-8000-000000000001" }, openFolder.ProtocolArgs);
        }
        finally
        {
            // Unsubscribing keeps this handler from collecting events raised by later tests on the
            // shared fixture.
            MauiProgram.ProtocolEvent -= receive;
        }
    }
}
