/*
 * Checks that the pages the started app creates carry the styles, named elements and sections
 * their code looks up, and that menu clicks and the uploads and downloads row behave. OpenMainPage
 * seeds the local database before the fixture first creates MainPage, so every test here sees the
 * same single project with 2048 bytes to download. The tests in the "App" collection share the
 * fixture, so they share one MainPage and whatever state an earlier test left on it.
 */
using System.Reflection;
using EvleLia;
using EvleLia.Models;
using GalmeFen.Helper;
using GalmeFen.Models;
using GalmeFen.Projects;
using LorraLix.DataAccess;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Pelmerex.Tests;

/// <summary>
/// The pages as the Shell of the started app creates them, with the resources and elements their code names.
/// The main page is made once, over a local project that has a download available.
/// </summary>
[Collection("App")]
public class PageTests(AppFixture fixture)
{
    /// <summary>
    /// Fixed so the list test can match the row's ProjectUserToken against the seeded project.
    /// </summary>
    const string ProjectToken = "6F1C2A9E-3B7D-4C55-9E21-0A8B7C6D5E4F";
    /// <summary>
    /// In the page's layout order: the equality check in the element test compares order as well as
    /// membership.
    /// </summary>
    static readonly string[] Sections = ["Content_UploadsAndDownloads", "Content_UpDownSummary", "Content_ManageProjects",
        "Content_ManageProjectsSummary", "Content_ShareProject", "Content_AttachProject", "Content_About", "Content_Login",
        "Content_Subscribe", "Content_PrepareUpdate"];

    MainPage OpenMainPage()
    {
        // The seeding must happen before the page's first creation, which loads the project list;
        // once the page exists it is skipped.
        if (!fixture.HasPage("MainPage"))
        {
            var services = fixture.MauiApp.Services;
            // CreateDirectory returns the existing folder if an earlier run left it, so the path
            // is stable across runs.
            string folder = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Plans")).FullName;
            // Registers the project under the fixed token, with fresh GUIDs as its other two
            // tokens, as "Plans" in that folder.
            services.GetRequiredService<IProjectRegisterLocal>().Register(new ProjectCreateModel(ProjectToken, Guid.NewGuid().ToString(),
                Guid.NewGuid().ToString(), "Plans", ProjectTypes.FileTransfer, false, folder, 0, 0, true, [], "", false));
            // A SyncDownAvailable above 0 makes the row's DownloadData Available, which shows the
            // download button.
            services.GetRequiredService<IDataAccessor>().Execute([new DataRequest("UPDATE zp_Projects SET SyncDownAvailable = 2048 WHERE ProjectUserToken = $token",
                [new DataParameter { Key = "$token", Value = ProjectToken }])]);
        }
        return fixture.Page<MainPage>("MainPage");
    }

    /// <summary>
    /// exactMatch: false accepts subclasses, so a ZPTabButton passes as a Button; a missing name
    /// yields null and fails.
    /// </summary>
    static T Named<T>(Element scope, string name) => Assert.IsType<T>(scope.FindByName(name), exactMatch: false);

    [Fact]
    public void PagesInflateWithTheStylesTheyAndTheirHandlersName()
    {
        // App's resources hold the colours; a page's own resources hold the styles its handlers swap in.
        Assert.IsType<Color>(Application.Current.Resources["ZPButtonDefault"]);
        // The EULA and update pages are checked against the same key set.
        string[] startKeys = ["ZPHeaderBackground", "ZPLogo", "ZPActionButtonUnselected", "ZPActionButtonHover", "ZPActionButtonPressed"];
        // Each word gets the "ZP" prefix, e.g. "TabSelected" becomes "ZPTabSelected".
        string[] mainKeys = [.. ("ActionButtonUnselected ActionButtonOrangeUnselected ActionButtonOrangeDisabled MenuButtonUnselected " +
            "MenuButtonHover MenuButtonPressed MenuButtonSelected ArrowButtonUnselected ArrowButtonHover ArrowButtonPressed ArrowButtonInProgress " +
            "ArrowButtonAnotherInProgress ArrowButtonDisabled ArrowButtonError BackButtonUnselected BackButtonHover BackButtonPressed " +
            "ViewButtonUnselected ViewButtonHover ViewButtonPressed CheckboxUnselected CheckboxHover CheckboxPressed CheckboxSelected " +
            "CheckboxWithTextUnselected CheckboxWithTextHover CheckboxWithTextPressed CheckboxWithTextSelected DeleteButtonUnselected " +
            "DeleteButtonHover DeleteButtonPressed NavigationButtonRoundedUnselected NavigationButtonRoundedHover NavigationButtonRoundedPressed " +
            "EntryNoText EntryWithText TabUnselected TabSelected TableContentGrid TableContentItem TableContentProjectName").Split(' ').Select(key => "ZP" + key)];
        foreach (var (page, keys) in new (Page, string[])[] { (fixture.Page<EULAPage>("EULAPage"), startKeys), (fixture.Page<UpdatePage>("UpdatePage"), startKeys), (OpenMainPage(), mainKeys) })
        {
            foreach (string key in keys)
            {
                // The message names the page and the key, so a failure shows which style is
                // missing.
                Assert.True(page.Resources.TryGetValue(key, out object style) && style is Style, page.GetType().Name + " " + key);
            }
        }
    }

    [Fact]
    public void MainPageHoldsEachElementItsCodeNamesWithItsType()
    {
        MainPage page = OpenMainPage();

        // The elements the code holds by name are set, each with its field's type, by InitializeComponent.
        foreach (FieldInfo field in typeof(MainPage).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.IsDefined(typeof(System.CodeDom.Compiler.GeneratedCodeAttribute))))
        {
            // A null field means its x:Name was not found in the inflated page.
            Assert.True(field.GetValue(page) is not null, field.Name);
        }
        // The ones it finds by a name in a string.
        foreach (string name in new[] { "Menu_UploadsAndDownloads", "Menu_ManageProjects", "Menu_ShareProject", "Menu_AttachProject", "Menu_About", "PopUpOneButton", "PopUpTwoButton" })
        {
            Named<Button>(page, name);
        }
        foreach (string name in new[] { "PopUpBckGrnd", "PopUpShadow", "PopUpContent" })
        {
            Named<Label>(page, name);
        }
        Named<HorizontalStackLayout>(page, "ButtonPanel");
        // Tab buttons are found by runtime type name and their TabContentName read by reflection;
        // each must name an existing element.
        foreach (var tab in page.Content.GetVisualTreeDescendants().OfType<Button>().Where(button => button.GetType().Name == "ZPTabButton"))
        {
            Named<VisualElement>(page, (string)tab.GetType().GetProperty("TabContentName").GetValue(tab));
        }
        // The sections that ClearMenuContent hides.
        Assert.Equal(Sections, page.Content.GetVisualTreeDescendants().OfType<VerticalStackLayout>().Select(stack => stack.StyleId).Where(id => id?.StartsWith("Content_") == true));
    }

    [Fact]
    public void AMenuButtonShowsItsSectionAndHidesTheOthers()
    {
        MainPage page = OpenMainPage();

        // Share Project asks a guest to log in first.
        foreach (var (menu, section) in new[] { ("Menu_ManageProjects", "Content_ManageProjects"), ("Menu_AttachProject", "Content_AttachProject"),
            ("Menu_About", "Content_About"), ("Menu_ShareProject", "Content_Login"), ("Menu_UploadsAndDownloads", "Content_UploadsAndDownloads") })
        {
            // A press then a click is sent, as a tap does, so both handlers run.
            var button = Named<Button>(page, menu);
            ((IButtonController)button).SendPressed();
            ((IButtonController)button).SendClicked();

            // Exactly one section may be visible: the expected one.
            Assert.Equal([section], Sections.Where(name => Named<VerticalStackLayout>(page, name).IsVisible));
            // The selected style must be the very instance from the page's resources, not a copy.
            Assert.Same(page.Resources["ZPMenuButtonSelected"], button.Style);
        }

        // An update whose installer can't be had (MAUI's FileSystem throws here) shows the main screen and its section again.
        _ = typeof(MainPage).GetMethod("PerformPelmerexUpdate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, [Guid.NewGuid().ToString()]);
        // After the failed update, only the uploads and downloads section is visible again.
        Assert.Equal(["Content_UploadsAndDownloads"], Sections.Where(name => Named<VerticalStackLayout>(page, name).IsVisible));
        // Both the menu and the header must be back, not only the section.
        Assert.True(Named<VisualElement>(page, "MainMenuList").IsVisible && Named<VisualElement>(page, "HeaderContent").IsVisible);
    }

    [Fact]
    public void TheUploadsAndDownloadsListShowsARowForAProjectWithADownload()
    {
        MainPage page = OpenMainPage();

        var list = Named<CollectionView>(page, "UploadsAndDownloadsCollection");
        // Only the seeded project is registered, so the list holds a single row.
        var item = Assert.Single(list.ItemsSource.Cast<UploadDownloadModel>());
        Assert.Equal(ProjectToken, item.ProjectUserToken);
        // The row as the list makes it for the item: the project's name and its download button, shown and enabled.
        var row = (View)list.ItemTemplate.CreateContent();
        // Setting the BindingContext is what makes the template's bindings take the item's values.
        row.BindingContext = item;
        // The name bound from the project registered as "Plans".
        Assert.Equal("Plans", Named<Label>(row, "ProjectName").Text);
        var download = Named<Button>(row, "DownloadBtn");
        Assert.True(download.IsVisible && download.IsEnabled);
        // An enabled download with no transfer running uses the unselected arrow style.
        Assert.Same(page.Resources["ZPArrowButtonUnselected"], download.Style);
        // Only the seeded download amount was set, so the upload button stays hidden.
        Assert.False(Named<Button>(row, "UploadBtn").IsVisible);
    }
}
