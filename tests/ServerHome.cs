using System.Text.RegularExpressions;
using GalroRel;
using LorraLix.DataAccess;
using Microsoft.Extensions.DependencyInjection;
using PelmerexServer;

namespace Pelmerex.Tests;

/// <summary>
/// The replacement server (stubs/PelmerexServer), started in the test on a free port with its own
/// state, and the devices pointed at it: each its own copy of the package database, with the
/// services as MauiProgram registers them.
/// </summary>
public abstract class ServerHome : AppHome, IDisposable
{
    protected const string CurrentVersion = "E517ABE6-51E2-4E63-ACE1-65DCBAA59024";
    protected const string OldVersion = "3F0C9A61-7D2B-4E8A-9C41-0B6E2D5A7F13";

    protected readonly StringWriter _output = new();
    protected readonly ServerSettings _serverSettings;
    protected Server _server;
    readonly List<ServiceProvider> _devices = [];
    readonly List<IWorkController> _engines = [];

    protected ServerHome()
    {
        // A new machine may have no ~/.config (the application-data folder).
        Directory.Delete(Path.Combine(_home, ".config"));
        _serverSettings = new ServerSettings
        {
            Port = 0,
            Data = Path.Combine(_home, "server"),
            Updates = Path.Combine(_home, "updates"),
            Versions = [new() { Token = OldVersion, Number = "0.9.0" }, new() { Token = CurrentVersion, Number = "1.0.0" }],
            Users =
            [
                new() { Email = "ann@example.com", Password = "ann-secret", Name = "Ann", Subscription = "Active", Storage = 1 << 30 },
                new() { Email = "bob@example.com", Password = "bob-secret", Name = "Bob", Subscription = "Inactive", Storage = 0 },
            ],
        };
        _server = new Server(_serverSettings, TextWriter.Synchronized(_output));
    }

    void IDisposable.Dispose()
    {
        _engines.ForEach(engine => engine.Dispose());
        _devices.ForEach(device => device.Dispose());
        _server.Dispose();
        Dispose();
    }

    /// <summary>A new device: its copy of the package database, pointed at the server.</summary>
    protected IServiceProvider Device(string name, string versionToken = CurrentVersion)
    {
        string database = Path.Combine(_home, "devices", name, "PelmerexData.db");
        Directory.CreateDirectory(Path.GetDirectoryName(database));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "PelmerexData.db"), database);
        var device = Services(database);
        _devices.Add(device);
        string server = $"http://127.0.0.1:{_server.Port}/";
        device.GetRequiredService<IDataAccessor>().Execute(
            [.. new[] { ("ENDPOINT", server + "PelmerexService/PelmerexService.asmx"), ("STATUSENDPOINT", server + "PelmerexStatus/PelmerexStatus.asmx"), ("VTOKEN", versionToken) }
                .Select(setting => new DataRequest("UPDATE zp_Settings SET SettingValue = $value WHERE SettingName = $name",
                    [new() { Key = "$name", Value = setting.Item1 }, new() { Key = "$value", Value = setting.Item2 }]))]);
        return device;
    }

    /// <summary>The access token the server e-mailed (printed) to this address last.</summary>
    protected string AccessToken(string email) =>
        Regex.Matches(_output.ToString(), $@"E-mail to {Regex.Escape(email)}: .* access token (\S+)").Last().Groups[1].Value;

    /// <summary>Starts the device's background engine as the main page does; it stops with the test.</summary>
    protected IWorkController Start(IServiceProvider device)
    {
        var engine = device.Get<IWorkController>();
        engine.Setup(device.Settings());
        _engines.Add(engine);
        return engine;
    }
}
