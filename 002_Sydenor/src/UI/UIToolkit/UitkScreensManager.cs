/*
 * Keeps one scene-wide UI manager that owns the serialized panel settings, screen and composer
 * prefabs, and dialog, tooltip, toast and loading assets, and hands them out on request. Awake
 * stores the component in the static Instance, so the static asset accessors and any lookup
 * through Instance work only after it has run. Screens and composers are found by the exact
 * runtime type of each prefab, while dialogs are found by asset name. Update relays each frame to
 * whatever subscribed to UpdateEvent, and screen panels are tracked in a list that callers
 * register and unregister.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Composers;
using NLog;
using UnityEngine;
using UnityEngine.UIElements;
using PeldaRia.Logging;

namespace Sydenor.UI.UIToolkit
{
    public class UitkScreensManager : MonoBehaviour
    {
        private static readonly ILogger                Log = SydenorLogger.GetLogger();
        public static           UitkScreensManager     Instance { get; set; }
        /// <summary>
        /// These static accessors go through Instance, so reading one before any manager's Awake
        /// has run throws a NullReferenceException.
        /// </summary>
        public static           VisualTreeAsset        ModalBackgroundAsset => Instance.modalBackgroundAsset;
        public static           VisualTreeAsset        FullScreenLoadingAsset => Instance.fullScreenLoadingAsset;
        public static           VisualTreeAsset        DefaultTooltip => Instance.defaultTooltip;
        public static           VisualTreeAsset        Toast => Instance.toast;
        public static           VisualTreeAsset        ToastContainer => Instance.toastContainer;
        public                  PanelSettings          PanelSettings => panelSettings;
        public                  event Action           UpdateEvent;
        /// <summary>
        /// Panels are added and removed by reference; registering the same panel twice stores it
        /// twice, and each Remove drops only one entry.
        /// </summary>
        private readonly        List<PanelSettings>    screenPanelSettings = new List<PanelSettings>();

        [SerializeField]
        private PanelSettings panelSettings;
        [SerializeField]
        private UitkScreen[] screenPrefabs;
        [SerializeField]
        private VisualTreeAsset modalBackgroundAsset;
        [SerializeField]
        private VisualTreeAsset fullScreenLoadingAsset;
        [SerializeField]
        private VisualTreeAsset[] dialogAssets;
        [SerializeField]
        private UitkComposer[] composers;
        [SerializeField]
        private VisualTreeAsset defaultTooltip;
        [SerializeField]
        private VisualTreeAsset toast;
        [SerializeField]
        private VisualTreeAsset toastContainer;

        private void Awake() {
            // Nothing in this class resets Instance, so a second manager throws here even after
            // the first has been destroyed.
            if (Instance != null) {
                throw new InvalidOperationException("Creating more than one instance of UitkScreensManager singleton is not allowed.");
            }
            Instance = this;
        }

        private void Update() {
            UpdateEvent?.Invoke();
        }

        public void RegisterScreenPanel(PanelSettings panel) {
            screenPanelSettings.Add(panel);
        }

        public void UnregisterScreenPanel(PanelSettings panel) {
            screenPanelSettings.Remove(panel);
        }

        public T InstantiateScreen<T>() where T : UitkScreen {
            // The comparison is by exact type, so a prefab whose component only derives from T
            // does not match; if several share the type, the first in the array wins.
            var prefab = screenPrefabs.FirstOrDefault(s => s.GetType() == typeof(T));
            if (prefab == null) {
                throw new ArgumentOutOfRangeException($"Screen {typeof(T).Name} is not defined.");
            }
            var instance = Instantiate(prefab, transform) as T;
            // Unity appends "(Clone)" to instantiated object names, and stripping it leaves the
            // instance named like its prefab.
            instance.name = instance.name.Replace("(Clone)", "");
            return instance;
        }

        public VisualTreeAsset GetDialogAsset<T>() where T : UitkDialog {
            // Dialog assets must be named exactly like the dialog class, e.g. a class FooDialog
            // needs an asset named FooDialog.
            var asset = dialogAssets.FirstOrDefault(d => d.name == typeof(T).Name);
            if (asset == null) {
                throw new ArgumentOutOfRangeException($"Dialog {typeof(T).Name} is not defined.");
            }
            return asset;
        }

        public T InstantiateComposer<T>() where T : UitkComposer
        {
            var prefab = composers.FirstOrDefault(s => s.GetType() == typeof(T));
            if (prefab == null) {
                throw new ArgumentOutOfRangeException($"Composer {typeof(T).Name} is not defined.");
            }
            // An active GameObject named "UI" must exist; otherwise Find returns null and reading
            // transform throws.
            var uiRoot = GameObject.Find("UI").transform;
            var instance = Instantiate(prefab, uiRoot) as T;
            // CloseAction is set before Init runs, and closing destroys the composer's whole
            // GameObject.
            instance.CloseAction = () => { Destroy(instance.gameObject); };
            instance.Init();
            return instance;
        }

        /// <summary>
        /// Uses the same exact-type test as InstantiateScreen, so callers can check before that
        /// method would throw.
        /// </summary>
        public bool CheckScreenPrefab(Type screenType) {
            return screenPrefabs.Any(s => s.GetType() == screenType);
        }
    }
}
