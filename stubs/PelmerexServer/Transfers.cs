// Transfers of the stand-in server (see Program.cs): the handshake that opens an upload or a
// download, the upload's block list and blocks, checked against their hash chain and applied as the
// project's next version, and each download built as an archive of what that device lacks, in the
// form the client's unpacker reads. Uploaded files are kept by content hash in "blobs", the blocks
// and archives of open transfers in "transfers", both in the data folder.
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;

namespace PelmerexServer;

public partial class PelmerexService
{
    /// <summary>Payloads travel in blocks of 1 MiB; only the last may be shorter.</summary>
    const int BlockSize = 1048576;

    /// <summary>The extensions of an upload's lists: folders made, folders deleted, files deleted.</summary>
    static readonly string[] Lists = [".zpuploadfolders", ".zpdeletefolders", ".zpdeletefiles"];

    /// <summary>
    /// Opens a transfer of the member's device, or answers the one opened before for the same
    /// client token. An upload starts from the version the device has; it names the people the
    /// project is shared with (who are sent an access token) and a message for them. A download
    /// is built at once from what the device lacks: with nothing to send it is complete.
    /// </summary>
    public string GetTransferRequestToken(Call call)
    {
        var member = _store.FindMember(call["userDeviceToken"]);
        if (member == null || !member.Active || !Same(member.DeviceId, call["deviceID"]))
            return "INVALID_USER";
        var transfer = _store.Transfers.Find(t => Same(t.ClientToken, call["clientToken"]));
        if (transfer != null)
            return DataSetXml.Word("TransferToken", transfer.Token);

        var project = _store.ProjectOf(member);
        transfer = new Transfer
        {
            Token = NewToken(), ClientToken = call["clientToken"], MemberToken = member.Token, Type = call["transferType"],
            Status = "REQUESTED", BaseVersion = member.SyncedVersion, TargetVersion = project.Versions.Count, Created = Now(),
        };
        _store.Transfers.Add(transfer);
        if (call["receivers"] is { Length: > 0 } receivers)
        {
            using var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(receivers)));
            for (int count = reader.ReadUInt16(); count > 0; count--)
            {
                string email = reader.ReadString();
                int shareType = reader.ReadInt32();
                if (!_store.Invitations.Any(i => i.ProjectId == project.Id && Same(i.Email, email)))
                    Invite(project, email, shareType);
            }
        }
        string message = WebUtility.UrlDecode(Aes256.Decrypt(call["deviceID"], call["message"]));
        if (message != "")
            _log.WriteLine($"E-mail to the members of '{project.Name}': {message}");

        if (transfer.Type == "SYNCDOWN")
        {
            var changes = Pending(member);
            if (changes.Size == 0)
            {
                member.SyncedVersion = transfer.TargetVersion;
                transfer.Status = "COMPLETE";
            }
            else
            {
                BuildDownload(transfer, changes);
                transfer.Status = "AWAITING_STORAGE_CHECK";
            }
        }
        return DataSetXml.Word("TransferToken", transfer.Token);
    }

    /// <summary>The transfer's status, with no stage progress of its own; an unknown transfer has no news.</summary>
    public string GetTransferStatus(Call call) => Find(call) is { } transfer
        ? DataSetXml.Of(DataSetXml.Row("Table", ("TransferStatus", transfer.Status), ("Description", ""), ("Value", 0), ("MaxValue", 1), ("ServerErrorMessage", "")))
        : DataSetXml.Of();

    /// <summary>
    /// What the device reports: a download's storage was checked (its archive is ready), or it is
    /// unpacked or empty (the device now has the version it asked for); an upload had nothing to
    /// send. Any other status is kept as it is.
    /// </summary>
    public string SetTransferStatus(Call call)
    {
        var transfer = Find(call);
        if (transfer == null)
            return DataSetXml.Word("Result", "INVALID");
        string status = call["status"];
        if (status == "GETTING_FROM_S3")
            transfer.Status = "READY_FOR_DOWNLOAD";
        else if (status is "CLEANING" or "COMPLETE")
        {
            if (transfer.Type == "SYNCDOWN")
                _store.FindMember(transfer.MemberToken).SyncedVersion = transfer.TargetVersion;
            transfer.Status = "COMPLETE";
            Clean(transfer);
        }
        else
            transfer.Status = status;
        return DataSetXml.Word("Result", "OK");
    }

    /// <summary>
    /// Takes one batch of an upload's block list: the chain values, in block order, that the
    /// blocks must match. A batch sent again (its answer lost) replaces itself; after a restart the
    /// list starts anew.
    /// </summary>
    public string SetUploadList(Call call)
    {
        var transfer = Find(call);
        if (transfer == null || transfer.Type != "SYNCUP")
            return "INVALID";
        List<string> batch = [];
        using (var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(Aes256.Decrypt(transfer.Token, call["uploadList"])))))
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
                batch.Add(reader.ReadString());
        }
        if (transfer.Restarted)
            transfer.Chains.Clear();
        transfer.Restarted = false;
        int at = batch.Count == 0 ? -1 : transfer.Chains.IndexOf(batch[0]);
        if (at >= 0)
            transfer.Chains.RemoveRange(at, transfer.Chains.Count - at);
        transfer.Chains.AddRange(batch);
        return "SUCCESS";
    }

    /// <summary>
    /// Takes one block of an upload, decrypted with its chain value, and keeps it only when it
    /// matches that value; one that does not is refused and the device asked to restart the upload.
    /// With the last block the upload is applied and complete.
    /// </summary>
    public string UploadProjectBlock(Call call)
    {
        var transfer = Find(call);
        if (transfer == null || !int.TryParse(call["blockNumber"], out int number) || number < 1 || number > transfer.Chains.Count)
            return "INVALID";
        byte[] block;
        try
        {
            block = Convert.FromBase64String(Aes256.Decrypt(transfer.Chains[number - 1], call["blockData"]));
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException)
        {
            return Restart(transfer);
        }
        if (Chain(number == 1 ? "" : transfer.Chains[number - 2], block) != transfer.Chains[number - 1])
            return Restart(transfer);
        File.WriteAllBytes(TransferFile(transfer, number + ".block"), block);
        if (Enumerable.Range(1, transfer.Chains.Count).All(n => File.Exists(TransferFile(transfer, n + ".block"))))
            ApplyUpload(transfer);
        return "OK";
    }

    /// <summary>Bytes of a download's archive.</summary>
    public string GetDownloadSize(Call call) => Find(call) is { } transfer ? new FileInfo(TransferFile(transfer, "download.zip")).Length.ToString() : "INVALID";

    /// <summary>A download's block list (the chain value of each block, in order), encrypted with the transfer token.</summary>
    public string GetDownloadList(Call call)
    {
        var transfer = Find(call);
        return transfer == null ? "INVALID"
            : Aes256.Encrypt(transfer.Token, DataSetXml.Of(transfer.Chains.Select(chain => DataSetXml.Row("Block", ("BlockChain", chain)))));
    }

    /// <summary>One block of a download's archive, encrypted with its chain value.</summary>
    public string GetBlockData(Call call)
    {
        var transfer = Find(call);
        if (transfer == null || !int.TryParse(call["blockNumber"], out int number) || number < 1 || number > transfer.Chains.Count)
            return "INVALID";
        using var archive = File.OpenRead(TransferFile(transfer, "download.zip"));
        archive.Position = (long)(number - 1) * BlockSize;
        byte[] block = new byte[Math.Min(BlockSize, archive.Length - archive.Position)];
        archive.ReadExactly(block);
        return Aes256.Encrypt(transfer.Chains[number - 1], Convert.ToBase64String(block));
    }

    /// <summary>
    /// A device rolled back a transfer it had not finished: an upload sends its blocks again (and,
    /// from an earlier stage, its block list); a download fetches the block list of the archive
    /// kept for it again.
    /// </summary>
    public string RestartSyncStart(Call call)
    {
        var transfer = Find(call);
        _store.Restarts.RemoveAll(r => Same(r.TransferToken, transfer?.Token));
        if (transfer != null && transfer.Status != "COMPLETE")
        {
            if (transfer.Type == "SYNCUP")
            {
                Clean(transfer);
                transfer.Restarted = true;
                transfer.Status = "REQUESTED";
            }
            else
                transfer.Status = "READY_FOR_DOWNLOAD";
        }
        return DataSetXml.Word("Result", "OK");
    }

    /// <summary>The member's transfer with this token, or null.</summary>
    Transfer Find(Call call) =>
        _store.Transfers.Find(t => Same(t.Token, call["transferToken"]) && Same(t.MemberToken, call["userDeviceToken"]));

    /// <summary>
    /// An upload's archive applied to the latest version: deleted folders (with all below them)
    /// and files go, new folders and files come, each file kept by its content hash. A change makes
    /// a new version, which the uploader has when it uploaded from the latest one.
    /// </summary>
    void ApplyUpload(Transfer transfer)
    {
        var member = _store.FindMember(transfer.MemberToken);
        var project = _store.ProjectOf(member);
        var latest = Store.At(project, project.Versions.Count);
        var content = new Snapshot { Folders = [.. latest.Folders], Files = new(latest.Files) };
        using var payload = new MemoryStream();
        foreach (int number in Enumerable.Range(1, transfer.Chains.Count))
            payload.Write(File.ReadAllBytes(TransferFile(transfer, number + ".block")));
        using var archive = new ZipArchive(payload, ZipArchiveMode.Read);

        // The lists are named after the transfer, with the uploader's separators.
        List<string> Lines(string extension) => archive.Entries.Where(e => Path.GetExtension(e.Name).Equals(extension, StringComparison.OrdinalIgnoreCase))
            .SelectMany(e => new StreamReader(e.Open()).ReadToEnd().Split('\n')).Select(line => line.Trim('\r').Replace('/', '\\')).Where(line => line != "").ToList();
        foreach (string folder in Lines(".zpdeletefolders").Select(f => Fit(content, f, true)))
        {
            content.Folders.RemoveAll(f => f == folder || f.StartsWith(folder + "\\"));
            foreach (string file in content.Files.Keys.Where(f => f.StartsWith(folder + "\\")).ToList())
                content.Files.Remove(file);
        }
        foreach (string file in Lines(".zpdeletefiles"))
            content.Files.Remove(Fit(content, file, false));
        foreach (string folder in Lines(".zpuploadfolders").OrderBy(f => f.Count(c => c == '\\')))
            AddFolder(content, Fit(content, folder, true));
        foreach (var entry in archive.Entries.Where(e => !Lists.Contains(Path.GetExtension(e.Name), StringComparer.OrdinalIgnoreCase)))
        {
            string path = Fit(content, entry.FullName.Replace('/', '\\'), false);
            AddFolder(content, Parents(path).FirstOrDefault());
            using var data = new MemoryStream();
            using (var stream = entry.Open())
                stream.CopyTo(data);
            string hash = Convert.ToHexString(SHA256.HashData(data.ToArray()));
            File.WriteAllBytes(Path.Combine(DataFolder("blobs"), hash), data.ToArray());
            content.Files[path] = new FileEntry { Size = data.Length, Hash = hash, Modified = entry.LastWriteTime.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff") };
        }

        int previous = project.Versions.Count;
        if (content.Since(latest).Size > 0)
            project.Versions.Add(content);
        if (transfer.BaseVersion == previous)
            member.SyncedVersion = project.Versions.Count;
        transfer.Status = "COMPLETE";
        Clean(transfer);
    }

    /// <summary>
    /// A download's archive: the folders to make (new ones and those of every file, parents first),
    /// the folders and files to delete, and the new or changed files, with '\' in every path; its
    /// block list is kept on the transfer.
    /// </summary>
    void BuildDownload(Transfer transfer, Changes changes)
    {
        using var stream = new MemoryStream();
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
        {
            void Write(string extension, IEnumerable<string> lines)
            {
                if (!lines.Any())
                    return;
                using var writer = new StreamWriter(archive.CreateEntry(transfer.Token + extension).Open());
                writer.Write(string.Join("\r\n", lines));
            }
            Write(".zpupdatefolders", changes.Folders.Concat(changes.Files.Keys.SelectMany(Parents)).Distinct().OrderBy(f => f.Count(c => c == '\\')));
            Write(".zpdeletefolders", changes.DeletedFolders);
            Write(".zpdeletefiles", changes.DeletedFiles);
            foreach (var (path, file) in changes.Files)
            {
                var entry = archive.CreateEntry(path);
                entry.LastWriteTime = DateTime.Parse(file.Modified, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                using var data = entry.Open();
                data.Write(File.ReadAllBytes(Path.Combine(DataFolder("blobs"), file.Hash)));
            }
        }
        byte[] zip = stream.ToArray();
        MadeOnWindows(zip);
        File.WriteAllBytes(TransferFile(transfer, "download.zip"), zip);
        string chain = "";
        for (int at = 0; at < zip.Length; at += BlockSize)
            transfer.Chains.Add(chain = Chain(chain, zip[at..Math.Min(at + BlockSize, zip.Length)]));
    }

    /// <summary>
    /// Chain value of a block: SHA-512 of the previous block's value (none for the first) followed
    /// by the block's SHA-512, in Base64.
    /// </summary>
    static string Chain(string previous, byte[] block) =>
        Convert.ToBase64String(SHA512.HashData([.. Convert.FromBase64String(previous), .. SHA512.HashData(block)]));

    /// <summary>
    /// Marks every entry of a zip as made on Windows (host 0), so that readers split its names at
    /// '\' (the client takes the file name of an entry from them).
    /// </summary>
    static void MadeOnWindows(byte[] zip)
    {
        int end = zip.Length - 22;
        int at = BitConverter.ToInt32(zip, end + 16);
        for (int count = BitConverter.ToUInt16(zip, end + 10); count > 0; count--)
        {
            zip[at + 5] = 0;
            at += 46 + BitConverter.ToUInt16(zip, at + 28) + BitConverter.ToUInt16(zip, at + 30) + BitConverter.ToUInt16(zip, at + 32);
        }
    }

    /// <summary>
    /// The path with the letter case the content already has for it: the client matches folders
    /// ignoring case and sends a folder's parents upper-cased. The last name of a folder or file
    /// new to the content keeps its case.
    /// </summary>
    static string Fit(Snapshot content, string path, bool folder)
    {
        string fitted = Parents(path).FirstOrDefault() is { } parent ? Fit(content, parent, true) + path[parent.Length..] : path;
        return (folder ? content.Folders.Find(f => Same(f, fitted)) : content.Files.Keys.FirstOrDefault(f => Same(f, fitted))) ?? fitted;
    }

    /// <summary>The folders above a path, nearest first.</summary>
    static IEnumerable<string> Parents(string path)
    {
        for (int cut = path.LastIndexOf('\\'); cut > 0; cut = path.LastIndexOf('\\', cut - 1))
            yield return path[..cut];
    }

    /// <summary>Adds a folder and the folders above it that the content lacks.</summary>
    static void AddFolder(Snapshot content, string folder)
    {
        if (folder != null)
            content.Folders.AddRange(Parents(folder).Prepend(folder).Where(f => !content.Folders.Contains(f)).Reverse().ToList());
    }

    /// <summary>A folder under the data folder (a temporary one when the state is kept in memory).</summary>
    string DataFolder(string name) =>
        Directory.CreateDirectory(Path.Combine(_settings.Data != "" ? _settings.Data : Path.Combine(Path.GetTempPath(), "PelmerexServer"), name)).FullName;

    string TransferFile(Transfer transfer, string name) => Path.Combine(DataFolder(Path.Combine("transfers", transfer.Token)), name);

    /// <summary>Drops a transfer's blocks and archive.</summary>
    void Clean(Transfer transfer) => Directory.Delete(DataFolder(Path.Combine("transfers", transfer.Token)), true);
}

/// <summary>One upload or download of a member's device, under the token the handshake gave it.</summary>
public partial class Transfer
{
    public string Token { get; set; }
    /// <summary>The device's key for its handshake: the same one is answered with the same transfer.</summary>
    public string ClientToken { get; set; }
    /// <summary>The member's project-user token.</summary>
    public string MemberToken { get; set; }
    /// <summary>"SYNCUP" or "SYNCDOWN".</summary>
    public string Type { get; set; }
    /// <summary>A server status the client knows (zp_Sync_Statuses): REQUESTED, AWAITING_STORAGE_CHECK, READY_FOR_DOWNLOAD, COMPLETE.</summary>
    public string Status { get; set; }
    /// <summary>The version the device had at the handshake.</summary>
    public int BaseVersion { get; set; }
    /// <summary>The latest version at the handshake: the one a download brings.</summary>
    public int TargetVersion { get; set; }
    /// <summary>The chain values of the archive's blocks: an upload's block list, or a download's.</summary>
    public List<string> Chains { get; set; } = [];
    /// <summary>Set by a restart: the next block list of the upload starts anew.</summary>
    public bool Restarted { get; set; }
}
