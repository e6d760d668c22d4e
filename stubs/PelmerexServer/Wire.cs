// Wire and dispatch of the stand-in server (see Program.cs): SOAP 1.1 over HttpListener on
// 127.0.0.1, the DataSet-XML and AES encodings the client reads and writes, and the update files.
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace PelmerexServer;

/// <summary>
/// Listens on 127.0.0.1, answers each POST (on any path) as a SOAP call and each GET under
/// "/Pelmerex Updates/" with a file from the updates folder.
/// </summary>
public sealed class Server : IDisposable
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

    readonly HttpListener _listener = new();
    readonly PelmerexService _service;
    readonly ServerSettings _settings;
    readonly TextWriter _log;

    public int Port { get; }

    public Server(ServerSettings settings, TextWriter log)
    {
        _settings = settings;
        _log = log;
        _service = new PelmerexService(settings, log);
        Port = settings.Port;
        if (Port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        _listener.Start();
        _ = Task.Run(ListenAsync);
        _log.WriteLine($"Pelmerex server on http://127.0.0.1:{Port}/ (current version {settings.Current.Token})");
    }

    async Task ListenAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch { return; }
            _ = Task.Run(() => Answer(context));
        }
    }

    void Answer(HttpListenerContext context)
    {
        try
        {
            if (context.Request.HttpMethod == "GET")
            {
                ServeFile(context);
                return;
            }
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            var call = Call.Parse(body);
            string result = _service.Answer(call);
            XNamespace ns = call.Namespace;
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body", new XElement(ns + (call.Method + "Response"),
                    new XElement(ns + (call.Method + "Result"), result))));
            Write(context, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting)));
        }
        catch (Exception ex)
        {
            ex = (ex as TargetInvocationException)?.InnerException ?? ex;
            _log.WriteLine($"{context.Request.Url}: {ex.GetType().Name}: {ex.Message}");
            context.Response.StatusCode = 500;
        }
        finally
        {
            context.Response.Close();
        }
    }

    void ServeFile(HttpListenerContext context)
    {
        const string prefix = "/Pelmerex Updates/";
        string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
        string root = Path.GetFullPath(_settings.Updates) + Path.DirectorySeparatorChar;
        string file = path.StartsWith(prefix) ? Path.GetFullPath(Path.Combine(root, path[prefix.Length..])) : "";
        if (!file.StartsWith(root) || !File.Exists(file))
        {
            context.Response.StatusCode = 404;
            return;
        }
        Write(context, "application/octet-stream", File.ReadAllBytes(file));
    }

    static void Write(HttpListenerContext context, string contentType, byte[] data)
    {
        context.Response.ContentType = contentType;
        context.Response.ContentLength64 = data.Length;
        context.Response.OutputStream.Write(data);
    }

    public void Dispose() => _listener.Close();
}

/// <summary>
/// One SOAP call as CreatePOSTRequest sends it: the method element's name and namespace, and its
/// parameters with their percent-escapes undone ("NULL" stands for null).
/// </summary>
public class Call
{
    public string Method { get; private set; }
    public string Namespace { get; private set; }
    public Dictionary<string, string> Values { get; } = [];

    /// <summary>The parameter's value, or "" where the call does not carry it.</summary>
    public string this[string key] => Values.TryGetValue(key, out var value) ? value : "";

    public static Call Parse(string body)
    {
        var element = XDocument.Parse(body).Descendants(XName.Get("Body", "http://schemas.xmlsoap.org/soap/envelope/")).Elements().First();
        var call = new Call { Method = element.Name.LocalName, Namespace = element.Name.NamespaceName };
        foreach (var value in element.Elements())
            call.Values[value.Name.LocalName] = value.Value == "NULL" ? null : Uri.UnescapeDataString(value.Value);
        return call;
    }
}

/// <summary>
/// Results as DataSet.GetXml writes them, which the client's XMLToDataSet reads: rows named after
/// their table, one element a column; a table without rows is left out.
/// </summary>
public static class DataSetXml
{
    public static XElement Row(string table, params (string Column, object Value)[] cells) =>
        new(table, cells.Select(cell => new XElement(cell.Column, cell.Value ?? "")));

    public static string Of(params object[] rows) => new XElement("NewDataSet", rows).ToString(SaveOptions.DisableFormatting);

    /// <summary>A one-row, one-column result, such as an error word.</summary>
    public static string Word(string column, string word) => Of(Row("Table", (column, word)));
}

/// <summary>
/// The client's EncryptAES scheme: key = PBKDF2-SHA1(key text, 32-byte salt, 1000 rounds), AES-256-CBC,
/// text = Base64(IV ‖ salt ‖ ciphertext).
/// </summary>
public static class Aes256
{
    public static string Encrypt(string key, string text)
    {
        byte[] salt = RandomNumberGenerator.GetBytes(32);
        using var aes = Aes.Create();
        aes.Key = Rfc2898DeriveBytes.Pbkdf2(key, salt, 1000, HashAlgorithmName.SHA1, 32);
        return Convert.ToBase64String([.. aes.IV, .. salt, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV)]);
    }

    public static string Decrypt(string key, string text)
    {
        byte[] data = Convert.FromBase64String(text);
        using var aes = Aes.Create();
        aes.Key = Rfc2898DeriveBytes.Pbkdf2(key, data[16..48], 1000, HashAlgorithmName.SHA1, 32);
        return Encoding.UTF8.GetString(aes.DecryptCbc(data[48..], data[..16]));
    }
}

/// <summary>
/// The service's methods: each public method taking a <see cref="Call"/> answers the SOAP method of
/// its name, on either endpoint. They are spread over one file per area (Accounts.cs, Projects.cs, ...).
/// </summary>
public partial class PelmerexService
{
    readonly ServerSettings _settings;
    readonly Store _store;
    readonly TextWriter _log;

    public PelmerexService(ServerSettings settings, TextWriter log)
    {
        _settings = settings;
        _log = log;
        _store = Store.Load(settings.Data);
    }

    /// <summary>
    /// Runs one call, one at a time, and saves the state after it. A main-service call from a
    /// version the server knows to be outdated is answered INVALID_VERSION.
    /// </summary>
    internal string Answer(Call call)
    {
        var method = GetType().GetMethod(call.Method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, [typeof(Call)])
            ?? throw new MissingMethodException(nameof(PelmerexService), call.Method);
        lock (_store)
        {
            string version = call["versionToken"];
            if (_settings.Versions.SkipLast(1).Any(v => Same(v.Token, version)))
                return "INVALID_VERSION";
            string result = (string)method.Invoke(this, [call]);
            _store.Save();
            return result;
        }
    }

    /// <summary>Tokens are compared without regard to letter case.</summary>
    static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>A new token, upper-case and hyphenated, as the client stores and compares them.</summary>
    static string NewToken() => Guid.NewGuid().ToString().ToUpper();

    static string Now() => DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");
}
