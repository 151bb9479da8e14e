/*
 * Runs the app in process from a fresh copy of its data folder and checks that the first screen it
 * shows is a login screen.
 */
using System;
using System.IO;
using Sydenor.Player;
using Sydenor.Tests.Support;
using Sydenor.UI;
using Sydenor.UI.Login;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests
{
    public class StartTests
    {
        [Fact]
        public void A_first_run_starts_on_the_login_screen()
        {
            // The start program's data folder, copied so that the run is a first run.
            var data = Path.Combine(Path.GetTempPath(), "sydenor-start-" + Guid.NewGuid().ToString("N"));
            // Paths are kept relative to player-data, so the copy has the same layout; each file's
            // folder is created before the file is copied into it.
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "player-data"), "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(data, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "player-data"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.Copy(file, target);
            }

            InProcessApp.Run(() =>
            {
                UnityEngine.Player.Init(data);
                Program.BuildSplashScene();
                // Frames are pumped until the screen stack holds a screen or 3000 frames have
                // passed, so a start that never shows a screen ends the wait instead of hanging.
                var end = Time.frameCount + 3000;
                UnityEngine.Player.Run(() => UIController.Instance?.ScreenStack?.Screens.Count > 0 || Time.frameCount > end);

                Assert.IsAssignableFrom<LoginScreenBase>(UIController.Instance.ScreenStack.Screens[0]);
            });
        }
    }
}
