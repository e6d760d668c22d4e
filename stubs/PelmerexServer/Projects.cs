// Projects of the stand-in server (see Program.cs): storage checks, sharing a folder as a new
// project, attaching a project by access token, unlinking, and what a member may transfer or
// has to download.
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace PelmerexServer;

public partial class PelmerexService
{
    /// <summary>Bytes an account may still store: none without an active subscription.</summary>
    long Available(string email) => _settings.FindUser(email) is { Subscription: "Active" } user ? user.Storage - _store.StorageUsed(email) : 0;

    /// <summary>
    /// Whether the storage asked for fits the account that pays for it (the project's owner, or the
    /// logged-in user for a folder not yet shared), kept under a token that the transfer request names.
    /// </summary>
    public string StorageCheck(Call call)
    {
        var login = _store.FindLogin(call["loginToken"], call["deviceToken"]);
        var member = _store.FindMember(call["projectUserToken"]);
        string email = member != null ? _store.ProjectOf(member).OwnerEmail : login?.Email;
        if (email == null || !long.TryParse(call["storageRequired"], out long required))
            return "INVALID_USER";
        long available = Available(email);
        var check = new StorageCheck { Token = NewToken(), Email = email, Bytes = required, Passed = required <= available };
        _store.StorageChecks.Add(check);
        return DataSetXml.Of(DataSetXml.Row("Table", ("StorageCheckToken", check.Token), ("CheckPassed", check.Passed),
            ("StorageRequired", check.Passed ? 0 : required - available), ("AccountOwner", login != null && Same(login.Email, email))));
    }

    /// <summary>
    /// Shares a folder as a new project of the logged-in user (who needs a subscription), with
    /// this device as its first member. The owner's access token for attaching the project on
    /// another device is e-mailed (printed).
    /// </summary>
    public string RegisterFolder(Call call)
    {
        var login = _store.FindLogin(call["loginToken"], call["deviceID"]);
        if (login == null)
            return DataSetXml.Word("Result", "LOGINFAIL");
        if (_settings.FindUser(login.Email)?.Subscription != "Active")
            return DataSetXml.Word("Result", "SUBFAIL");
        if (call["projectToken"] != "")
            return DataSetXml.Word("Result", _store.FindMember(call["projectToken"]) is { } other && !Same(other.Email, login.Email) ? "OTHEROWNER" : "INVALID");

        var project = new Project
        {
            Id = NewToken(),
            Name = Aes256.Decrypt(call["deviceID"], call["folderName"]),
            Type = call["projectType"] == "2" ? "Unity" : "File Transfer",
            OwnerEmail = login.Email,
        };
        _store.Projects.Add(project);
        Invite(project, login.Email, 0);
        return Registered(AddMember(project, login.Email, call["deviceID"], "", 0));
    }

    /// <summary>
    /// Attaches a project to a device by the access token its user was e-mailed; the reply says how
    /// much the device has to download.
    /// </summary>
    public string RegisterUser(Call call)
    {
        var invitation = _store.Invitations.Find(i => Same(i.Token, call["accessToken"]));
        var project = invitation == null ? null : _store.Projects.Find(p => p.Id == invitation.ProjectId);
        if (project == null)
            return DataSetXml.Word("Result", "INVALID");
        var member = _store.Members.Find(m => m.Active && m.ProjectId == project.Id && Same(m.Email, invitation.Email) && Same(m.DeviceId, call["deviceID"]))
            ?? AddMember(project, invitation.Email, call["deviceID"], Aes256.Decrypt(call["deviceID"], call["deviceName"]), invitation.ShareType);
        return Registered(member);
    }

    /// <summary>
    /// Creates an access token that attaches the user of this e-mail to the project, and sends it
    /// to them (prints it).
    /// </summary>
    Invitation Invite(Project project, string email, int shareType)
    {
        var invitation = new Invitation { Token = NewToken(), ProjectId = project.Id, Email = email, ShareType = shareType };
        _store.Invitations.Add(invitation);
        _log.WriteLine($"E-mail to {email}: attach project '{project.Name}' with access token {invitation.Token}");
        return invitation;
    }

    Member AddMember(Project project, string email, string deviceId, string deviceName, int shareType)
    {
        bool owner = Same(email, project.OwnerEmail);
        var member = new Member
        {
            Token = NewToken(), MergeToken = NewToken(), HistoryToken = NewToken(), MemberToken = NewToken(),
            ProjectId = project.Id, Email = email, DeviceId = deviceId, DeviceName = deviceName,
            Owner = owner, ShareType = owner ? 0 : shareType, ShareDate = Now(),
        };
        _store.Members.Add(member);
        return member;
    }

    /// <summary>The reply of RegisterFolder and RegisterUser: the member's tokens and the project.</summary>
    string Registered(Member member)
    {
        var project = _store.ProjectOf(member);
        return DataSetXml.Of(DataSetXml.Row("Table", ("ProjectUserToken", member.Token), ("DisplayName", project.Name), ("ProjectType", project.Type),
            ("Owner", member.Owner ? 1 : 0), ("MergeProjectUserToken", member.MergeToken), ("HistoryProjectUserToken", member.HistoryToken),
            ("DownloadSize", Pending(member).Size)));
    }

    /// <summary>What the member's device lacks of the project's latest version.</summary>
    Changes Pending(Member member)
    {
        var project = _store.ProjectOf(member);
        return Store.At(project, project.Versions.Count).Since(Store.At(project, member.SyncedVersion));
    }

    /// <summary>Unlinks the device's project: the member is gone, the project stays for the others.</summary>
    public string UnlinkProject(Call call)
    {
        var member = _store.FindMember(call["projectUserToken"]);
        if (member == null || !member.Active || !Same(member.DeviceId, call["deviceID"]))
            return DataSetXml.Word("Result", "INVALID");
        member.Active = false;
        return DataSetXml.Word("Result", "OK");
    }

    /// <summary>
    /// Whether the member may start this transfer: an upload needs upload access, the latest
    /// version on the device and a passed storage check of the project's owner.
    /// </summary>
    public string ValidateTransferRequest(Call call)
    {
        var member = _store.FindMember(call["userDeviceToken"]);
        string error = "OK";
        if (member == null || !member.Active || !Same(member.DeviceId, call["deviceID"]))
            error = "ERROR_PROJECT_UNAVAILABLE";
        else if (call["transferType"] != "SYNCUP")
            error = member.ShareType == 2 ? "ERROR_SYNCDOWN_DENIED" : "OK";
        else if (member.ShareType != 0)
            error = "ERROR_SYNCUP_DENIED";
        else if (member.SyncedVersion < _store.ProjectOf(member).Versions.Count)
            error = "ERROR_DOWNREQUIRED";
        else if (_store.StorageChecks.Find(c => Same(c.Token, call["storageCheckToken"])) is not { Passed: true } check
            || !Same(check.Email, _store.ProjectOf(member).OwnerEmail) || !long.TryParse(call["storageRequired"], out long bytes) || bytes > Available(check.Email))
            error = "ERROR_FILESIZE";
        return DataSetXml.Word("ErrorCode", error);
    }

    /// <summary>
    /// The folders and files the member's device lacks of the latest version, under a token that
    /// names that pair of versions (the same token: nothing new).
    /// </summary>
    public string RequestDownloadList(Call call)
    {
        var member = _store.FindMember(call["projectUserToken"]);
        if (member == null || !member.Active)
            return DataSetXml.Of();
        var project = _store.ProjectOf(member);
        var changes = Pending(member);
        string token = new Guid(MD5.HashData(Encoding.UTF8.GetBytes($"{member.Token}:{member.SyncedVersion}:{project.Versions.Count}"))).ToString().ToUpper();
        string date = Now();
        XElement Folder(string path, string status) => DataSetXml.Row("Folder", ("FolderPath", path), ("Status", status), ("FolderSize", 0), ("ModifyDate", date));
        XElement File(string path, string status, FileEntry file) =>
            DataSetXml.Row("File", ("FilePath", path), ("Status", status), ("FileSize", file?.Size ?? 0), ("ModifyDate", file?.Modified ?? date));
        return DataSetXml.Of(DataSetXml.Row("Token", ("DownloadItemToken", token)),
            changes.Folders.Select(f => Folder(f, "Active")), changes.DeletedFolders.Select(f => Folder(f, "Deleted")),
            changes.Files.Select(f => File(f.Key, "Active", f.Value)), changes.DeletedFiles.Select(f => File(f, "Deleted", null)));
    }
}
