using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Caliburn.Micro;
using UnityEngine;
using Xunit;

// Tests change process-wide state (Caliburn's PlatformProvider and IoC, the engine stand-in's player): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sydenor.Tests.Support
{
    /// <summary>
    /// Runs a test that starts the app in the test process, as the Windows player, on the engine stand-in's main thread: its
    /// Player keeps the thread of its first Init for good, so every such test runs on that one thread. When the test ends
    /// the app quits as Unity's does (its timers stop), and Caliburn's provider and IoC, which AppBootstrapper.Init points
    /// at that app and thread, are set back, so a later test that publishes on the UI thread does not wait for a frame.
    /// </summary>
    public static class InProcessApp
    {
        private static readonly BlockingCollection<Action> mainThread = new BlockingCollection<Action>();

        static InProcessApp() => new Thread(() => { foreach (var work in mainThread.GetConsumingEnumerable()) work(); }) { IsBackground = true }.Start();

        public static void Run(Action test)
        {
            var (platform, getInstance, getAllInstances, buildUp) = (PlatformProvider.Current, IoC.GetInstance, IoC.GetAllInstances, IoC.BuildUp);
            var platformName = Environment.GetEnvironmentVariable("SYDENOR_PLATFORM");
            Environment.SetEnvironmentVariable("SYDENOR_PLATFORM", nameof(RuntimePlatform.WindowsPlayer));
            ExceptionDispatchInfo failure = null;
            using var done = new ManualResetEventSlim();
            mainThread.Add(() =>
            {
                try
                {
                    try { test(); } finally { UnityEngine.Player.Shutdown(); }
                }
                catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            });
            done.Wait();
            (PlatformProvider.Current, IoC.GetInstance, IoC.GetAllInstances, IoC.BuildUp) = (platform, getInstance, getAllInstances, buildUp);
            Environment.SetEnvironmentVariable("SYDENOR_PLATFORM", platformName);
            failure?.Throw();
        }
    }
}
