// The start program: does Unity's part for the app's splash scene on the engine stand-in, and nothing more.
// It builds the scene's objects with the preloader's serialized fields set, then runs frames until the app quits
// or the user presses Ctrl+C. Usage: dotnet run --project player -- <data folder> [--frames N]
using System;
using System.Linq;
using System.Reflection;
using Sydenor.UI;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Composers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Image = UnityEngine.UI.Image;

namespace Sydenor.Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var dataFolder = args.Length > 0 && !args[0].StartsWith("--") ? args[0] : "data";
            var frameIndex = Array.IndexOf(args, "--frames");
            var frames = frameIndex >= 0 ? int.Parse(args[frameIndex + 1]) : int.MaxValue;

            // The app is built for Windows and macOS players, not Linux: the player runs as the Windows one unless told.
            if (Environment.GetEnvironmentVariable("SYDENOR_PLATFORM") == null)
            {
                Environment.SetEnvironmentVariable("SYDENOR_PLATFORM", nameof(RuntimePlatform.WindowsPlayer));
            }

            UnityEngine.Player.Init(dataFolder);
            var preloader = BuildSplashScene();
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} PLAYER splash scene built: {preloader.name} (background, logo, text), UIController goes on {UIControllerObjectName}");
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                UnityEngine.Player.Context.Post(_ => Application.Quit(), null);
            };
            var screens = "";
            var splashShown = true;
            UnityEngine.Player.Run(() =>
            {
                if (splashShown && !preloader)
                {
                    splashShown = false;
                    Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} PLAYER splash closed; UIController added: {(bool)UIController.Instance}");
                }
                // The host's own line: the app's screen stack, bottom first, each time it changes.
                var stack = UIController.Instance?.ScreenStack?.Screens;
                var now = stack == null ? "" : string.Join(" > ", stack.Select(s => s.GetType().Name));
                if (now != screens) Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} PLAYER screens: {now}");
                screens = now;
                return Time.frameCount >= frames;
            });
            return 0;
        }

        /// <summary>
        /// The splash scene: a canvas holding the preloader (background, logo, text) and the object that receives
        /// UIController. The preloader's object starts inactive, so its fields are set before Awake, as a scene load does.
        /// </summary>
        private const string UIControllerObjectName = "UIController";

        public static UIControllerPreloader BuildSplashScene()
        {
            // The UI Toolkit manager the scene holds; its views come from data/app/Resources/UIToolkit, else blank placeholders.
            var ui = new GameObject("UI");
            ui.SetActive(false);
            var screensManager = ui.AddComponent<UitkScreensManager>();
            Set(screensManager, "panelSettings", ScriptableObject.CreateInstance<PanelSettings>());
            foreach (var asset in new[] { "modalBackgroundAsset", "fullScreenLoadingAsset", "defaultTooltip", "toast", "toastContainer" })
            {
                var tree = Resources.Load<VisualTreeAsset>("UIToolkit/" + asset) ?? ScriptableObject.CreateInstance<VisualTreeAsset>();
                tree.name = asset;
                Set(screensManager, asset, tree);
            }
            Set(screensManager, "screenPrefabs", Array.Empty<UitkScreen>());
            Set(screensManager, "dialogAssets", Array.Empty<VisualTreeAsset>());
            Set(screensManager, "composers", Array.Empty<UitkComposer>());
            ui.SetActive(true);

            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            var uiController = new GameObject(UIControllerObjectName);
            var splash = new GameObject("Preloader", typeof(RectTransform));
            splash.transform.SetParent(canvas.transform, false);
            splash.SetActive(false);

            var background = Child<Image>(splash, "Background");
            background.color = Color.black;
            var preloader = splash.AddComponent<UIControllerPreloader>();
            Set(preloader, "skipInEditor", false);
            Set(preloader, "gameObjectToPlaceUIController", uiController);
            Set(preloader, "background", background);
            Set(preloader, "logo", Child<Image>(splash, "Logo"));
            Set(preloader, "text", Child<TextMeshProUGUI>(splash, "Text"));
            Set(preloader, "fadeDuration", 0.5f);
            Set(preloader, "delay", 0.5f);
            Set(preloader, "minimumLogoDelay", 1f);
            splash.SetActive(true);
            return preloader;
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child.AddComponent<T>();
        }

        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.SetValue(target, value);
    }
}
