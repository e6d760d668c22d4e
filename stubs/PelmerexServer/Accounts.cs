// Accounts and product of the stand-in server (see Program.cs): logins, the website sign-on
// token, and the version check and update manifest of the status service.
namespace PelmerexServer;

public partial class PelmerexService
{
    /// <summary>
    /// Checks the e-mail and password (AES, keyed by the device token) against the accounts and
    /// opens a login for the device: the account's values, then the tokens of the projects it owns.
    /// </summary>
    public string LoginUser(Call call)
    {
        Account user;
        try
        {
            user = _settings.FindUser(Aes256.Decrypt(call["deviceID"], call["eUserName"]));
            if (user == null || user.Password != Aes256.Decrypt(call["deviceID"], call["ePassword"]))
                return DataSetXml.Word("Result", "INVALID");
        }
        catch (FormatException) { return DataSetXml.Word("Result", "INVALID"); }
        catch (System.Security.Cryptography.CryptographicException) { return DataSetXml.Word("Result", "INVALID"); }

        var login = new Login { Token = NewToken(), Email = user.Email, DeviceId = call["deviceID"], Active = true };
        _store.Logins.Add(login);
        var owned = _store.Projects.Where(p => Same(p.OwnerEmail, user.Email)).ToList();
        return DataSetXml.Of(
            DataSetXml.Row("Table", ("LoginToken", login.Token), ("DisplayName", user.Name ?? user.Email), ("Subscription", user.Subscription),
                ("Storage", user.Storage), ("StorageUsed", _store.StorageUsed(user.Email)),
                ("FirstUploadComplete", owned.Any(p => p.Versions.Count > 0)), ("Owner", 1)),
            _store.Members.Where(m => m.Active && m.Owner && Same(m.Email, user.Email)).Select(m => DataSetXml.Row("Table1", ("ProjectUserToken", m.Token))));
    }

    /// <summary>
    /// Mints a one-time token with which the website signs in the device's logged-in user for a
    /// command (the billing page); the website is not rebuilt, so the token is printed.
    /// </summary>
    public string RequestAutoLogin(Call call)
    {
        var login = _store.FindLogin(call["loginToken"], call["deviceID"]);
        if (login == null)
            return DataSetXml.Word("Result", "LOGINFAIL");
        var command = new CommandToken { Token = NewToken(), Email = login.Email, Command = call["command"] };
        _store.Commands.Add(command);
        _log.WriteLine($"Sign-on for {login.Email}, command '{command.Command}': commandtoken={command.Token}&logintoken={login.Token}");
        return DataSetXml.Word("CommandToken", command.Token);
    }

    /// <summary>Status service: "FAIL" when the version is the current one, else the token to update to.</summary>
    public string CheckVersionWithDevice(Call call) =>
        Same(call["currentVersion"], _settings.Current.Token) ? "FAIL" : _settings.Current.Token;

    /// <summary>
    /// Status service: the versions from the device's one to the target (all-zero = the current one),
    /// oldest first. The device's own version is listed with nothing to apply; an unknown version
    /// gives an empty manifest.
    /// </summary>
    public string GetUpdateManifest(Call call)
    {
        int start = _settings.Versions.FindIndex(v => Same(v.Token, call["currentVersion"]));
        int end = Guid.TryParse(call["latestVersion"], out var target) && target == Guid.Empty
            ? _settings.Versions.Count - 1
            : _settings.Versions.FindIndex(v => Same(v.Token, call["latestVersion"]));
        if (start < 0 || end < start)
            return DataSetXml.Of();
        return DataSetXml.Of(_settings.Versions.Skip(start).Take(end - start + 1).Select((v, i) => DataSetXml.Row("Table",
            ("VersionToken", v.Token), ("VersionNumber", v.Number),
            ("HasCore", i > 0 && v.HasCore), ("RequiresCore", i > 0 && v.RequiresCore), ("HasResources", i > 0 && v.HasResources))));
    }
}
