using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Grunt.Tests
{
    // stubs/grunt-server.py on a free loopback port, serving the rows that a test gives it
    public sealed class TenantServer : IDisposable
    {
        public const string Tenant = "ixvotor";
        public readonly string Address;
        private readonly string _messages = Path.Combine(Harness.TempDir(), "messages.json");
        private readonly Process _process;

        public TenantServer()
        {
            string cert = Harness.Exec("bash", $"\"{Harness.Stubs}make-cert\"").StandardOutput.ReadToEnd().Trim();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Address = "localhost:" + port;
            Serve();
            _process = Harness.Exec("python3", $"\"{Harness.Stubs}grunt-server.py\" {port} \"{cert}/localhost.crt\" \"{cert}/localhost.key\" \"{_messages}\"");
            _process.StandardOutput.ReadLine(); // listening
        }

        public void Serve(params JObject[] rows)
            => File.WriteAllText(_messages, JsonConvert.SerializeObject(new Dictionary<string, JObject[]> { [Tenant] = rows }));

        public void Dispose()
        {
            _process.Kill();
            Directory.Delete(Path.GetDirectoryName(_messages), true);
        }
    }

    [CollectionDefinition("tenant")]
    public class TenantCollection : ICollectionFixture<TenantServer> { }

    // A run folder (the working directory, holding the install settings) and the user's settings folder in it.
    // Poll() runs one cycle of a Poller made as Program.Main makes it; Start() runs Grunt.exe under mono there.
    public sealed class Agent : IDisposable
    {
        private static readonly Type PollerType = typeof(GruntRow).Assembly.GetType("Grunt.Poller");
        public readonly string RunDir = Harness.TempDir();
        public string SettingsDir => Path.Combine(RunDir, "data", "IxvoTor");
        public string InstallSettings => Path.Combine(RunDir, @"C:\Program Files\IxvoTor\Grunt.json");
        private readonly string _server, _tenant;
        private object? _poller;

        public Agent(string server, string tenant = TenantServer.Tenant)
        {
            _server = server;
            _tenant = tenant;
            Directory.SetCurrentDirectory(RunDir);
            File.WriteAllText(InstallSettings, JsonConvert.SerializeObject(new AppSettings
                { Server = server, TenantDisplayName = "IxvoTor IT", Tenant = tenant, Client = "TEST-PC" }));
        }

        public string ActivityLog => Path.Combine(SettingsDir, "activity.txt");
        public string Log => File.Exists(ActivityLog) ? File.ReadAllText(ActivityLog) : "";

        public JObject Settings
        {
            get => JObject.Parse(File.ReadAllText(Path.Combine(SettingsDir, "Grunt.json")));
            set { Directory.CreateDirectory(SettingsDir); File.WriteAllText(Path.Combine(SettingsDir, "Grunt.json"), value.ToString()); }
        }

        // One poll cycle; returns the toasts it showed
        public string Poll()
        {
            _poller ??= Activator.CreateInstance(PollerType, SettingsDir, _server, "IxvoTor IT", _tenant, "TEST-PC", "SERIAL-1");
            var console = Console.Out;
            var toasts = new StringWriter();
            Console.SetOut(toasts);
            try { PollerType.GetMethod("Poll", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(_poller, null); }
            finally { Console.SetOut(console); }
            return toasts.ToString();
        }

        // Runs Grunt.exe until the activity log holds logText or it exits; Code is -1 when it was still running
        public (int Code, string Output, string Errors) Start(string logText)
        {
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Grunt.exe")}\"")
            {
                WorkingDirectory = RunDir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(RunDir, "data");
            using var process = Process.Start(start);
            var output = process.StandardOutput.ReadToEndAsync();
            var errors = process.StandardError.ReadToEndAsync();
            Harness.WaitFor(() => process.HasExited || Log.Contains(logText));
            int code = process.HasExited ? process.ExitCode : -1;
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
            return (code, output.Result, errors.Result);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(RunDir, true);
        }
    }

    public static class Harness
    {
        public static readonly string Stubs = FindStubs();

        public static JObject Row(int id, object? fields = null)
        {
            var row = new JObject { ["id"] = id, ["subtitle"] = $"Row {id}", ["message"] = $"Message {id}" };
            if (fields != null) row.Merge(JObject.FromObject(fields));
            return row;
        }

        // How a toast shows a row's subtitle
        public static string Shown(int id) => $"<text>Row {id}</text>";

        // Which of rows 1..rows the toasts show
        public static int[] ShownRows(string toasts, int rows) => Enumerable.Range(1, rows).Where(id => toasts.Contains(Shown(id))).ToArray();

        public static string Stamp(TimeSpan fromNow) => DateTime.Now.Add(fromNow).ToString("yyyy-MM-dd HH:mm:ss");

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "grunt-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static Process Exec(string file, string arguments)
            => Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });

        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            for (var until = DateTime.Now.AddSeconds(seconds); DateTime.Now < until; Thread.Sleep(200))
                if (condition()) return true;
            return false;
        }

        private static string FindStubs()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "stubs"))) return Path.Combine(dir.FullName, "stubs") + "/";
            throw new DirectoryNotFoundException("stubs/");
        }
    }
}
