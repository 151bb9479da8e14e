using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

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

        private List<string> output = new List<string>();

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
            return Run(bound, new[] { "--script", Script }, null);
        }

        /// <summary>
        /// Starts the player with its commands on standard input, each as play sends it (play may wait for the servers' lines
        /// between them), and returns its output lines as Run does.
        /// </summary>
        public List<string> Run(TimeSpan bound, Action<Action<string>> play) => Run(bound, Array.Empty<string>(), play);

        private List<string> Run(TimeSpan bound, string[] script, Action<Action<string>> play)
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = play != null,
            };
            foreach (var arg in new[] { typeof(Player.Program).Assembly.Location, Data }.Concat(Arguments).Concat(script)) start.ArgumentList.Add(arg);
            var lines = output = new List<string>();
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
            try
            {
                play?.Invoke(command =>
                {
                    process.StandardInput.WriteLine(command);
                    process.StandardInput.Flush();
                });
            }
            catch
            {
                process.Kill(true);
                throw;
            }
            if (!process.WaitForExit(bound)) process.Kill(true);
            process.WaitForExit();
            lock (lines) return lines.ToList();
        }

        /// <summary>
        /// Waits until the running player has printed a line that matches (for play, between the commands it sends).
        /// </summary>
        public bool WaitForLine(Func<string, bool> match, TimeSpan timeout) => Until(() =>
        {
            lock (output) return output.Any(match);
        }, timeout);

        /// <summary>
        /// Waits until the condition holds, looking every 50 ms (the player and the stand-in share the few cores).
        /// </summary>
        public static bool Until(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(50);
            }

            return true;
        }

        public void Dispose()
        {
            File.Delete(Script);
            Directory.Delete(Data, true);
        }
    }
}
