using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Sydenor.Tests.Support
{
    /// <summary>
    /// Runs the start program in a child process, as a user starts it: the engine stand-in starts once per process, so each
    /// start of the app needs a process of its own. The data folder is a fresh copy of player/data that stays for the next run
    /// (a second start on the same folder) until Dispose.
    /// </summary>
    public sealed class PlayerRun : IDisposable
    {
        public string Data { get; } = Path.Combine(Path.GetTempPath(), "sydenor-player-" + Guid.NewGuid().ToString("N"));

        private string Script => Data + ".script";

        /// <summary>
        /// More arguments after the data folder, as a user gives them (a deep link the app is started with).
        /// </summary>
        public List<string> Arguments { get; } = new List<string>();

        public PlayerRun()
        {
            var source = Path.Combine(AppContext.BaseDirectory, "player-data");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(Data, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.Copy(file, target);
            }
        }

        /// <summary>
        /// The commands of a typed login from a first start (onboarding, email, password), for scripts that start there.
        /// </summary>
        public static string[] LogIn(string email, string password) =>
            new[] { "click signInButton", $"type EmailInput {email}", "click LoginButton", $"type PasswordInput {password}", "click LoginButton" };

        /// <summary>
        /// Starts the player with the commands as its script and returns its output lines once it has quit, or once the bound
        /// has passed (it is stopped then).
        /// </summary>
        public List<string> Run(TimeSpan bound, params string[] commands)
        {
            File.WriteAllLines(Script, commands);
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var arg in new[] { typeof(Player.Program).Assembly.Location, Data }.Concat(Arguments).Concat(new[] { "--script", Script })) start.ArgumentList.Add(arg);
            var lines = new List<string>();
            using var process = new Process { StartInfo = start };
            DataReceivedEventHandler add = (_, e) =>
            {
                if (e.Data != null) lock (lines) lines.Add(e.Data);
            };
            process.OutputDataReceived += add;
            process.ErrorDataReceived += add;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (!process.WaitForExit(bound)) process.Kill(true);
            process.WaitForExit();
            lock (lines) return lines.ToList();
        }

        public void Dispose()
        {
            File.Delete(Script);
            Directory.Delete(Data, true);
        }
    }
}
