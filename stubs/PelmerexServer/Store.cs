// State store of the stand-in server (see Program.cs): what the company's service keeps about
// logins, projects, their members and content, kept in memory and saved to state.json in the data
// folder after every call.
using System.Text.Json;

namespace PelmerexServer;

public partial class Store
{
    string _file;

    public List<Login> Logins { get; set; } = [];
    public List<CommandToken> Commands { get; set; } = [];
    public List<Project> Projects { get; set; } = [];
    public List<Member> Members { get; set; } = [];
    public List<Invitation> Invitations { get; set; } = [];
    public List<StorageCheck> StorageChecks { get; set; } = [];
    public List<Transfer> Transfers { get; set; } = [];

    public static Store Load(string folder)
    {
        if (string.IsNullOrEmpty(folder))
            return new Store();
        string file = Path.Combine(folder, "state.json");
        var store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) : new Store();
        store._file = file;
        return store;
    }

    public void Save()
    {
        if (_file == null)
            return;
        Directory.CreateDirectory(Path.GetDirectoryName(_file));
        File.WriteAllText(_file + ".new", JsonSerializer.Serialize(this));
        File.Move(_file + ".new", _file, true);
    }

    static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>The active login with this token on this device, or null.</summary>
    public Login FindLogin(string token, string deviceId) =>
        Logins.Find(l => l.Active && Same(l.Token, token) && Same(l.DeviceId, deviceId));

    /// <summary>The member (one device's handle on a project) with this project-user token, or null.</summary>
    public Member FindMember(string projectUserToken) => Members.Find(m => Same(m.Token, projectUserToken));

    public Project ProjectOf(Member member) => Projects.Find(p => p.Id == member.ProjectId);

    /// <summary>Content of a project at a version; version 0 is the empty project.</summary>
    public static Snapshot At(Project project, int version) => version == 0 ? new Snapshot() : project.Versions[version - 1];

    /// <summary>Bytes held for an account: the latest content of the projects it owns.</summary>
    public long StorageUsed(string email) =>
        Projects.Where(p => Same(p.OwnerEmail, email)).Sum(p => At(p, p.Versions.Count).Files.Values.Sum(f => f.Size));
}

public class Login
{
    public string Token { get; set; }
    public string Email { get; set; }
    public string DeviceId { get; set; }
    public bool Active { get; set; }
}

/// <summary>A one-time token the website takes to sign a user in for a command (such as "mybilling").</summary>
public class CommandToken
{
    public string Token { get; set; }
    public string Email { get; set; }
    public string Command { get; set; }
}

public class Project
{
    public string Id { get; set; }
    public string Name { get; set; }
    /// <summary>"File Transfer" or "Unity".</summary>
    public string Type { get; set; }
    public string OwnerEmail { get; set; }
    /// <summary>The uploaded versions, oldest first: version n is Versions[n - 1].</summary>
    public List<Snapshot> Versions { get; set; } = [];
}

/// <summary>
/// One device's handle on a project (its project-user token), with the companion merge and history
/// tokens, the member's access and the version this device last had in full.
/// </summary>
public class Member
{
    public string Token { get; set; }
    public string MergeToken { get; set; }
    public string HistoryToken { get; set; }
    /// <summary>The member's token as other members see it.</summary>
    public string MemberToken { get; set; }
    public string ProjectId { get; set; }
    public string Email { get; set; }
    public string DeviceId { get; set; }
    public string DeviceName { get; set; }
    public bool Owner { get; set; }
    /// <summary>0 two-way, 1 download only, 2 blocked.</summary>
    public int ShareType { get; set; }
    public int SyncedVersion { get; set; }
    public bool Active { get; set; } = true;
    public string ShareDate { get; set; }
}

/// <summary>An access token that attaches its e-mail's user to a project (sent by e-mail).</summary>
public class Invitation
{
    public string Token { get; set; }
    public string ProjectId { get; set; }
    public string Email { get; set; }
    public int ShareType { get; set; }
}

public class StorageCheck
{
    public string Token { get; set; }
    /// <summary>The account whose storage the check counted.</summary>
    public string Email { get; set; }
    public long Bytes { get; set; }
    public bool Passed { get; set; }
}

/// <summary>A project's content at one version: folders and files by path relative to the project (with '\').</summary>
public class Snapshot
{
    public List<string> Folders { get; set; } = [];
    public Dictionary<string, FileEntry> Files { get; set; } = [];

    /// <summary>What a device that has <paramref name="from"/> lacks to have this content.</summary>
    public Changes Since(Snapshot from) => new(
        Folders.Except(from.Folders).ToList(),
        from.Folders.Except(Folders).ToList(),
        Files.Where(f => !from.Files.TryGetValue(f.Key, out var old) || old.Hash != f.Value.Hash).ToDictionary(),
        from.Files.Keys.Except(Files.Keys).ToList());
}

public class FileEntry
{
    public long Size { get; set; }
    /// <summary>UTC, "yyyy-MM-dd HH:mm:ss.fff".</summary>
    public string Modified { get; set; }
    public string Hash { get; set; }
}

/// <summary>New and deleted folders, new or changed files and deleted files between two versions.</summary>
public record Changes(List<string> Folders, List<string> DeletedFolders, Dictionary<string, FileEntry> Files, List<string> DeletedFiles)
{
    /// <summary>Bytes to download, as the client estimates them: sizes plus the length of every path.</summary>
    public long Size => Files.Sum(f => f.Value.Size + f.Key.Length) + Folders.Concat(DeletedFolders).Concat(DeletedFiles).Sum(p => p.Length);
}
