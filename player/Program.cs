// The start program: does Unity's part for the app's splash scene on the engine stand-in, and nothing more.
// It builds the scene's objects with the preloader's serialized fields set, then runs frames until the app quits
// or the user presses Ctrl+C. Usage: dotnet run --project player -- <data folder> [--frames N]
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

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
            BuildSplashScene();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                UnityEngine.Player.Context.Post(_ => Application.Quit(), null);
            };
            UnityEngine.Player.Run(() => Time.frameCount >= frames);
            return 0;
        }

        /// <summary>
        /// The splash scene: a canvas holding the preloader (background, logo, text) and the object that receives
        /// UIController. The preloader's object starts inactive, so its fields are set before Awake, as a scene load does.
        /// </summary>
        public static UIControllerPreloader BuildSplashScene()
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            var uiController = new GameObject("UIController");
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
