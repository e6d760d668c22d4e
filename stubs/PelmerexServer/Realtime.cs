// Realtime sync of the stand-in server (see Program.cs): every ~10 s a device sends what it changed
// (logins, its transfers' progress, locks and content pack items) and gets back what it lacks of
// what the server holds: its logins' subscription and storage, and for each of its projects the
// download available, the locks and content packs other devices sent, the members and their
// activity, and the transfer restarts asked of it. What a reply carried counts as delivered once
// the device completes the round; until then it is sent again.
// Content packs are made on the company's website, which is not rebuilt: the server knows a pack
// from the items devices send for it, under the user who added its first item.
namespace PelmerexServer;

public partial class PelmerexService
{
    /// <summary>
    /// Takes the device's changes (Base64 of BinaryWriter values, layout in the client's local data
    /// retrievers) and answers a new realtime token, followed, when anything is new for the device,
    /// by its logins, its projects' sections and the restarts asked of it.
    /// </summary>
    public string SyncRealtimeData(Call call)
    {
        string device = call["deviceID"];
        var members = _store.Members.Where(m => m.Active && Same(m.DeviceId, device)).ToList();
        var reply = new RealtimeReply { Token = NewToken(), DeviceId = device };
        _store.Replies.RemoveAll(r => Same(r.DeviceId, device));

        using var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(call["realtimeData"])));
        if (reader.ReadBoolean())
            foreach (string scope in members.Select(m => m.Token).Append(device))
                _store.Delivered.Remove(scope);
        for (int count = reader.ReadUInt16(); count > 0; count--)
        {
            string[] login = reader.ReadString().Split('|');
            if (login[^1] == "Deleted" && _store.Logins.Find(l => Same(l.Token, login[0]) && Same(l.DeviceId, device)) is { } ended)
                ended.Active = false;
        }
        var listed = new List<Member>();
        for (int count = reader.ReadUInt16(); count > 0; count--)
        {
            string token = reader.ReadString();
            var member = members.Find(m => Same(m.Token, token));
            if (member != null)
            {
                listed.Add(member);
                member.DeviceName = call["deviceName"];
            }
            // A transfer's progress: what counts here is whether the device reports an error.
            for (int transfers = reader.ReadUInt16(); transfers > 0; transfers--)
            {
                string transferToken = reader.ReadString(), errorCode = reader.ReadString();
                reader.ReadInt32(); reader.ReadInt32(); reader.ReadInt32(); reader.ReadString();
                if (member != null && _store.Transfers.Find(t => Same(t.Token, transferToken) && Same(t.MemberToken, member.Token)) is { } transfer)
                    transfer.ErrorCode = errorCode;
            }
            for (int locks = reader.ReadUInt16(); locks > 0; locks--)
            {
                var received = new ProjectLock { Path = reader.ReadString(), LockType = reader.ReadUInt16(), Status = reader.ReadString() };
                if (member == null)
                    continue;
                received.ProjectId = member.ProjectId;
                _store.Locks.RemoveAll(l => l.ProjectId == member.ProjectId && l.Path == received.Path);
                _store.Locks.Add(received);
                Deliver(member.Token, received.Key, received.Value);
            }
            for (int items = reader.ReadUInt16(); items > 0; items--)
            {
                string packToken = reader.ReadString();
                var item = new PackItem
                {
                    ItemData = reader.ReadString(), ExtraData = reader.ReadString(), ItemType = reader.ReadString(), Status = reader.ReadString(),
                    UniqueAccess = reader.ReadString(), AddedOn = reader.ReadString(), AddedBy = reader.ReadString(),
                };
                if (member == null)
                    continue;
                var pack = _store.Packs.Find(p => p.ProjectId == member.ProjectId && Same(p.Token, packToken));
                if (pack == null)
                    _store.Packs.Add(pack = new Pack { ProjectId = member.ProjectId, Token = packToken.ToUpper(), DisplayName = "", Version = "", UserToken = item.AddedBy });
                pack.Items.RemoveAll(i => i.ItemData == item.ItemData && i.ItemType == item.ItemType);
                pack.Items.Add(item);
                Deliver(member.Token, item.Key(pack), item.Value);
            }
        }

        using var body = new MemoryStream();
        using var writer = new BinaryWriter(body);
        var logins = _store.Logins.Where(l => l.Active && Same(l.DeviceId, device))
            .Select(l => (l.Token, Record: _settings.FindUser(l.Email) is { } user
                ? $"{l.Token}|{user.Subscription}|{user.Storage}|{_store.StorageUsed(user.Email)}|{(_store.Projects.Any(p => Same(p.OwnerEmail, user.Email) && p.Versions.Count > 0) ? 1 : 0)}"
                : "-1||||"))
            .Where(l => Owed(reply, device, "login:" + l.Token, l.Record)).ToList();
        writer.Write((ushort)logins.Count);
        logins.ForEach(l => writer.Write(l.Record));
        var projects = listed.Select(member => Sections(reply, member)).Where(sections => sections != null).ToList();
        writer.Write((ushort)projects.Count);
        projects.ForEach(writer.Write);
        var restarts = _store.Restarts.Where(r => !r.Delivered && listed.Any(m => Same(m.Token, r.MemberToken))).ToList();
        writer.Write((ushort)restarts.Count);
        foreach (var restart in restarts)
        {
            writer.Write(restart.TransferToken);
            writer.Write($"RESTART#{restart.ClientState}#{restart.ServerStatus}");
            reply.Restarts.Add(restart.Id);
        }
        writer.Flush();

        // With nothing new the reply is the token alone, which still completes the device's round.
        using var data = new MemoryStream();
        using var replyWriter = new BinaryWriter(data);
        replyWriter.Write(reply.Token);
        if (reply.Deliveries.Count > 0 || reply.Restarts.Count > 0)
        {
            replyWriter.Write(body.ToArray());
            _store.Replies.Add(reply);
        }
        replyWriter.Flush();
        return Convert.ToBase64String(data.ToArray());
    }

    /// <summary>The device applied the reply of this realtime token: what it carried is delivered.</summary>
    public string CompleteRealtimeSync(Call call)
    {
        var reply = _store.Replies.Find(r => Same(r.Token, call["realtimeToken"]) && Same(r.DeviceId, call["deviceID"]));
        if (reply == null)
            return DataSetXml.Word("Result", "INVALID");
        reply.Deliveries.ForEach(d => Deliver(d.Scope, d.Key, d.Value));
        _store.Restarts.Where(r => reply.Restarts.Contains(r.Id)).ToList().ForEach(r => r.Delivered = true);
        _store.Replies.Remove(reply);
        return DataSetXml.Word("Result", "OK");
    }

    /// <summary>
    /// An upload the server holds can't go on (a block failed its check against the block list):
    /// its device is asked, once until it restarts the transfer, to roll it back and build the
    /// archive and its block list again. The block is refused.
    /// </summary>
    string Restart(Transfer transfer)
    {
        if (!_store.Restarts.Any(r => Same(r.TransferToken, transfer.Token)))
            _store.Restarts.Add(new RestartRequest
            {
                Id = NewToken(), MemberToken = transfer.MemberToken, TransferToken = transfer.Token, ClientState = "BuildOutput", ServerStatus = "REQUESTED",
            });
        return "INVALID";
    }

    /// <summary>
    /// One project's entry of a reply: its token and the eight sections in the client's order
    /// (transfers, locks, content packs, links, conflicts, history, users, users' usage), each with
    /// what the member's device has not been sent; null when all are empty.
    /// </summary>
    byte[] Sections(RealtimeReply reply, Member member)
    {
        int owed = reply.Deliveries.Count;
        var project = _store.ProjectOf(member);
        using var data = new MemoryStream();
        using var writer = new BinaryWriter(data);
        writer.Write(member.Token);

        var pending = Pending(member);
        bool transfers = Owed(reply, member.Token, "transfers", $"{pending.Size}|{member.SyncedVersion < project.Versions.Count}");
        writer.Write((ushort)(transfers ? 1 : 0));
        if (transfers)
        {
            writer.Write((double)pending.Size);
            writer.Write(member.SyncedVersion < project.Versions.Count);
        }

        var locks = _store.Locks.Where(l => l.ProjectId == project.Id && Owed(reply, member.Token, l.Key, l.Value)).ToList();
        writer.Write((ushort)locks.Count);
        foreach (var l in locks)
        {
            writer.Write(l.Path);
            writer.Write(l.LockType);
            writer.Write(l.Status);
        }

        var packs = _store.Packs.Where(p => p.ProjectId == project.Id)
            .Select(p => (Pack: p, Items: p.Items.Where(i => Owed(reply, member.Token, i.Key(p), i.Value)).ToList())).Where(p => p.Items.Count > 0).ToList();
        writer.Write((ushort)packs.Count);
        foreach (var (pack, items) in packs)
        {
            foreach (string text in new[] { pack.Token, pack.DisplayName, pack.Version, pack.UserToken })
                writer.Write(text);
            writer.Write((ushort)items.Count);
            foreach (var item in items)
                foreach (string text in new[] { item.ItemData, item.ExtraData, item.ItemType, item.Status, item.UniqueAccess, item.AddedOn, item.AddedBy })
                    writer.Write(text);
            writer.Write((ushort)0);
        }

        // Linked projects, merge conflicts and history are not kept by this server.
        writer.Write((ushort)0);
        writer.Write((ushort)0);
        writer.Write((ushort)0);

        // The project's memberships, one a device; one that ended is sent to the devices that had it.
        var users = _store.Members.Where(m => m.ProjectId == project.Id)
            .Select(m => (Member: m, Name: _settings.FindUser(m.Email)?.Name ?? m.Email, Status: m.Active ? "Active" : "Deleted"))
            .Where(u => (u.Member.Active || Sent(member.Token, "user:" + u.Member.MemberToken) != null)
                && Owed(reply, member.Token, "user:" + u.Member.MemberToken, $"{u.Name}|{u.Member.Email}|{u.Member.ShareType}|{u.Status}|{u.Member.DeviceName}|{u.Member.ShareDate}"))
            .ToList();
        writer.Write((ushort)users.Count);
        foreach (var (user, name, status) in users)
        {
            writer.Write(user.MemberToken);
            writer.Write(Aes256.Encrypt(reply.Token, name));
            writer.Write(Aes256.Encrypt(reply.Token, user.Email));
            writer.Write(user.ShareType);
            writer.Write(status);
            writer.Write(Aes256.Encrypt(reply.Token, user.DeviceName ?? ""));
            writer.Write(user.ShareDate);
        }

        // The members' transfers: complete, in error while their device reports one, else in progress.
        var usage = _store.Transfers.Select(t => (Transfer: t, Member: _store.FindMember(t.MemberToken))).Where(t => t.Member.ProjectId == project.Id)
            .Select(t => (t.Member.MemberToken, t.Transfer.Type, Status: t.Transfer.Status == "COMPLETE" ? "COMPLETE" : t.Transfer.ErrorCode is null or "" ? "INPROGRESS" : "ERROR", t.Transfer.Created))
            .Where(u => Owed(reply, member.Token, $"usage:{u.MemberToken}|{u.Created}", $"{u.Type}|{u.Status}")).ToList();
        writer.Write((ushort)usage.Count);
        foreach (var (memberToken, type, status, created) in usage)
        {
            foreach (string text in new[] { memberToken, type, status, created })
                writer.Write(text);
        }
        writer.Flush();
        return reply.Deliveries.Count > owed ? data.ToArray() : null;
    }

    /// <summary>What the device (logins) or member (its project's records) was last sent under this key, or null.</summary>
    string Sent(string scope, string key) =>
        _store.Delivered.TryGetValue(scope, out var sent) && sent.TryGetValue(key, out var value) ? value : null;

    /// <summary>Whether the record differs from what was delivered; if so the reply is to carry it.</summary>
    bool Owed(RealtimeReply reply, string scope, string key, string value)
    {
        if (Sent(scope, key) == value)
            return false;
        reply.Deliveries.Add(new Delivery { Scope = scope, Key = key, Value = value });
        return true;
    }

    void Deliver(string scope, string key, string value)
    {
        if (!_store.Delivered.TryGetValue(scope, out var sent))
            _store.Delivered[scope] = sent = [];
        sent[key] = value;
    }
}

public partial class Store
{
    public List<ProjectLock> Locks { get; set; } = [];
    public List<Pack> Packs { get; set; } = [];
    public List<RestartRequest> Restarts { get; set; } = [];
    /// <summary>Replies sent and not yet completed, one a device at most.</summary>
    public List<RealtimeReply> Replies { get; set; } = [];
    /// <summary>
    /// Records delivered, by scope (a device ID for its logins, a project-user token for its
    /// project), then by record key: the record's values as last delivered.
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> Delivered { get; set; } = [];
}

public partial class Transfer
{
    /// <summary>UTC, "yyyy-MM-dd HH:mm:ss.fff": the date of the member's activity.</summary>
    public string Created { get; set; }
    /// <summary>The error code its device last reported for it (realtime), or "".</summary>
    public string ErrorCode { get; set; }
}

/// <summary>A lock a device holds on a path of a project (type and status as the client keeps them).</summary>
public class ProjectLock
{
    public string ProjectId { get; set; }
    public string Path { get; set; }
    public ushort LockType { get; set; }
    public string Status { get; set; }
    internal string Key => "lock:" + Path;
    internal string Value => $"{LockType}|{Status}";
}

/// <summary>A content pack of a project and the items devices added to it.</summary>
public class Pack
{
    public string ProjectId { get; set; }
    public string Token { get; set; }
    public string DisplayName { get; set; }
    public string Version { get; set; }
    public string UserToken { get; set; }
    public List<PackItem> Items { get; set; } = [];
}

/// <summary>An item of a content pack, known by its data and type.</summary>
public class PackItem
{
    public string ItemData { get; set; }
    public string ExtraData { get; set; }
    public string ItemType { get; set; }
    public string Status { get; set; }
    public string UniqueAccess { get; set; }
    public string AddedOn { get; set; }
    public string AddedBy { get; set; }
    internal string Key(Pack pack) => $"item:{pack.Token}|{ItemType}|{ItemData}";
    internal string Value => $"{ExtraData}|{Status}|{UniqueAccess}|{AddedOn}|{AddedBy}";
}

/// <summary>A rollback of a transfer that the server asks of the device holding it.</summary>
public class RestartRequest
{
    public string Id { get; set; }
    public string TransferToken { get; set; }
    /// <summary>The project-user token of the device's member that runs the transfer.</summary>
    public string MemberToken { get; set; }
    public string ClientState { get; set; }
    public string ServerStatus { get; set; }
    public bool Delivered { get; set; }
}

/// <summary>A realtime reply awaiting CompleteRealtimeSync: the records and restarts it carried.</summary>
public class RealtimeReply
{
    public string Token { get; set; }
    public string DeviceId { get; set; }
    public List<Delivery> Deliveries { get; set; } = [];
    public List<string> Restarts { get; set; } = [];
}

public class Delivery
{
    public string Scope { get; set; }
    public string Key { get; set; }
    public string Value { get; set; }
}
