using Microsoft.Extensions.Logging;
using EvleLia.PlatformsInterfaces;
using LorraLix.Extensions;
using GalmeFen.Extensions;
using GalroRel.Extensions;
using SolraVik.Extensions;
using EvleLia.Platforms.Windows;
using EvleLia.Models;
using System.Web;
using NLog.Extensions.Logging;
using System.IO.Pipes;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Maui.LifecycleEvents;

namespace EvleLia;

public static class MauiProgram
{
    private static readonly object _objectLock = new();
    private static readonly object _namedPiperServerThreadLock = new();
    private static EventHandler _protocolEvent;
    private static NamedPipeServerStream _namedPipeServerStream;

    public static event EventHandler ProtocolEvent
    {
        add
        {
            lock (_objectLock)
            {
                _protocolEvent += value;
            }
        }
        remove
        {
            lock (_objectLock)
            {
                _protocolEvent -= value;
            }
        }
    }

    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("NunitoSans-Black.ttf", "NunitoBlack");
                fonts.AddFont("NunitoSans-BlackItalic.ttf", "NunitoBlackItalic");
                fonts.AddFont("NunitoSans-Bold.ttf", "NunitoBold");
                fonts.AddFont("NunitoSans-BoldItalic.ttf", "NunitoBoldItalic");
                fonts.AddFont("NunitoSans-ExtraBold.ttf", "NunitoExtraBold");
                fonts.AddFont("NunitoSans-ExtraBoldItalic.ttf", "NunitoExtraBoldItalic");
                fonts.AddFont("NunitoSans-ExtraLight.ttf", "NunitoLight");
                fonts.AddFont("NunitoSans-ExtraLightItalic.ttf", "NunitoLightItalic");
                fonts.AddFont("NunitoSans-Italic.ttf", "NunitoItalic");
                fonts.AddFont("NunitoSans-Light.ttf", "NunitoLight");
                fonts.AddFont("NunitoSans-LightItalic.ttf", "NunitoLightItalic");
                fonts.AddFont("NunitoSans-Regular.ttf", "Nunito");
                fonts.AddFont("NunitoSans-SemiBold.ttf", "NunitoSemiBold");
                fonts.AddFont("NunitoSans-SemiBoldItalic.ttf", "NunitoSemiBoldItalic");
            })
            .ConfigureLifecycleEvents(events =>
            {
                events.AddWindows(windows =>
                {
                    windows.OnLaunched((window, args) =>
                    {
                        foreach (string input in Environment.GetCommandLineArgs())
                        {
                            ProtocolEventArgs e = ProcessProtocolInput(input);
                            if (e != null)
                            {
                                _protocolEvent?.Invoke(null, e);
                            }
                        }
                    });
                });
            });

        builder.Logging.ClearProviders();
        builder.Logging.AddNLog();

        var appName = "";
        builder.Services.AddTransient<IFolderPicker, FolderPicker>();
#if DEBUG
        appName = "FenroNia";
        builder.Logging.AddDebug();
#else
		appName = "FenroNia";
#endif
        var dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appName, "PelmerexDB", "PelmerexData.db");
        builder.Services.AddHttpClient();
        builder.Services.RemoveAll<Microsoft.Extensions.Http.IHttpMessageHandlerBuilderFilter>();

        var services = builder.Services;
        services.AddPelmerexSettings();
        services.AddGalmeFen(dbPath);
        services.AddGalroRel(dbPath);
        services.AddSolraVik();

        services.AddSingleton<IFolderOpener, FolderOpener>();
        services.AddSingleton<INotificationService, NotificationService>();
        NamedPipeServerCreateServer();
        var app = builder.Build();
        return app;
    }

    private static ProtocolEventArgs ProcessProtocolInput(string input)
    {
        ProtocolTypes ptype = ProtocolTypes.FullRegistration;
        Dictionary<string, string> values = new Dictionary<string, string>();
        var inputs = input.Split("://");
        if (inputs.Length < 2)
            return null;

        string firstCheck = HttpUtility.UrlDecode(inputs[1]);
        if (firstCheck.StartsWith("ShareFolder?"))
        {
            ptype = ProtocolTypes.ShareFolder;
            foreach (string parameter in inputs[1].Split('&'))
            {
                string[] splitParameter = parameter.Split('=');
                if (splitParameter.Length == 2)
                {
                    try
                    {
                        values.Add("folderpath", HttpUtility.UrlDecode(splitParameter[1]));
                    }
                    catch (ArgumentException)
                    {
                        // Ignore this argument which is a duplicate of the other
                    }
                }
            }
        }
        else if (firstCheck.StartsWith("folder"))
        {
            ptype = ProtocolTypes.OpenFolder;
            var projectUserToken = firstCheck.Substring(6);
            if (projectUserToken.EndsWith("/"))
            {
                projectUserToken = projectUserToken.Substring(0, projectUserToken.Length - 1);
            }
            values.Add("projectUserToken", projectUserToken);
        }
        else if (!string.IsNullOrEmpty(firstCheck))
        {
            ptype = ProtocolTypes.FullRegistration;
            var accesstoken = firstCheck;
            if (accesstoken.EndsWith("/"))
            {
                accesstoken = accesstoken.Substring(0, accesstoken.Length - 1);
            }
            values.Add("accesstoken", accesstoken);
        }
        return new ProtocolEventArgs(ptype, values);
    }

    private static void NamedPipeServerCreateServer()
    {
        _namedPipeServerStream = new NamedPipeServerStream("D2915945-7A43-45E1-A1EC-3659A1229A36", PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0);
        _namedPipeServerStream.BeginWaitForConnection(new AsyncCallback(NamedPipeServerConnectionCallback), _namedPipeServerStream);
    }

    private static void NamedPipeServerConnectionCallback(IAsyncResult iAsyncResult)
    {
        try
        {
            if (_namedPipeServerStream == null)
                return;
            _namedPipeServerStream.EndWaitForConnection(iAsyncResult);
            lock (_namedPiperServerThreadLock)
            {
                using (BinaryReader oReader = new BinaryReader(_namedPipeServerStream))
                {
                    int argumentsReceived = (int)oReader.ReadUInt16();
                    for (var i = 0; i < argumentsReceived; i++)
                    {
                        ProtocolEventArgs e = ProcessProtocolInput(oReader.ReadString());
                        if (e != null)
                        {
                            _protocolEvent?.Invoke(null, e);
                        }
                    }
                }
            }
        }
        catch (ObjectDisposedException)
        {
            return;
        }
        catch
        {
        }
        finally
        {
            if (_namedPipeServerStream != null)
                _namedPipeServerStream.Dispose();
        }
        NamedPipeServerCreateServer();
    }
}
