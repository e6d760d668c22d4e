/*
 * Drives whole upload and download cycles between simulated devices that share one project over a
 * local server. After each cycle it compares each device's folder, its SQLite records and the
 * server's latest stored version. Changes are made on disk, the background engine begun by Start
 * notices them, and Until polls the device database until the expected rows appear or time runs
 * out. Tree and Held render a device folder and a server version in the same sorted form, so they
 * compare directly. One test stops the server mid-upload, and another runs the download steps one
 * by one.
 */
using System.Data;
using System.Security.Cryptography;
using GalmeFen.Helper;
using GalmeFen.Models;
using GalmeFen.Projects;
using GalmeFen.Transfers;
using LorraLix.DataAccess;
using PelmerexServer;
using ZenvoLix.Transfer.Download;
using ZenvoLix.Transfer.Models;
using ZenvoLix.Transfer.Shared;
using ZenvoLix.Transfer.Upload;

namespace Pelmerex.Tests;

/// <summary>
/// Uploads and downloads through the background engine as the main page starts it, between devices
/// that share a project with nested folders over the replacement server. The project is the Unity
/// folder ~/Documents/Game that the Share button registers and uploads first.
/// </summary>
public class TransferTests : ServerHome
{
    /// <summary>
    /// The sharing device's project folder, the one ShareAsync registers.
    /// </summary>
    string Desk => Path.Combine(_home, "Documents", "Game");

    /// <summary>Shares ~/Documents/Game with nested folders, an empty one among them, and uploads it.</summary>
    async Task<ProjectModel> ShareTreeAsync(IServiceProvider desk)
    {
        // Sharing happens before the files below are written, so they reach the server as changes
        // the started engine picks up and uploads; Transferred then waits until that upload is
        // complete on both sides.
        var project = await ServerJobTests.ShareAsync(desk, "ann@example.com", "ann-secret");
        Write(Desk, Path.Combine("Assets", "Docs", "Plans", "a.txt"), "plans");
        Write(Desk, Path.Combine("Assets", "Docs", "b.txt"), "b");
        Write(Desk, "root.txt", "root");
        // An empty folder holding an empty subfolder checks that folders without files still
        // travel.
        Directory.CreateDirectory(Path.Combine(Desk, "Assets", "Empty", "Inner"));
        Start(desk);
        Transferred(desk);
        return project;
    }

    [Fact]
    public async Task ADownloadBringsTheProjectAndThenItsChangesAndDeletionsToAnotherDevice()
    {
        var desk = Device("desk");
        var shared = await ShareTreeAsync(desk);
        Assert.Equal(Tree(Desk), Held());
        // Sharing writes a notice of the e-mail it sends into the test output.
        Assert.Contains("E-mail to cy@example.com: attach project 'Game'", _output.ToString());
        var laptop = Device("laptop");
        // The laptop joins with an access token into a folder of its own, so the two devices hold
        // the project under different roots.
        var project = await laptop.Get<IProjectCreate>().RegisterUserAsync(AccessToken("ann@example.com"), Path.Combine(_home, "Documents", "Laptop"), laptop.Settings());
        Start(laptop);

        // The download list uses backslashes and the names as typed on disk, and every item starts
        // out Active.
        Assert.Equal([@"File Assets\Docs\Plans\a.txt Active", @"File Assets\Docs\b.txt Active", @"File ProjectSettings\ProjectVersion.txt Active", "File root.txt Active",
            "Folder Assets Active", @"Folder Assets\Docs Active", @"Folder Assets\Docs\Plans Active", @"Folder Assets\Empty Active", @"Folder Assets\Empty\Inner Active",
            "Folder ProjectSettings Active"], await DownloadItemsAsync(laptop));
        await DownloadAsync(laptop, project);
        Assert.Equal(Tree(Desk), Tree(project.ProjectFolder));

        Directory.Delete(Path.Combine(Desk, "Assets", "Docs", "Plans"), true);
        File.Delete(Path.Combine(Desk, "root.txt"));
        Write(Desk, Path.Combine("Assets", "Docs", "b.txt"), "b, changed");
        Write(Desk, Path.Combine("Assets", "New", "Deep", "d.txt"), "d");
        var upload = desk.Get<IProjectUploadItemsRetrieve>();
        // Change detection runs in the background, so the test waits for all seven changes: two
        // deleted files, one modified and one added file, the deleted Plans folder and the two new
        // folders.
        Until(() => upload.RetrieveAsync(shared).Result.Count == 7);
        // Upload items use '/' separators and the folder casing the desk recorded, which is upper
        // case for some segments; the exact strings are pinned here.
        Assert.Equal(["File ASSETS/DOCS/Plans/a.txt Deleted", "File ASSETS/Docs/b.txt Modified", "File ASSETS/NEW/Deep/d.txt Added", "File root.txt Deleted",
            "Folder ASSETS/DOCS/Plans Deleted", "Folder ASSETS/NEW/Deep Added", "Folder ASSETS/New Added"], Items(await upload.RetrieveAsync(shared)));
        await UploadAsync(desk, shared);
        Transferred(desk);

        // On the download side a modified file is simply Active again, while deletions stay listed
        // as Deleted so the laptop removes them.
        Assert.Equal([@"File Assets\Docs\Plans\a.txt Deleted", @"File Assets\Docs\b.txt Active", @"File Assets\New\Deep\d.txt Active", "File root.txt Deleted",
            @"Folder Assets\Docs\Plans Deleted", @"Folder Assets\New Active", @"Folder Assets\New\Deep Active"], await DownloadItemsAsync(laptop));
        await DownloadAsync(laptop, project);
        Assert.Equal(Tree(Desk), Tree(project.ProjectFolder));
        // After the download only the surviving folders and files are recorded, each with
        // UserModified 0 because the download, not the user, wrote them.
        Assert.Equal(["ASSETS/Docs 0", "ASSETS/EMPTY/Inner 0", "ASSETS/Empty 0", "ASSETS/NEW/Deep 0", "ASSETS/New 0", "Assets 0", "ProjectSettings 0",
            "ASSETS/Docs/b.txt 0", "ASSETS/NEW/Deep/d.txt 0", "ProjectSettings/ProjectVersion.txt 0"], Recorded(laptop));
        // Files written by a download are not offered back for upload.
        Assert.Empty(await laptop.Get<IProjectUploadItemsRetrieve>().RetrieveAsync(project));

        // A deleted folder's underscore stands for itself: its sibling AXB stays on both devices.
        Write(Desk, Path.Combine("Assets", "A_B", "x.txt"), "x");
        Write(Desk, Path.Combine("Assets", "AXB", "y.txt"), "y");
        // Four changes: the two new files and their two folders.
        Until(() => upload.RetrieveAsync(shared).Result.Count == 4);
        await UploadAsync(desk, shared);
        Transferred(desk);
        await DownloadAsync(laptop, project);
        Directory.Delete(Path.Combine(Desk, "Assets", "A_B"), true);
        // Waits for the first sign of the deletion; the next line then requires exactly the A_B
        // folder and its file, so AXB must not be listed.
        Until(() => upload.RetrieveAsync(shared).Result.Count > 0);
        Assert.Equal(["File ASSETS/A_B/x.txt Deleted", "Folder ASSETS/A_B Deleted"], Items(await upload.RetrieveAsync(shared)));
        await UploadAsync(desk, shared);
        Transferred(desk);
        await DownloadAsync(laptop, project);
        Assert.Equal(Tree(Desk), Tree(project.ProjectFolder));
        Assert.Contains("ASSETS/AXB/y.txt 0", Recorded(laptop));
    }

    [Fact]
    public async Task AnUploadWhoseServerGoesAwayMidwayShowsItsErrorAndGoesOnWhenTheServerIsBackThenTheNextOneRuns()
    {
        var desk = Device("desk");
        var project = await ServerJobTests.ShareAsync(desk, "ann@example.com", "ann-secret");
        File.WriteAllBytes(Path.Combine(Desk, "Assets", "big.bin"), RandomNumberGenerator.GetBytes(16 << 20));
        // Scheduled before Start, so this upload becomes SyncID 1, the transfer the test later
        // interrupts; 16 << 20 is 16,777,216 random bytes, enough to keep it in its middle steps
        // for a while.
        await UploadAsync(desk, project);
        Start(desk);

        // Once the first upload is under way (packing, listing or sending its blocks), the server goes.
        string[] underWay = ["BuildOutput", "BuildManifest", "SendManifest", "SendBlocks"];
        // Polls every 5 ms because the upload may pass through these states quickly.
        Until(() => underWay.Contains(Rows(desk, "SELECT TransferStatus FROM zp_Sync_Projects WHERE SyncID = 1")[0][0].ToString()), poll: 5);
        _server.Dispose();
        // With the server gone, the running upload records CONN_UNAVAILABLE instead of failing
        // outright.
        Until(() => Rows(desk, "SELECT ErrorCode FROM zp_Sync_Projects WHERE SyncID = 1")[0][0].ToString() == "CONN_UNAVAILABLE");
        var status = desk.Get<ITransferStatusLocal>().GetStatus();
        // The status shows a retrying, non-critical upload error with progress counted out of 10;
        // the current step is 4 to 7, depending on which in-progress state the server was lost in.
        Assert.Equal((project.ProjectUserToken, TransferTypes.Upload, "The server is unavailable. Retrying.", 10, false),
            (status.ProjectUserToken, status.SyncType, status.MainProgress.Description, status.MainProgress.MaxValue, status.IsCriticalError));
        Assert.Contains(status.MainProgress.CurrentValue, new[] { 4, 5, 6, 7 });
        // The next transfer row waits at ServerHandshake while the first one is stuck.
        Assert.Equal("ServerHandshake", Rows(desk, "SELECT TransferStatus FROM zp_Sync_Projects WHERE SyncID = 2")[0][0]);

        // The new server listens on the old port, so the device reaches it unchanged; the
        // interrupted upload then completes, and the server ends up holding the big file too.
        _serverSettings.Port = _server.Port;
        _server = new Server(_serverSettings, TextWriter.Synchronized(_output));
        Transferred(desk);
        Assert.Equal(Tree(Desk), Held());
    }

    /// <summary>
    /// An upload's blocks are chained by SHA-512 (each over the previous chain value and the
    /// block's own hash); a download takes a block only when it matches its chain, assembles the
    /// archive and unpacks it, folders from its folder list first, each file under its own name.
    /// </summary>
    [Fact]
    public async Task BlocksAreChainedAndADownloadTakesOnlyBlocksThatMatchTheirChain()
    {
        var desk = Device("desk");
        await ShareTreeAsync(desk);
        var laptop = Device("laptop");
        var settings = laptop.Settings();

        string token = Guid.NewGuid().ToString().ToUpper();
        // 1 << 20 zero bytes followed by 9 bytes of text, so the archive splits into a full
        // 1,048,576-byte first block and a 9-byte second block.
        byte[] payload = [.. new byte[1 << 20], .. "block-two"u8];
        Directory.CreateDirectory(Path.Combine(settings.TempFolderPath, token));
        File.WriteAllBytes(Path.Combine(settings.TempFolderPath, token, token + ".zip"), payload);
        // Builds a manifest on the laptop for an invented SyncID 999, outside any scheduled
        // transfer, from the archive placed in the temp subfolder named by the token.
        laptop.Get<IManifestBuilder>().BuildManifest(new TransferDataModel("999", "1", "", token, "SYNCUP", "BuildManifest", "", "", "", false, "", settings));
        // First chain value: the block's SHA-512 hashed again, as if the previous chain value were
        // empty.
        byte[] first = SHA512.HashData(SHA512.HashData(payload[..(1 << 20)]));
        // Second chain value: SHA-512 over the first chain value followed by the second block's
        // SHA-512.
        byte[] second = SHA512.HashData([.. first, .. SHA512.HashData("block-two"u8.ToArray())]);
        Assert.Equal([Convert.ToBase64String(first), Convert.ToBase64String(second)],
            Rows(laptop, "SELECT BlockChain FROM zp_Sync_Projects_Blocks WHERE SyncID = 999 ORDER BY BlockNumber").Select(row => row[0].ToString()));

        var project = await laptop.Get<IProjectCreate>().RegisterUserAsync(AccessToken("ann@example.com"), Path.Combine(_home, "Documents", "Laptop"), settings);
        // The laptop's engine is never started, so the download steps below run only when called,
        // each given a model built by hand from the scheduled row.
        await laptop.Get<IScheduleTransferLocal>().CreateAsync(project.ProjectUserToken, TransferTypes.Download, 0, "", false);
        var row = Rows(laptop, "SELECT SyncID, ProjectID, ClientToken FROM zp_Sync_Projects").Single();
        var download = new TransferDataModel(row[0].ToString(), row[1].ToString(), project.ProjectUserToken, "", "SYNCDOWN", "ServerHandshake",
            row[2].ToString(), project.ProjectFolder, "", false, "", settings);
        Assert.True(laptop.Get<IHandShaker>().HandShake(download));
        Assert.True(laptop.Get<IBlockListProcessor>().Process(download));

        // The server keeps the assembled download archive under the transfer token, so altering
        // this file alters the blocks the laptop receives.
        string archive = Path.Combine(_serverSettings.Data, "transfers", Rows(laptop, "SELECT TransferToken FROM zp_Sync_Projects")[0][0].ToString(), "download.zip");
        byte[] kept = File.ReadAllBytes(archive);
        // Flipping the low bit of byte 40 alters the first block, so its hash no longer fits its
        // chain value.
        File.WriteAllBytes(archive, [.. kept[..40], (byte)(kept[40] ^ 1), .. kept[41..]]);
        var blocks = laptop.Get<ZenvoLix.Transfer.Download.IBlockProcessor>();
        // The exception is matched by its type name; the block is refused, and the check reports
        // the blocks as incomplete.
        Assert.Equal("PelmerexBlockValidationFailureException", Assert.ThrowsAny<Exception>(() => blocks.Process(download)).GetType().Name);
        Assert.False(laptop.Get<IBlockStatusChecker>().Check(download));
        // With the archive restored, the same Process call takes the blocks and the check passes.
        File.WriteAllBytes(archive, kept);
        blocks.Process(download);
        Assert.True(laptop.Get<IBlockStatusChecker>().Check(download));

        // Unpacking recreates the whole tree, empty folders included, and records each folder and
        // file with UserModified 0.
        laptop.Get<IArchiveUnpacker>().Unpack(download);
        Assert.Equal(Tree(Desk), Tree(project.ProjectFolder));
        Assert.Equal(["ASSETS/DOCS/Plans 0", "ASSETS/Docs 0", "ASSETS/EMPTY/Inner 0", "ASSETS/Empty 0", "Assets 0", "ProjectSettings 0",
            "ASSETS/DOCS/Plans/a.txt 0", "ASSETS/Docs/b.txt 0", "ProjectSettings/ProjectVersion.txt 0", "root.txt 0"], Recorded(laptop));
    }

    /// <summary>The project's download list as the manage page fetches it from the server and then shows it.</summary>
    static async Task<List<string>> DownloadItemsAsync(IServiceProvider device)
    {
        // The device must hold exactly one project; Single throws otherwise.
        var project = device.Get<IProjectListRetrieveLocal>().GetProjects().Single();
        // The external call stores the server's list locally, and the local retrieve then reads it
        // back the way the manage page shows it.
        await device.Get<IProjectDownloadItemsRetrieveExternal>().RetrieveAsync(project, device.Settings());
        return Items(await device.Get<IProjectDownloadItemsRetrieveLocal>().RetrieveAsync(project));
    }

    /// <summary>
    /// Ordinal sorting makes the comparison independent of the order the rows come back in.
    /// </summary>
    static List<string> Items(List<ProjectTransferItemModel> items) => [.. items.Select(i => $"{i.ItemType} {i.RelativePath} {i.Status}").Order(StringComparer.Ordinal)];

    /// <summary>The Upload button's handler: storage check and transfer validation, then the transfer scheduled.</summary>
    internal static async Task UploadAsync(IServiceProvider device, ProjectModel project)
    {
        var settings = device.Settings();
        // StorageRequired from this check is what the schedule call below receives; the method
        // returns once the upload is scheduled, without waiting for it.
        var storage = await device.Get<IProjectStorageCheck>().CheckStorageAsync(project, 0, settings);
        Assert.Equal(ValidateTransferRequestResult.Pass,
            await device.Get<IValidateTransferRequest>().ValidateAsync(project.ProjectUserToken, TransferTypes.Upload, settings, storage));
        await device.Get<IScheduleTransferLocal>().CreateAsync(project.ProjectUserToken, TransferTypes.Upload, storage.StorageRequired, "", false);
    }

    /// <summary>The Download button's handler: transfer validation, then the transfer scheduled; waits until it is done.</summary>
    static async Task DownloadAsync(IServiceProvider device, ProjectModel project)
    {
        var settings = device.Settings();
        // A download is validated against a new StorageModel built with true rather than against a
        // storage check.
        Assert.Equal(ValidateTransferRequestResult.Pass,
            await device.Get<IValidateTransferRequest>().ValidateAsync(project.ProjectUserToken, TransferTypes.Download, settings, new StorageModel(Guid.NewGuid(), true)));
        await device.Get<IScheduleTransferLocal>().CreateAsync(project.ProjectUserToken, TransferTypes.Download, 0, "", false);
        // Unlike UploadAsync, this waits until no transfer row lacks both the local 'Complete' and
        // the server 'COMPLETE' status.
        Transferred(device);
    }

    /// <summary>Waits until every transfer of the device is complete on both sides.</summary>
    internal static void Transferred(IServiceProvider device) => Until(() =>
        Rows(device, "SELECT SyncID FROM zp_Sync_Projects WHERE NOT (TransferStatus = 'Complete' AND ServerTransferStatus = 'COMPLETE')").Count == 0);

    internal static void Until(Func<bool> done, int seconds = 30, int poll = 50)
    {
        // Tests done before the first sleep, so a condition that already holds returns at once;
        // otherwise it sleeps poll milliseconds between tries and throws TimeoutException once the
        // given seconds have passed. An exception thrown by done ends the wait immediately.
        for (var deadline = DateTime.UtcNow.AddSeconds(seconds); !done(); Thread.Sleep(poll))
        {
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException();
        }
    }

    /// <summary>
    /// Runs the query without parameters and returns the rows of the first result table.
    /// </summary>
    static List<DataRow> Rows(IServiceProvider device, string sql) =>
        [.. device.Get<IDataAccessor>().Retrieve(new DataRequest(sql, null)).Tables[0].Rows.Cast<DataRow>()];

    /// <summary>The device's folder rows, then its file rows: relative path as recorded, and whether the user changed it.</summary>
    static List<string> Recorded(IServiceProvider device) =>
    [
        .. Rows(device, "SELECT ltrim(FolderPath || '/' || FolderName, '/') || ' ' || UserModified FROM zp_Projects_Folders WHERE FolderName <> '' AND Status = 'Active'")
            .Select(row => row[0].ToString()).Order(StringComparer.Ordinal),
        .. Rows(device, "SELECT ltrim(FolderPath || '/' || FolderName || '/' || FileName, '/') || ' ' || files.UserModified FROM zp_Projects_Files AS files " +
            "JOIN zp_Projects_Folders AS folders ON folders.FolderID = files.FolderID WHERE files.Status = 'Active'").Select(row => row[0].ToString()).Order(StringComparer.Ordinal),
    ];

    static void Write(string folder, string relativePath, string text)
    {
        // Creates any missing parent folders first, so a deep relative path can be written in one
        // call.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, relativePath)));
        File.WriteAllText(Path.Combine(folder, relativePath), text);
    }

    /// <summary>The project's latest content on the server, in the form of <see cref="Tree"/>.</summary>
    List<string> Held()
    {
        // The server store must hold exactly one project; its last version is taken as the latest
        // content.
        var latest = Assert.Single(Store.Load(_serverSettings.Data).Projects).Versions[^1];
        // Folders appear as bare relative paths and files add their size and hash, the same form
        // Tree builds from a device folder, so the two lists compare directly.
        return [.. latest.Folders.Concat(latest.Files.Select(f => $"{f.Key} {f.Value.Size} {f.Value.Hash}")).Order(StringComparer.Ordinal)];
    }

    /// <summary>A folder's tree as the server keeps a project: relative paths with '\', files with their size and SHA-256.</summary>
    static List<string> Tree(string folder) => [.. Directory.EnumerateFileSystemEntries(folder, "*", SearchOption.AllDirectories)
        .Select(path => Path.GetRelativePath(folder, path).Replace('/', '\\')
            + (File.Exists(path) ? $" {new FileInfo(path).Length} {Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path)))}" : ""))
        .Order(StringComparer.Ordinal)];
}
