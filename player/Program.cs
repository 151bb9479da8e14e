// The start program: does Unity's part for the app's splash scene on the engine stand-in, and nothing more.
// It builds the scene's objects with the preloader's serialized fields set, then runs frames until the app quits
// or the user presses Ctrl+C, playing the mouse, keyboard and screen commands it reads (Commands.cs) from the script
// or from standard input. Usage: dotnet run --project player -- <data folder> [com.sydenor://ACTION?...] [--frames N] [--script FILE]
// A deep link among the arguments is handed to the app as Windows hands one to the app it starts: on its command line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Sydenor.UI;
using Sydenor.UI.Sys.Debug.DebugBar;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Composers;
using Sydenor.UI.UIToolkit.Detail;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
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
            var scriptIndex = Array.IndexOf(args, "--script");

            // The app is built for Windows and macOS players, not Linux: the player runs as the Windows one unless told.
            if (Environment.GetEnvironmentVariable("SYDENOR_PLATFORM") == null)
            {
                Environment.SetEnvironmentVariable("SYDENOR_PLATFORM", nameof(RuntimePlatform.WindowsPlayer));
            }

            UnityEngine.Player.Init(dataFolder);
            // The mouse and keyboard are there before the scene wakes, as a desktop player's are.
            var commands = new Commands(scriptIndex >= 0 ? File.ReadLines(args[scriptIndex + 1]) : null);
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
            },
            // Commands play inside the frame, as Unity handles input, so that the frame's end places what they open (a dialog)
            // before it starts; they wait for the app's first screen, as a user waits for the app to show.
            () =>
            {
                if (screens != "") commands.Step();
            });
            return 0;
        }

        /// <summary>
        /// The splash scene: the UI Toolkit manager, the event system with its input module, and a canvas holding the preloader
        /// (background, logo, text) and the object that receives UIController. The preloader's object starts inactive, so its
        /// fields are set before Awake, as a scene load does.
        /// </summary>
        private const string UIControllerObjectName = "UIController";

        public static UIControllerPreloader BuildSplashScene()
        {
            // The UI Toolkit manager the scene holds; its views come from data/app/Resources/UIToolkit (View), else blank placeholders.
            var ui = new GameObject("UI");
            ui.SetActive(false);
            var screensManager = ui.AddComponent<UitkScreensManager>();
            Set(screensManager, "panelSettings", ScriptableObject.CreateInstance<PanelSettings>());
            foreach (var asset in new[] { "modalBackgroundAsset", "fullScreenLoadingAsset", "defaultTooltip", "toast", "toastContainer" })
            {
                Set(screensManager, asset, View(asset));
            }
            // The manager's lists: a prefab per screen and composer type, a template per dialog type (named after it; an abstract
            // one too, as StartOverOrTeleportDialog asks its own for its subclasses). Prefabs are assets, not scene objects: they
            // sit under an inactive holder, so only their instances wake.
            var types = typeof(UitkScreen).Assembly.GetTypes().Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition).ToArray();
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            Set(screensManager, "screenPrefabs", types.Where(t => t.IsSubclassOf(typeof(UitkScreen))).Select(t => (UitkScreen)Prefab(prefabs, t)).ToArray());
            Set(screensManager, "dialogAssets", typeof(UitkScreen).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(UitkDialog)) && !t.IsGenericTypeDefinition)
                .Select(t => View(t.Name)).ToArray());
            Set(screensManager, "composers", types.Where(t => t.IsSubclassOf(typeof(UitkComposer))).Select(t => (UitkComposer)Prefab(prefabs, t)).ToArray());
            // The scene's holders of the content views: the tile layouts, and a view per detail container type (named after it).
            Prefab(ui, typeof(UitkTileAssets));
            Set(Prefab(ui, typeof(UitkContainerViews)), "containerAssets",
                types.Where(t => t.IsSubclassOf(typeof(DetailContainerScript))).Select(t => View(t.Name)).ToArray());
            // The file dialog the app loads from Resources: SimpleFileBrowser's canvas prefab (it draws nothing here; `pick` answers it).
            var fileBrowser = new GameObject("SimpleFileBrowserCanvas");
            fileBrowser.transform.SetParent(prefabs.transform, false);
            Resources.AddPrefab("SimpleFileBrowserCanvas", fileBrowser.AddComponent<SimpleFileBrowser.FileBrowser>());
            // The uGUI screens' loading indicator instantiates an animated bike (art): a blank placeholder here.
            var bikeLoader = new GameObject("BikeLoaderPrefab", typeof(RectTransform));
            bikeLoader.transform.SetParent(prefabs.transform, false);
            Resources.AddPrefab("AnimatedObjects/Loading Icon/BikeLoaderPrefab", bikeLoader);
            // A map ride's view instantiates its light (art): a blank placeholder here.
            var mapLight = new GameObject("MapLight");
            mapLight.transform.SetParent(prefabs.transform, false);
            Resources.AddPrefab("MapView/MapLight", mapLight);
            ui.SetActive(true);

            // The debug bar the scene holds; UIController sets it up in a debug build with ShowDebugBar. Its views are
            // DebugBar.uxml and DebugBar.<field>.uxml for its panels.
            var debugBar = new GameObject("DebugBar").AddComponent<DebugBar>();
            Set(debugBar, "panelSettings", ScriptableObject.CreateInstance<PanelSettings>());
            foreach (var asset in new[] { "debugBarAsset", "cacheAsset", "deepLinkAsset", "garageAsset", "screensAsset", "qualityAsset" })
            {
                Set(debugBar, asset, View(asset == "debugBarAsset" ? "DebugBar" : "DebugBar." + asset));
            }

            // The main scene's reflection probe and its updater, which the rendered rider views re-bake.
            var probe = new GameObject("ReflectionProbe", typeof(ReflectionProbe));
            probe.SetActive(false);
            Set(probe.AddComponent<Sydenor.UI.Utils.ReflectionProbeUpdater>(), "_reflectionProbe", probe.GetComponent<ReflectionProbe>());
            probe.SetActive(true);

            new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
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

        /// <summary>
        /// A screen's or composer's prefab: the component with its serialized fields as the scene holds them. Its own view
        /// (a screen's screenAsset, a composer's document) is Resources/UIToolkit/&lt;Type&gt;.uxml, any other template field
        /// &lt;Type&gt;.&lt;field&gt;.uxml, else a blank placeholder; serialized arrays and lists start empty, as a scene loads them,
        /// but for a list of named templates (a screen's tooltipAssets) &lt;Type&gt;.&lt;field&gt;/&lt;name&gt;.uxml.
        /// A composer draws into a screen-sized render texture.
        /// </summary>
        private static Component Prefab(GameObject holder, Type type)
        {
            var go = new GameObject(type.Name);
            go.transform.SetParent(holder.transform, false);
            var component = go.AddComponent(type);
            if (component is UitkComposer)
            {
                var document = go.AddComponent<UIDocument>();
                var panel = ScriptableObject.CreateInstance<PanelSettings>();
                panel.targetTexture = new RenderTexture(Screen.width, Screen.height, 24);
                document.panelSettings = panel;
                document.visualTreeAsset = View(type.Name);
            }
            Serialize(component);
            return component;
        }

        /// <summary>
        /// A prefab component's serialized fields as the scene holds them. A field of another script's type (a screen's
        /// MainWidgetIndicators) gets that component on the same object, its fields set alike; each array element holding a
        /// template gets &lt;Type&gt;.&lt;field&gt;.uxml, one view for all of them.
        /// </summary>
        private static void Serialize(Component component)
        {
            var type = component.GetType();
            for (var t = type; t != typeof(MonoBehaviour); t = t.BaseType!)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly) continue;
                    if (f.FieldType == typeof(VisualTreeAsset)) f.SetValue(component, View(f.Name == "screenAsset" ? type.Name : type.Name + "." + f.Name));
                    else if (f.FieldType.IsArray && f.GetValue(component) is Array items && f.FieldType.GetElementType()!.GetFields().FirstOrDefault(x => x.FieldType == typeof(VisualTreeAsset)) is { } asset)
                    {
                        for (var i = 0; i < items.Length; i++)
                        {
                            var item = items.GetValue(i);
                            asset.SetValue(item, View(type.Name + "." + f.Name));
                            items.SetValue(item, i);
                        }
                    }
                    else if (f.FieldType.IsArray && f.GetValue(component) == null)
                    {
                        // A list of named templates (a screen's tooltipAssets): an item per <Type>.<field>/<name>.uxml, under its name.
                        var element = f.FieldType.GetElementType()!;
                        var named = element.GetField("Name") == null ? Array.Empty<VisualTreeAsset>() : Resources.LoadAll<VisualTreeAsset>("UIToolkit/" + type.Name + "." + f.Name);
                        var list = Array.CreateInstance(element, named.Length);
                        for (var i = 0; i < named.Length; i++)
                        {
                            var item = Activator.CreateInstance(element)!;
                            element.GetField("Name")!.SetValue(item, named[i].name);
                            element.GetFields().First(x => x.FieldType == typeof(VisualTreeAsset)).SetValue(item, named[i]);
                            list.SetValue(item, i);
                        }
                        f.SetValue(component, list);
                    }
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) && f.GetValue(component) == null)
                        f.SetValue(component, Activator.CreateInstance(f.FieldType));
                    else if (f.FieldType.IsSubclassOf(typeof(MonoBehaviour)) && f.FieldType.Assembly == type.Assembly && f.GetValue(component) == null)
                    {
                        var part = component.gameObject.AddComponent(f.FieldType);
                        Serialize(part);
                        f.SetValue(component, part);
                    }
                }
            }
        }

        private static VisualTreeAsset View(string name)
        {
            var tree = Resources.Load<VisualTreeAsset>("UIToolkit/" + name) ?? ScriptableObject.CreateInstance<VisualTreeAsset>();
            tree.name = name;
            return tree;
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
