using System.Diagnostics;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using TalviBex.Server;

namespace TalviBex.Tests;

/// <summary>
/// One run of the app as a user has it: the API server stand-in in this process on a free loopback
/// port, and the device stand-in (stubs/Device) started as its own process, driven by typed
/// commands. Each command returns what the device printed, up to its ready line.
/// </summary>
public sealed class Phone : IDisposable
{
    private readonly Process device;
    private readonly StringBuilder log = new();

    public WebApplication Server { get; }
    public ServerState State => Server.Services.GetRequiredService<ServerState>();
    public string DataDirectory { get; }

    /// <summary>What the device printed on starting: the login page.</summary>
    public string Screen { get; private set; }

    public Phone(WebApplication server = null, string dataDirectory = null)
    {
        if (server == null)
        {
            server = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            server.StartAsync().GetAwaiter().GetResult();
        }
        Server = server;
        DataDirectory = dataDirectory ?? Directory.CreateTempSubdirectory("talvibex-phone-").FullName;
        var info = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            StandardOutputEncoding = Encoding.UTF8,
        };
        foreach (var arg in new[] { DeviceDll(), "--server", Server.Urls.First() + "/api", "--data", DataDirectory })
        {
            info.ArgumentList.Add(arg);
        }
        device = Process.Start(info);
        Screen = ReadScreen();
    }

    /// <summary>A second start of the app on the same phone and server, as after closing it.</summary>
    public Phone Restart()
    {
        Quit();
        return new Phone(Server, DataDirectory);
    }

    /// <summary>Lines the device prints when it cannot carry out a command.</summary>
    private static readonly string[] refusals = { "no element:", "no item:", "no button:", "no dialog open", "a dialog is open", "unknown command:", "usage:" };

    /// <summary>Types one command and returns the screen; a command the device cannot carry out fails the test.</summary>
    public string Do(string command)
    {
        device.StandardInput.WriteLine(command);
        device.StandardInput.Flush();
        Screen = ReadScreen();
        var refused = Screen.Split('\n').FirstOrDefault(line => refusals.Any(line.StartsWith));
        if (refused != null)
        {
            throw new InvalidOperationException($"{command}: {refused}");
        }
        return Screen;
    }

    /// <summary>Runs each command in turn and returns the last screen.</summary>
    public string Do(params string[] commands)
    {
        foreach (var command in commands)
        {
            Do(command);
        }
        return Screen;
    }

    public string LogIn(string user = "casey", string password = "walk123") =>
        Do($"type Username {user}", $"type Password {password}", "tap LOGIN");

    private string ReadScreen()
    {
        var screen = new StringBuilder();
        var read = Task.Run(() =>
        {
            string line;
            while ((line = device.StandardOutput.ReadLine()) != null && line != ">")
            {
                screen.AppendLine(line);
            }
        });
        if (!read.Wait(TimeSpan.FromSeconds(90)))
        {
            throw new TimeoutException("The device did not settle:\n" + screen);
        }
        log.Append(screen).AppendLine(">");
        return screen.ToString();
    }

    private void Quit()
    {
        if (!device.HasExited)
        {
            device.StandardInput.WriteLine("quit");
            device.StandardInput.Close();
            if (!device.WaitForExit(10000))
            {
                device.Kill(true);
            }
        }
    }

    public void Dispose()
    {
        Quit();
        Server.StopAsync().GetAwaiter().GetResult();
    }

    /// <summary>The device program built beside this test assembly (same configuration).</summary>
    private static string DeviceDll()
    {
        var here = new DirectoryInfo(AppContext.BaseDirectory);
        var framework = here.Name;
        var configuration = here.Parent.Name;
        var root = here;
        while (!File.Exists(Path.Combine(root.FullName, "TalviBex.sln")))
        {
            root = root.Parent;
        }
        return Path.Combine(root.FullName, "stubs", "Device", "bin", configuration, framework, "Device.dll");
    }
}
