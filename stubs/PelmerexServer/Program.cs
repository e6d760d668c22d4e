// Stand-in for the company's SOAP web service, which can't be had here: the main service (the
// client's ENDPOINT) and the status service with its update files (STATUSENDPOINT). It runs on
// 127.0.0.1, speaks the wire format of LorraLix's CreatePOSTRequest and RetrieveXmlWebResponse,
// and does the work of each method the client calls with state it keeps in its data folder.
// Accounts are made on the company's website, which is not rebuilt: the users come from the
// settings file. Where the real service would send an e-mail, this one prints it.
//
//   dotnet run --project stubs/PelmerexServer -- --port 5080 --config stubs/PelmerexServer/server.json
using System.Text.Json;

namespace PelmerexServer;

public static class Program
{
    public static void Main(string[] args)
    {
        using var server = new Server(ServerSettings.Load(args), Console.Out);
        Thread.Sleep(Timeout.Infinite);
    }
}

/// <summary>
/// The server's settings: a JSON file (--config) whose values the command line may override
/// (--port, --data, --updates). Relative folders are taken from the settings file's folder.
/// </summary>
public class ServerSettings
{
    /// <summary>Port on 127.0.0.1; 0 takes a free one.</summary>
    public int Port { get; set; } = 5080;

    /// <summary>Folder of the state file; empty keeps the state in memory only.</summary>
    public string Data { get; set; } = "";

    /// <summary>Folder served as "Pelmerex Updates": {token}/Resources/{token}.zip and so on.</summary>
    public string Updates { get; set; } = "";

    /// <summary>Product versions, oldest first; the last is the current one.</summary>
    public List<ProductVersion> Versions { get; set; } = [];

    /// <summary>Accounts, as the company's website would have made them.</summary>
    public List<Account> Users { get; set; } = [];

    public ProductVersion Current => Versions[^1];

    public Account FindUser(string email) => Users.Find(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

    public static ServerSettings Load(string[] args)
    {
        string Arg(string name) => Array.IndexOf(args, name) is int i && i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        string file = Arg("--config");
        var settings = file == null ? new ServerSettings()
            : JsonSerializer.Deserialize<ServerSettings>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        string folder = file == null ? "" : Path.GetDirectoryName(Path.GetFullPath(file));
        settings.Port = int.Parse(Arg("--port") ?? settings.Port.ToString());
        settings.Data = Arg("--data") ?? (settings.Data == "" ? "" : Path.Combine(folder, settings.Data));
        settings.Updates = Arg("--updates") ?? Path.Combine(folder, settings.Updates);
        return settings;
    }
}

public class ProductVersion
{
    public string Token { get; set; }
    public string Number { get; set; }
    public bool HasCore { get; set; }
    public bool RequiresCore { get; set; }
    public bool HasResources { get; set; }
}

public class Account
{
    public string Email { get; set; }
    public string Password { get; set; }
    public string Name { get; set; }
    /// <summary>"Active" or "Inactive".</summary>
    public string Subscription { get; set; }
    /// <summary>Storage bought, in bytes.</summary>
    public long Storage { get; set; }
}
