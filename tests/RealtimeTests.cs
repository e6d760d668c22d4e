using System.Collections.Concurrent;
using System.Data;
using System.Security.Cryptography;
using GalmeFen.Models;
using GalmeFen.Projects;
using GalmeFen.User;
using GalroRel;
using GalroRel.Models;
using LorraLix.DataAccess;
using PelmerexServer;
using ZenvoLix.Transfer.Models;

namespace Pelmerex.Tests;

/// <summary>
/// The background engine's realtime sync and project removal against the replacement server, each
/// device's engine started as the main page starts it. Its first realtime round runs at once, so
/// each start is one round; a start over the same database is the program started again.
/// </summary>
public class RealtimeTests : ServerHome
{
    const string NeverSynced = "1900-01-01 00:00:00.000";

    [Fact]
    public async Task AFileAddedOnOneDeviceIsUploadedWhenAskedAndShowsAsADownloadOnTheOtherWithTheMembersAndTheirActivity()
    {
        var (desk, laptop, project, attached) = await TwoDevices(upload: true);
        var watched = new BlockingCollection<EventArgs>();
        desk.Get<IWorkController>().FileWatchEvent += (sender, e) => watched.Add(e);
        Start(desk);
        TransferTests.Transferred(desk);
        while (watched.TryTake(out _))
        {
        }

        File.WriteAllText(Path.Combine(project.ProjectFolder, "Assets", "Hero.txt"), "hero");
        TransferTests.Until(() => watched.TryTake(out var e, 100) && e is UploadDownloadEventArgs { UploadAmount: > 0 });
        await TransferTests.UploadAsync(desk, project);
        TransferTests.Transferred(desk);

        // Each folder counts its path's length, each file its size and its path's length.
        long available = "Assets".Length + "ProjectSettings".Length + (27 + @"ProjectSettings\ProjectVersion.txt".Length) + (4 + @"Assets\Hero.txt".Length);
        var events = Round("laptop");
        Assert.Equal(available, Assert.Single(events.OfType<UploadDownloadEventArgs>()).DownloadAmount);
        Assert.Equal(available, Assert.Single(laptop.Get<IProjectListRetrieveLocal>().GetProjects()).DownloadAmount);
        string deviceName = desk.Settings().DeviceDetails.DeviceName;
        Assert.Equal([("Ann", deviceName), ("Ann", deviceName)], laptop.Get<IProjectUserListRetrieveLocal>().Retrieve(attached).Select(u => (u.Name, u.DeviceName)));
        Assert.Equal(["Ann SYNCUP COMPLETE", "Ann SYNCUP COMPLETE"],
            (await laptop.Get<IProjectUserUsageRetrieveLocal>().RetrieveAsync(attached)).Select(u => $"{u.Name} {u.TransferType} {u.TransferStatus}"));
    }

    /// <summary>
    /// The server refuses an upload block that fails its check against the block list and asks the
    /// device, in its next realtime round, to restart the upload from its archive; the device rolls
    /// the upload back, builds it again and completes it.
    /// </summary>
    [Fact]
    public async Task AnUploadWhoseBlockFailsItsCheckIsRolledBackAtTheServersAskAndCompletes()
    {
        var desk = Device("desk");
        var project = await ServerJobTests.ShareAsync(desk, "ann@example.com", "ann-secret");
        byte[] big = RandomNumberGenerator.GetBytes(8 << 20);
        File.WriteAllBytes(Path.Combine(project.ProjectFolder, "Assets", "big.bin"), big);
        var transferEvents = new ConcurrentQueue<FileTransferStatusArgs>();
        desk.Get<IWorkController>().TransferProcessEvent += (sender, e) => transferEvents.Enqueue((FileTransferStatusArgs)e);
        Start(desk);

        // Once its blocks are listed, the archive's last block is damaged before it is sent.
        string[] listed = ["SendManifest", "SendBlocks"];
        TransferTests.Until(() => listed.Contains(Rows(desk, "", "SELECT TransferStatus FROM zp_Sync_Projects")[0]), poll: 5);
        string token = Rows(desk, "", "SELECT TransferToken FROM zp_Sync_Projects")[0];
        using (var archive = File.Open(Path.Combine(desk.Settings().TempFolderPath, token, token + ".zip"), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
        {
            archive.Position = archive.Length - 1;
            int last = archive.ReadByte();
            archive.Position = archive.Length - 1;
            archive.WriteByte((byte)(last ^ 1));
        }
        TransferTests.Transferred(desk);

        Assert.Contains(transferEvents, e => e.TransferStatus == "TRANSFER_ROLLBACK" && e.ProjectUserToken == project.ProjectUserToken);
        Assert.Equal(["BuildOutput|REQUESTED|Processed"], Rows(desk, "", "SELECT RestartClientStatus || '|' || RestartServerStatus || '|' || Status FROM zp_Sync_Restarts"));
        var held = Assert.Single(Store.Load(_serverSettings.Data).Projects).Versions[^1].Files[@"Assets\big.bin"];
        Assert.Equal(Convert.ToHexString(SHA256.HashData(big)), held.Hash);
    }

    [Fact]
    public async Task RealtimeRoundsCarryLoginsMembersLocksAndPackItemsBetweenDevices()
    {
        var (desk, laptop, project, attached) = await TwoDevices(upload: false);
        string pack = Guid.NewGuid().ToString().ToUpper(), adder = Guid.NewGuid().ToString().ToUpper();
        Execute(desk, project.ProjectUserToken,
            "INSERT INTO zp_Projects_Locks SELECT ProjectID, 'Assets\\Hero.prefab', 1, 'Active', 1, $now, 1, $now FROM zp_Projects WHERE ProjectUserToken = $token",
            $"INSERT INTO zp_Projects_BravoVans (BravoVanToken, ProjectID, DisplayName, Version, UserToken, CreateDate) SELECT '{pack}', ProjectID, '', '', '{adder}', $now FROM zp_Projects WHERE ProjectUserToken = $token",
            $"INSERT INTO zp_Projects_BravoVans_Items (BravoVanID, ItemData, ExtraData, ItemType, UniqueAccess, AddedOn, AddedBy, Status, UserCreated, CreateDate, UserModified, ModifyDate) SELECT BravoVanID, 'Hero', 'x=1', 'Prefab', '0', $now, '{adder}', 'Active', 1, $now, 1, $now FROM zp_Projects_BravoVans");

        var events = Round("desk");
        var login = Assert.Single(events.OfType<RealtimeDataEventArgs>()).RealtimeData;
        Assert.Equal("Active|1073741824|0|0", string.Join("|", new[] { "Subscription", "Storage", "StorageUsed", "FirstUploadComplete" }.Select(key => login[key])));
        var available = Assert.Single(events.OfType<UploadDownloadEventArgs>());
        Assert.Equal((project.ProjectUserToken, (long?)0), (available.ProjectUserToken, available.DownloadAmount));
        string deviceName = desk.Settings().DeviceDetails.DeviceName;
        Assert.Equal(2, events.OfType<ProjectUserEventArgs>().Count(u => u.IsActive && u.Email == "ann@example.com" && u.Name == "Ann"));
        // The members replace the pending row of the share as they attach; Cy has not attached.
        Assert.Equal([("ann@example.com", deviceName), ("ann@example.com", deviceName), ("cy@example.com", "Pending")],
            desk.Get<IProjectUserListRetrieveLocal>().Retrieve(project).Select(u => (u.Email, u.DeviceName)).Order());

        // The laptop holds the pack's older version, and another project the same pack: the item comes once, to this project's latest.
        Execute(laptop, attached.ProjectUserToken, [.. new[] { "ProjectID", "ProjectID + 1" }.Select(projectId =>
            $"INSERT INTO zp_Projects_BravoVans (BravoVanToken, ProjectID, DisplayName, Version, UserToken, CreateDate) SELECT '{pack}', {projectId}, '', '0.9', '{adder}', $now FROM zp_Projects WHERE ProjectUserToken = $token")]);
        Round("laptop");
        Assert.Equal(["1"], Rows(laptop, "", "SELECT COUNT(*) FROM zp_Projects_BravoVans_Items"));
        Assert.Equal(["Assets\\Hero.prefab|1|Active|0"], Rows(laptop, attached.ProjectUserToken,
            "SELECT Value || '|' || LockType || '|' || Status || '|' || UserModified FROM zp_Projects_Locks JOIN zp_Projects USING (ProjectID) WHERE ProjectUserToken = $token"));
        Assert.Equal([$"{pack}|{adder}|Hero|x=1|Prefab|Active|0"], Rows(laptop, attached.ProjectUserToken,
            "SELECT BravoVanToken || '|' || UserToken || '|' || ItemData || '|' || ExtraData || '|' || ItemType || '|' || items.Status || '|' || items.UserModified " +
            "FROM zp_Projects_BravoVans JOIN zp_Projects_BravoVans_Items AS items USING (BravoVanID) JOIN zp_Projects USING (ProjectID) WHERE ProjectUserToken = $token"));
        Assert.Equal(2, laptop.Get<IProjectUserListRetrieveLocal>().Retrieve(attached).Count(u => u.Email == "ann@example.com" && u.DeviceName == deviceName));
    }

    [Fact]
    public async Task WhatARoundDeliveredIsNotSentAgainAndAnEmptyReplyStillCompletesTheRound()
    {
        var desk = Device("desk");
        Assert.True(await desk.Get<ILoginUser>().LogInAsync("ann@example.com", "ann-secret", desk.Settings()));
        Assert.Single(Round("desk").OfType<RealtimeDataEventArgs>());

        // The next start's round is answered with the token alone: nothing is applied, the round completes.
        Assert.Empty(Round("desk"));

        // An account removed on the website logs its user out of the device.
        _serverSettings.Users.RemoveAll(u => u.Email == "ann@example.com");
        Assert.True(Assert.Single(Round("desk").OfType<RealtimeDataEventArgs>()).RealtimeData.ContainsKey("Logout"));
    }

    [Fact]
    public async Task UnlinkingAProjectRemovesItLocallyAndFromTheOtherDevicesMembers()
    {
        var (desk, laptop, project, attached) = await TwoDevices(upload: false);
        Execute(laptop, attached.ProjectUserToken,
            "INSERT INTO zp_Projects_Locks SELECT ProjectID, 'Assets\\Hero.prefab', 1, 'Active', 1, $now, 1, $now FROM zp_Projects WHERE ProjectUserToken = $token");
        Round("laptop");
        Round("desk");
        Assert.Equal(3, desk.Get<IProjectUserListRetrieveLocal>().Retrieve(project).Count);

        Assert.True(await laptop.Get<IProjectRemoveProcessor>().RemoveAsync(attached.ProjectUserToken, laptop.Settings()));
        Round("laptop", device => Rows(device, NeverSynced, "SELECT ProjectType || '|' || (SuspendWatcherEnd <> $token) FROM zp_Projects")
            .SequenceEqual(["DELETE_MANUAL|1"]));
        foreach (string table in new[] { "zp_Projects_Users", "zp_Projects_Locks" })
            Assert.Empty(Rows(laptop, "", $"SELECT * FROM {table}"));

        Round("desk");
        Assert.Equal(["ann@example.com", "cy@example.com"], desk.Get<IProjectUserListRetrieveLocal>().Retrieve(project).Select(u => u.Email).Order());
    }

    /// <summary>
    /// Ann's project shared from the desk and attached on the laptop with her access token; the
    /// share's first upload is kept or left out.
    /// </summary>
    async Task<(IServiceProvider Desk, IServiceProvider Laptop, ProjectModel Project, ProjectModel Attached)> TwoDevices(bool upload)
    {
        var desk = Device("desk");
        var project = await ServerJobTests.ShareAsync(desk, "ann@example.com", "ann-secret");
        if (!upload)
            Execute(desk, "", "DELETE FROM zp_Sync_Projects");
        var laptop = Device("laptop");
        string root = Directory.CreateDirectory(Path.Combine(_home, "Laptop")).FullName;
        var attached = await laptop.Get<IProjectCreate>().RegisterUserAsync(AccessToken("ann@example.com"), root, laptop.Settings());
        return (desk, laptop, project, attached);
    }

    /// <summary>
    /// Starts the program again on the device's database: its engine through the work controller,
    /// until its first realtime round is applied (and <paramref name="done"/> holds), within 9 s: less
    /// than the ~10 s to the next round, so a first round that failed fails the test. Returns the
    /// realtime events raised.
    /// </summary>
    List<EventArgs> Round(string name, Func<IServiceProvider, bool> done = null)
    {
        using var device = Services(Path.Combine(_home, "devices", name, "PelmerexData.db"));
        string last = Rows(device, "", "SELECT SettingValue FROM zp_Settings WHERE SettingName = 'REALTIMESYNC'")[0];
        var events = new ConcurrentQueue<EventArgs>();
        var controller = device.Get<IWorkController>();
        controller.RealtimeDataEvent += (sender, e) => events.Enqueue(e);
        controller.Setup(device.Settings());
        try
        {
            var deadline = DateTime.UtcNow.AddSeconds(9);
            while (Rows(device, "", "SELECT SettingValue FROM zp_Settings WHERE SettingName = 'REALTIMESYNC'")[0] == last || !(done?.Invoke(device) ?? true))
            {
                Assert.True(DateTime.UtcNow < deadline, "No realtime round applied on " + name);
                Thread.Sleep(50);
            }
        }
        finally
        {
            controller.Dispose();
        }
        return [.. events];
    }

    /// <summary>Runs the statements on the device's database with $token and $now (UTC).</summary>
    static void Execute(IServiceProvider device, string token, params string[] statements) =>
        device.Get<IDataAccessor>().Execute([.. statements.Select(sql => new DataRequest(sql,
            [new() { Key = "$token", Value = token }, new() { Key = "$now", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") }]))]);

    /// <summary>The first column of the query's rows, sorted, with $token bound.</summary>
    static List<string> Rows(IServiceProvider device, string token, string sql) =>
        device.Get<IDataAccessor>().Retrieve(new DataRequest(sql, [new() { Key = "$token", Value = token }]))
            .Tables[0].Rows.Cast<DataRow>().Select(row => row[0].ToString()).Order(StringComparer.Ordinal).ToList();
}
