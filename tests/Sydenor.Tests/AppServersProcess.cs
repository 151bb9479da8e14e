using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Sydenor.Tests
{
    /// <summary>
    /// The server stand-in (stubs/AppServers) as a child process on a fresh copy of its data folder: Start returns once it
    /// listens on the addresses of sydenor.ini, Dispose stops it and deletes the copy. Lines holds what it printed (one line
    /// per request and analytics event); a test may drop more answers into DataFolder before the app asks for them.
    /// </summary>
    public sealed class AppServersProcess : IDisposable
    {
        private readonly Process process;

        public string DataFolder { get; }

        public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();

        private AppServersProcess(string dataFolder)
        {
            DataFolder = dataFolder;
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "AppServers.dll"));
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(dataFolder);
            process = new Process { StartInfo = start };
            process.OutputDataReceived += (_, e) => { if (e.Data != null) Lines.Enqueue(e.Data); };
            process.ErrorDataReceived += (_, e) => { if (e.Data != null) Lines.Enqueue(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public static AppServersProcess Start()
        {
            var servers = new AppServersProcess(CopyFolder(Path.Combine(AppContext.BaseDirectory, "data"), "sydenor-servers-"));
            if (!servers.WaitForLine(l => l.Contains("APPSERVERS listening"), TimeSpan.FromSeconds(30)))
            {
                servers.Dispose();
                throw new InvalidOperationException("The server stand-in did not start: " + string.Join(Environment.NewLine, servers.Lines));
            }

            return servers;
        }

        /// <summary>
        /// The engine stand-in's data folder of this test process, before any test touches the app: AppConfig keeps the
        /// settings files' paths of the first data folder it sees, and the stand-in's default folder holds no sydenor.ini.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseAppData() => Environment.SetEnvironmentVariable("SYDENOR_DATA", NewAppDataFolder());

        /// <summary>
        /// A fresh copy of the start program's data folder (player/data), for an app run.
        /// </summary>
        public static string NewAppDataFolder() => CopyFolder(Path.Combine(AppContext.BaseDirectory, "player-data"), "sydenor-app-");

        public bool WaitForLine(Func<string, bool> match, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (!Lines.Any(match))
            {
                if (DateTime.UtcNow > end || process.HasExited) return Lines.Any(match);
                Thread.Sleep(50);
            }

            return true;
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill(true);
                process.WaitForExit();
            }

            process.Dispose();
            Directory.Delete(DataFolder, true);
        }

        private static string CopyFolder(string source, string prefix)
        {
            var target = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(target, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
                File.Copy(file, copy);
            }

            return target;
        }
    }
}
