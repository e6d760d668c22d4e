/*
 * Drives the background engine end to end on a temporary home. A project is registered in the
 * local database with an exclusion set, and the work controller is started. The test waits on the
 * events the controller raises, then reads the project's folder and file rows straight from the
 * database. All `FileWatchEvent` events go into one shared queue that `Next` drains in order,
 * dropping any that do not match. A new service provider over the same database stands for the
 * program started again, and its full check must record, or leave unchanged, the expected rows.
 */
using System.Collections.Concurrent;
using System.Data;
using GalmeFen.Helper;
using GalmeFen.Models;
using GalmeFen.Projects;
using GalmeFen.Storage;
using GalroRel;
using GalroRel.Models;
using LorraLix.Data;
using LorraLix.DataAccess;
using Microsoft.Extensions.DependencyInjection;

namespace Pelmerex.Tests;

/// <summary>
/// The background engine's local jobs through the work controller as the main page starts it: a Unity
/// project registered as GalmeFen does, with its exclusions, in a folder under the temporary home's
/// Documents.
/// </summary>
public class EngineTests : AppHome
{
    /// <summary>
    /// Filled by every `Start` in a test and emptied by `Next`, so events skipped while waiting for
    /// one kind are gone for later waits.
    /// </summary>
    readonly BlockingCollection<EventArgs> _events = [];
    /// <summary>
    /// Both set by `Register`: the project's root folder, and its upper-cased user token, which is
    /// bound as $token and must match every awaited event's token.
    /// </summary>
    string _folder;
    string _token;

    [Fact]
    public void FilesMadeChangedRenamedAndDeletedAreRecordedAndRaiseTheUploadAmount()
    {
        var services = Register();
        var controller = Start(services);
        try
        {
            // Waits for the start's full check to end before writing, so the files below reach the
            // engine through the watcher.
            Next<FullCheckEventArgs>(e => !e.FullCheckRunning);

            Write("a.txt", "a");
            Write("old.txt", "o");
            Write("gone.txt", "g");
            Write(Path.Combine("Docs", "Café", "Sub", "c.txt"), "c");
            Write(Path.Combine("Old", "Inner", "d.txt"), "d");
            // Neither this file nor the .DS_Store below shows in the expected rows or the amount:
            // the exclusions set in `Register` leave them out.
            Write(Path.Combine("Library", "y.bin"), "y");
            Write(Path.Combine("Docs", ".DS_Store"), "y");

            // Each file counts its folder path, folder and file name lengths and its size; each
            // folder its path and name lengths and one.
            Assert.Equal(6 + 8 + 9 + (9 + 3 + 5 + 1) + (3 + 5 + 5 + 1) + 5 + 9 + 13 + 4 + 9, Next<UploadDownloadEventArgs>().UploadAmount);
            // The parent part of each path comes back upper-cased on ASCII letters only, as "CAFé"
            // shows, while each folder's own name keeps its case.
            Assert.Equal(["DOCS/CAFé/Sub Active", "DOCS/Café Active", "Docs Active", "OLD/Inner Active", "Old Active"], Folders(services));
            Assert.Equal(["DOCS/CAFé/Sub/c.txt 1 Active", "OLD/Inner/d.txt 1 Active", "a.txt 1 Active", "gone.txt 1 Active",
                "old.txt 1 Active"], Files(services));

            // Appending makes a.txt three bytes, the move becomes a Deleted old row plus a new
            // row, and the recursive delete marks Old, Inner and d.txt Deleted rather than
            // removing their rows.
            File.AppendAllText(Path.Combine(_folder, "a.txt"), "bc");
            File.Move(Path.Combine(_folder, "old.txt"), Path.Combine(_folder, "new.txt"));
            File.Delete(Path.Combine(_folder, "gone.txt"));
            Directory.Delete(Path.Combine(_folder, "Old"), true);

            // What was made and deleted since the last upload (old.txt, gone.txt, Old) counts no more.
            Assert.Equal((5 + 3) + (7 + 1) + (9 + 3 + 5 + 1) + 5 + 9 + 13, Next<UploadDownloadEventArgs>().UploadAmount);
            Assert.Equal(["DOCS/CAFé/Sub Active", "DOCS/Café Active", "Docs Active", "OLD/Inner Deleted", "Old Deleted"], Folders(services));
            Assert.Equal(["DOCS/CAFé/Sub/c.txt 1 Active", "OLD/Inner/d.txt 1 Deleted", "a.txt 3 Active", "gone.txt 1 Deleted",
                "new.txt 1 Active", "old.txt 1 Deleted"], Files(services));
        }
        finally
        {
            controller.Dispose();
        }

        // The next start's full check finds what the watcher recorded unchanged, a folder under a
        // non-ASCII name included.
        string Recorded() => Rows(services, "SELECT * FROM zp_Projects_Folders") + Rows(services, "SELECT * FROM zp_Projects_Files");
        // Every column of every row in both tables, so any value the restart's check rewrote, even
        // a status or date, fails the comparison.
        string recorded = Recorded();
        // A fresh provider over the same database, without `Register`, so the project comes only
        // from what is stored.
        services = Services();
        RunToFullCheckEnd(services);
        Assert.Equal(recorded, Recorded());
    }

    [Fact]
    public void TheFullCheckAtStartRecordsWhatChangedWhileTheProgramWasClosed()
    {
        var services = Register();
        Write(Path.Combine("Assets", "a.txt"), "a");
        Write(Path.Combine("Assets", "Été", "Sub", "b.txt"), "b");
        Write(Path.Combine("Assets", ".DS_Store"), "x");
        Write(Path.Combine("Library", "Cache", "x.bin"), "x");
        Write("gone.txt", "g");
        // No engine has run yet, so these rows come only from the start's full check.
        RunToFullCheckEnd(services);
        Assert.Equal(["ASSETS/ÉTé/Sub Active", "ASSETS/Été Active", "Assets Active"], Folders(services));
        Assert.Equal(["ASSETS/ÉTé/Sub/b.txt 1 Active", "Assets/a.txt 1 Active", "gone.txt 1 Active"], Files(services));

        File.AppendAllText(Path.Combine(_folder, "Assets", "a.txt"), "bc");
        File.Delete(Path.Combine(_folder, "gone.txt"));
        Directory.Delete(Path.Combine(_folder, "Assets", "Été"), true);
        Write(Path.Combine("New", "Inner", "n.txt"), "n");
        // Changes made while no engine ran are seen only by the next start's full check.
        services = Services();
        RunToFullCheckEnd(services);
        Assert.Equal(["ASSETS/ÉTé/Sub Deleted", "ASSETS/Été Deleted", "Assets Active", "NEW/Inner Active", "New Active"], Folders(services));
        Assert.Equal(["ASSETS/ÉTé/Sub/b.txt 1 Deleted", "Assets/a.txt 3 Active", "NEW/Inner/n.txt 1 Active", "gone.txt 1 Deleted"],
            Files(services));
        // The project's FullCheck column reads 0 once the check's end event has come.
        Assert.Equal(["0"], Table(services, "SELECT FullCheck FROM zp_Projects WHERE ProjectUserToken = $token"));
    }

    /// <summary>Starts the engine, waits for the full check's start and end events, and stops it.</summary>
    void RunToFullCheckEnd(ServiceProvider services)
    {
        var controller = Start(services);
        try
        {
            // Matching the start before the end ties the end event to this start's check rather
            // than to one left in the queue.
            Next<FullCheckEventArgs>(e => e.FullCheckRunning);
            Next<FullCheckEventArgs>(e => !e.FullCheckRunning);
        }
        finally
        {
            controller.Dispose();
        }
    }

    /// <summary>
    /// Not owned, so only the watcher's connect marks the full check: one check a start, once the
    /// watcher is on.
    /// </summary>
    ServiceProvider Register()
    {
        var services = Services();
        // The project folder is set before registration and reused by `Write` and the file-system
        // steps.
        _folder = Path.Combine(_home, "Documents", "Proj");
        _token = Guid.NewGuid().ToString().ToUpper();
        services.GetRequiredService<IProjectRegisterLocal>().Register(new ProjectCreateModel(_token, Guid.NewGuid().ToString(),
            Guid.NewGuid().ToString(), "Proj", ProjectTypes.Unity, false, _folder, 0, 0, false, [], "", false));
        // The tests rely on this exclusion set to keep the Library folder and .DS_Store files out
        // of the rows.
        services.GetRequiredService<IStorageExclusionsLocal>().SetExclude(_token, "Unity", "");
        return services;
    }

    IWorkController Start(ServiceProvider services)
    {
        var controller = services.GetRequiredService<IWorkController>();
        // Subscribed before `Setup`, so the first full check's start event cannot be raised before
        // a handler is attached.
        controller.FileWatchEvent += (sender, e) => _events.Add(e);
        controller.Setup(services.GetRequiredService<ISettingsLoader>().LoadSettings());
        return controller;
    }

    /// <summary>The next event of the kind (and match) asked for, within ten seconds.</summary>
    T Next<T>(Func<T, bool> match = null) where T : EventArgs
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        // Each take waits only the time left to the deadline, clamped at zero, so a run of
        // unmatched events cannot stretch the wait past ten seconds; a false return ends the loop
        // and the TimeoutException names the awaited type.
        while (_events.TryTake(out EventArgs e, deadline - DateTime.UtcNow > TimeSpan.Zero ? deadline - DateTime.UtcNow : TimeSpan.Zero))
        {
            if (e is T found && (match == null || match(found)))
            {
                // Every matched event must carry this test's project token.
                Assert.Equal(_token, e is FullCheckEventArgs f ? f.ProjectUserToken : ((UploadDownloadEventArgs)e).ProjectUserToken);
                return found;
            }
        }
        throw new TimeoutException(typeof(T).Name);
    }

    void Write(string relativePath, string text)
    {
        // Creates any missing parent folders before the file is written.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_folder, relativePath)));
        File.WriteAllText(Path.Combine(_folder, relativePath), text);
    }

    /// <summary>
    /// For a top-level folder FolderPath is empty, so "/Docs" is trimmed to "Docs"; the root row,
    /// whose name is empty, is left out.
    /// </summary>
    List<string> Folders(ServiceProvider services) => Table(services,
        "SELECT ltrim(FolderPath || '/' || FolderName, '/') || ' ' || Status FROM zp_Projects_Folders " +
        "WHERE FolderName <> '' AND ProjectID = (SELECT ProjectID FROM zp_Projects WHERE ProjectUserToken = $token)");

    /// <summary>
    /// Root-level files sit in the root folder row with empty path and name, so "//a.txt" trims to
    /// "a.txt"; each row adds the size in bytes and the file's status.
    /// </summary>
    List<string> Files(ServiceProvider services) => Table(services,
        "SELECT ltrim(FolderPath || '/' || FolderName || '/' || FileName, '/') || ' ' || FileSize || ' ' || files.Status " +
        "FROM zp_Projects_Files AS files JOIN zp_Projects_Folders AS folders ON folders.FolderID = files.FolderID " +
        "WHERE folders.ProjectID = (SELECT ProjectID FROM zp_Projects WHERE ProjectUserToken = $token)");

    /// <summary>
    /// Ordinal sort puts upper case first, which is why "DOCS/CAFé/Sub" comes before "Docs" and
    /// "OLD/Inner" before "a.txt" in the expected lists.
    /// </summary>
    List<string> Table(ServiceProvider services, string sql) => services.GetRequiredService<IDataAccessor>()
        .Retrieve(new DataRequest(sql, [new DataParameter { Key = "$token", Value = _token }])).Tables[0].Rows.Cast<DataRow>()
        .Select(row => row[0].ToString()).Order(StringComparer.Ordinal).ToList();

    /// <summary>
    /// Rows are joined unsorted and unfiltered, in the order the database returns them, across all
    /// projects.
    /// </summary>
    static string Rows(ServiceProvider services, string sql) => string.Join("\n", services.GetRequiredService<IDataAccessor>()
        .Retrieve(new DataRequest(sql, null)).Tables[0].Rows.Cast<DataRow>().Select(row => string.Join("|", row.ItemArray)));
}
