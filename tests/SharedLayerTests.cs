/*
 * Exercises the shared data, encryption and SOAP layers through the same service registrations the
 * program uses, each test building its own provider. The SQLite test runs two batches against a
 * fresh temporary file and reads the rows back. The AES test keys two resolved instances. The SOAP
 * tests route one real HTTP exchange through a local HttpListener, which records what the client
 * sent and replies with a chosen status and result text.
 */
using System.Data;
using System.Net;
using System.Text;
using LorraLix.DataAccess;
using LorraLix.Encryption;
using LorraLix.Exceptions;
using LorraLix.Extensions;
using LorraLix.ExternalAccess;
using LorraLix.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Pelmerex.Tests;

/// <summary>
/// The shared layer (LorraLix) as the program registers it: SQLite, AES and the SOAP client.
/// </summary>
public class SharedLayerTests
{
    /// <summary>
    /// Builds a new provider on every call, so tests share no state beyond what lives in the
    /// database file at the given path; ":memory:" is passed where the database plays no part.
    /// </summary>
    static ServiceProvider Services(string databasePath) =>
        new ServiceCollection().AddHttpClient().AddSQLite(databasePath).AddAESEncryption().AddWebservices().BuildServiceProvider();

    /// <summary>
    /// Turns (key, value) pairs into the request's parameter list, so Request("... $n", ("$n",
    /// "a")) binds "a" to $n; with no pairs the list is empty.
    /// </summary>
    static DataRequest Request(string sql, params (string Key, string Value)[] values) =>
        new(sql, values.Select(v => new DataParameter { Key = v.Key, Value = v.Value }).ToList());

    [Fact]
    public void SqliteBatchIsOneTransactionAndNsNullIsNull()
    {
        // A fresh file name per run keeps rows from earlier runs out of the assertions.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        var data = Services(path).GetRequiredService<IDataAccessor>();
        data.Execute([Request("CREATE TABLE t (Name TEXT, Value TEXT)")]);

        // Both inserts succeed, and "NS_NULL" is stored as a database NULL rather than as text,
        // which the IFNULL in the query below turns back into the word NULL.
        data.Execute([Request("INSERT INTO t VALUES ($n, $v)", ("$n", "a"), ("$v", "1")),
                      Request("INSERT INTO t VALUES ($n, $v)", ("$n", "b"), ("$v", "NS_NULL"))]);
        // The second request fails on a missing table; because a batch is one transaction, the
        // earlier insert of "c" is rolled back too, so only rows a and b remain.
        Assert.Throws<Microsoft.Data.Sqlite.SqliteException>(() =>
            data.Execute([Request("INSERT INTO t VALUES ($n, $v)", ("$n", "c"), ("$v", "2")),
                          Request("INSERT INTO missing VALUES (1)")]));

        DataTable rows = data.Retrieve(Request("SELECT Name, IFNULL(Value, 'NULL') AS Value FROM t ORDER BY Name")).Tables[0];
        Assert.Equal(["a:1", "b:NULL"], rows.Rows.Cast<DataRow>().Select(r => $"{r["Name"]}:{r["Value"]}"));
    }

    [Fact]
    public void AesRoundTripsOnlyWithTheSameKey()
    {
        // Both IEncryption resolutions are keyed identically, so the round trip holds whether the
        // container returns one shared instance or two.
        var services = Services(":memory:");
        var encrypt = services.GetRequiredService<IEncryption>();
        var decrypt = services.GetRequiredService<IEncryption>();
        encrypt.SetEncryptionKey("key one");
        decrypt.SetEncryptionKey("key one");

        string secret = encrypt.Encrypt("user@example.com");
        Assert.NotEqual("user@example.com", secret);
        Assert.Equal("user@example.com", decrypt.Decrypt(secret));

        // Rekeying only the decrypting side must make the same ciphertext unreadable; any
        // exception type is accepted.
        decrypt.SetEncryptionKey("key two");
        Assert.ThrowsAny<Exception>(() => decrypt.Decrypt(secret));
    }

    /// <summary>Answers one SOAP call on 127.0.0.1 with the given status and result text.</summary>
    static async Task<(string Body, string Action, string Result)> CallAsync(HttpStatusCode status, string result, string userName = "abc")
    {
        var listener = new HttpListener();
        // Picks a port from 20000 to 59999, since the upper bound of Next is exclusive.
        int port = Random.Shared.Next(20000, 60000);
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        const string ns = "http://tempuri.org/";
        // Serves exactly one request in the background and returns its raw body and SOAPAction
        // header; the reply wraps the result text in LoginUserResult, which the client must
        // unwrap.
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            string action = context.Request.Headers["SOAPAction"];
            context.Response.StatusCode = (int)status;
            byte[] reply = Encoding.UTF8.GetBytes(
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                $"<LoginUserResponse xmlns=\"{ns}\"><LoginUserResult>{result}</LoginUserResult></LoginUserResponse></soap:Body></soap:Envelope>");
            context.Response.OutputStream.Write(reply);
            context.Response.Close();
            return (body, action);
        });
        try
        {
            var accessor = Services(":memory:").GetRequiredService<IExternalAccessor>();
            string text = await accessor.MakeRequestAsync("LoginUser", new() { { "versionToken", "V1" }, { "eUserName", userName } },
                new Connection($"http://127.0.0.1:{port}/Service.asmx", ns));
            // Awaiting the served task after the call hands the captured request to the caller;
            // the finally stops the listener even when the call throws, as it does in the
            // exception test.
            var (body, action) = await served;
            return (body, action, text);
        }
        finally { listener.Stop(); }
    }

    [Fact]
    public async Task SoapRequestCarriesMethodNamespaceAndParametersAndReturnsResult()
    {
        var (body, action, result) = await CallAsync(HttpStatusCode.OK, "OK-42");
        // The SOAPAction is the namespace followed directly by the method name.
        Assert.Equal("http://tempuri.org/LoginUser", action);
        // Parameters become child elements of the method element, in its namespace and in the
        // order they were given.
        Assert.Contains("<LoginUser xmlns=\"http://tempuri.org/\"><versionToken>V1</versionToken><eUserName>abc</eUserName></LoginUser>", body);
        Assert.Equal("OK-42", result);

        // An ampersand is percent-encoded with the rest, so the envelope stays XML.
        (body, _, _) = await CallAsync(HttpStatusCode.OK, "OK", "R&D team");
        Assert.Contains("<eUserName>R%26D%20team</eUserName>", body);
    }

    [Fact]
    public async Task SoapStatusWordsAndBadStatusBecomeTheirExceptions()
    {
        // Each status word in the result is turned into its exception instead of being returned;
        // an HTTP 500 becomes the server-unavailable exception whatever the body says.
        await Assert.ThrowsAsync<PelmerexOutOfDateException>(() => CallAsync(HttpStatusCode.OK, "INVALID_VERSION"));
        await Assert.ThrowsAsync<PelmerexInvalidUserException>(() => CallAsync(HttpStatusCode.OK, "INVALID_USER"));
        await Assert.ThrowsAsync<PelmerexMaintenanceException>(() => CallAsync(HttpStatusCode.OK, "ZP_MAINTENANCE"));
        await Assert.ThrowsAsync<PelmerexServerUnavailableException>(() => CallAsync(HttpStatusCode.InternalServerError, "x"));
    }
}
