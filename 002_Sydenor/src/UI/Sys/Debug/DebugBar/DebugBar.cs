/*
 * Builds a UI Toolkit debug overlay at runtime and exposes setters that other code calls to show
 * fps, memory, quality, career, lag, simulator and video player state. Init must run first: it
 * creates the controller and the UIDocument, then LoadViews binds named UXML elements to fields
 * and wires buttons either to the controller or to ToggleDebugPanel. ToggleDebugPanel clones a
 * template into the root on the first click and removes it on the next. The highContrast flag is
 * shared, so panels opened later match the current contrast setting.
 */
using System;
using System.Linq;
using PeldaRia.UI.Util;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.Debug.DebugBar.Cache;
using Sydenor.UI.Sys.Debug.DebugBar.DeepLink;
using Sydenor.UI.Sys.Debug.DebugBar.Scaling;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.Sys.Debug.DebugBar
{
    public class DebugBar : MonoBehaviour
    {
        /// <summary>
        /// Shows or hides the whole bar through the root element, while the GameObject and its
        /// controller stay active.
        /// </summary>
        public bool Shown
        {
            get => root.GetDisplay();
            set => root.SetDisplay(value);
        }

        /// <summary>
        /// Init writes the reference resolution and sorting order into this object, so any other
        /// document using the same PanelSettings sees the same values.
        /// </summary>
        [SerializeField] private PanelSettings panelSettings;

        /// <summary>
        /// The main tree for the bar; the five assets below are panel templates passed to
        /// ToggleDebugPanel, where a missing one only logs an error.
        /// </summary>
        [SerializeField] private VisualTreeAsset debugBarAsset;
        [SerializeField] private VisualTreeAsset cacheAsset;
        [SerializeField] private VisualTreeAsset deepLinkAsset;
        [SerializeField] private VisualTreeAsset garageAsset;
        [SerializeField] private VisualTreeAsset screensAsset;
        [SerializeField] private VisualTreeAsset qualityAsset;

        private DebugBarController controller;
        private DebugBarNavigation navigation;

        private UIDocument document;
        private VisualElement root;
        /// <summary>
        /// Flipped by ToggleHighContrast and also applied to each panel cloned later, so new panels
        /// match the existing ones.
        /// </summary>
        private bool highContrast;

        private VisualElement background;
        private VisualElement ear;

        private VisualElement lowMemoryIndicator;

        private Label memoryAllocated;
        private Label memoryReserved;
        private Label memoryGpu;
        private Label quality;
        private Label fps;

        private VisualElement careerBox;
        private Label career;

        private VisualElement lagsBox;
        private Label lags;

        private Label simulator;

        private VisualElement playerBox;
        private Label playerType;

        private Button contrastButton;
        private Button cacheButton;
        private Button lmButton;
        private Button toastButton;
        private Button rideAlertButton;
        private Button garageButton;
        private Button scalingButton;
        private Button qualityButton;
        private Button deepLinkButton;
        private Button iconCreatorButton;

        private VisualElement simulatorBox;
        private Button simulatorButton;
        private Slider simulatorSlider;
        private Label simulatorValueLabel;

        private VisualElement careerModifyBox;
        private Button careerPlus;
        private Button careerMinus;

        public void Init()
        {
            panelSettings.referenceResolution = Platform.IsMobile ? new Vector2Int(1300, 1) : new Vector2Int(1920, 1);

            // Added before LoadViews because LoadViews subscribes controller methods to buttons;
            // OnEnable also treats a non-null controller as the sign that Init has run.
            controller = gameObject.AddComponent<DebugBarController>();

            document = gameObject.AddComponent<UIDocument>();
            document.panelSettings = panelSettings;
            document.visualTreeAsset = debugBarAsset;
            document.panelSettings.sortingOrder = ScreenOrder.DebugBar;

            root = document.rootVisualElement;

            LoadViews();
        }

        private void OnEnable()
        {
            // OnEnable can run before Init, when controller is still null, so that case is
            // skipped. After a re-enable the UIDocument may hold a new root, which leaves the
            // cached elements and callbacks stale. The comparison rebinds only in that case, so
            // the same tree is never subscribed twice.
            if (controller != null && root != document.rootVisualElement)
            {
                LoadViews();
            }
        }

        private void OnDestroy()
        {
            // navigation is null if LoadViews never ran.
            navigation?.Dispose();
        }

        private void LoadViews()
        {
            root = document.rootVisualElement;

            // Each name passed to AssertQ must exist in the UXML under the parent it is queried
            // from.
            background = root.AssertQ("Background");
            ear = background.AssertQ("Ear");

            var staticElems = root.AssertQ("Static");
            lowMemoryIndicator = staticElems.AssertQ("LowMemoryWarning");
            memoryAllocated = staticElems.AssertQ("MemoryAllocated").AssertQ<Label>("Value");
            memoryReserved = staticElems.AssertQ("MemoryReserved").AssertQ<Label>("Value");
            memoryGpu = staticElems.AssertQ("MemoryGpu").AssertQ<Label>("Value");
            quality = staticElems.AssertQ("Quality").AssertQ<Label>("Value");
            fps = staticElems.AssertQ("Fps").AssertQ<Label>("Value");
            careerBox = staticElems.AssertQ("Career");
            career = careerBox.AssertQ<Label>("Value");
            lagsBox = staticElems.AssertQ("Lags");
            lags = lagsBox.AssertQ<Label>("Value");
            simulator = staticElems.AssertQ("Simulator").AssertQ<Label>("Value");
            playerBox = staticElems.AssertQ("Player");
            playerType = playerBox.AssertQ("PlayerType").AssertQ<Label>("Value");

            var dynamicElems = root.AssertQ("Dynamic");
            contrastButton = dynamicElems.AssertQ<Button>("ContrastButton");
            cacheButton = dynamicElems.AssertQ<Button>("CacheButton");
            lmButton = dynamicElems.AssertQ<Button>("LMButton");
            toastButton = dynamicElems.AssertQ<Button>("ToastButton");
            rideAlertButton = dynamicElems.AssertQ<Button>("RideAlertButton");
            garageButton = dynamicElems.AssertQ<Button>("GarageButton");
            scalingButton = dynamicElems.AssertQ<Button>("ScalingButton");
            qualityButton = dynamicElems.AssertQ<Button>("QualityButton");
            deepLinkButton = dynamicElems.AssertQ<Button>("DeepLinkButton");
            iconCreatorButton = dynamicElems.AssertQ<Button>("IconCreatorButton");

            simulatorBox = dynamicElems.AssertQ("Simulator");
            simulatorButton = simulatorBox.AssertQ<Button>("Button");
            simulatorSlider = simulatorBox.AssertQ<Slider>("Slider");
            simulatorValueLabel = simulatorBox.AssertQ<Label>("Value");

            careerModifyBox = dynamicElems.AssertQ("Career");
            careerPlus = careerModifyBox.AssertQ<Button>("Plus");
            careerMinus = careerModifyBox.AssertQ<Button>("Minus");

            // The bar starts collapsed; clicking the background or the ear flips the "expanded"
            // class.
            background.EnableInClassList("expanded", false);
            background.AddManipulator(new Clickable(ToggleExpand));
            ear.AddManipulator(new Clickable(ToggleExpand));

            // Starts hidden; ShowLowMemoryWarning reveals it for three seconds.
            lowMemoryIndicator.AddToClassList("hidden");

            contrastButton.clicked += ToggleHighContrast;
            // The string is both the cloned panel's name and the key ToggleDebugPanel uses to find
            // it again, so each must be unique among root's direct children. The scaling button
            // opens the "Screens" panel.
            cacheButton.clicked += () => ToggleDebugPanel<DebugBarCache>("Cache", cacheAsset);
            lmButton.clicked += () => LowMemoryWarning.TestInvoke();
            toastButton.clicked += controller.ShowToast;
            rideAlertButton.clicked += controller.ShowRideAlert;
            garageButton.clicked += () => ToggleDebugPanel<DebugBarGarage>("Garage", garageAsset);
            scalingButton.clicked += () => ToggleDebugPanel<DebugBarScreens>("Screens", screensAsset);
            qualityButton.clicked += () => ToggleDebugPanel<DebugBarQuality>("Quality", qualityAsset);
            deepLinkButton.clicked += () => ToggleDebugPanel<DebugBarDeepLink>("DeepLink", deepLinkAsset);

            simulatorButton.clicked += controller.ToggleSimulator;
            // Moving the slider always switches the simulator on at the new value.
            // SetSimulatorState sets the slider without notification, so its updates do not loop
            // back here.
            simulatorSlider.RegisterCallback<ChangeEvent<float>>(evt => controller.SetSimulator(true, evt.newValue));
            careerPlus.clicked += controller.IncreaseCareerLevel;
            careerMinus.clicked += controller.DecreaseCareerLevel;

            // Unlike ToggleExpand, this callback sets the expanded state explicitly to the value
            // navigation passes.
            navigation = new DebugBarNavigation(root, toggleOn => background.EnableInClassList("expanded", toggleOn));

            //setting this to invisible as we are currently not sure we will use it but only keep it for IEVO's migration tool to Unity 6
            iconCreatorButton.SetDisplay(false);
        }

        private void ToggleDebugPanel<T>(string name, VisualTreeAsset asset) where T : UitkTemplateScript
        {
            // Only root's direct children are searched. For example, the first CacheButton click
            // adds a child named "Cache", and the second finds and removes it.
            var existing = root.Children().FirstOrDefault(x => x.name == name);
            if (existing != null)
            {
                existing.RemoveFromHierarchy();
                return;
            }

            if (asset == null)
            {
                UnityEngine.Debug.LogError($"DebugBar: Missing asset for {name} panel.");
                return;
            }

            var ui = asset.CloneTree();
            // The container ignores picking, so its empty area does not swallow clicks meant for
            // elements beneath it. Its children keep their own picking modes.
            ui.pickingMode = PickingMode.Ignore;
            ui.name = name;
            // Only the first element with the class in the new panel is synced here, while
            // ToggleHighContrast updates every match.
            ui.Q(className: "background-color")?.EnableInClassList("high-contrast", highContrast);

            // T is built by reflection with the cloned tree as its only constructor argument. A T
            // without a matching constructor makes CreateInstance throw. The instance is
            // discarded, so it lives only through whatever it attaches to ui.
            _ = Activator.CreateInstance(typeof(T), ui);
            root.Add(ui);
            // The rescan runs after the add, so navigation includes the new panel's elements.
            navigation.ReScan();
        }

        public void ToggleHighContrast()
        {
            highContrast = !highContrast;

            // ReSharper disable once RedundantLambdaParameterType
            root.Query(className: "background-color")
                .ForEach((VisualElement x) => x.EnableInClassList("high-contrast", highContrast));
        }

        public void SetFps(float? value)
        {
            // For example, 59.94 shows as "59.9 fps", and null shows as "---".
            fps.text = value.HasValue ? $"{value:0.0} fps" : "---";
        }

        public void SetQuality(string value)
        {
            quality.text = value;
        }

        /// <summary>
        /// Each value is handled on its own; a null one shows "---" and the others are still
        /// formatted.
        /// </summary>
        public void SetMemory(long? allocated, long? reserved, long? gpu)
        {
            memoryAllocated.text = allocated.HasValue ? Units.FormatMemory(allocated.Value) : "---";
            memoryReserved.text = reserved.HasValue ? Units.FormatMemory(reserved.Value) : "---";
            memoryGpu.text = gpu.HasValue ? Units.FormatMemory(gpu.Value) : "---";
        }

        public void SetCareer(string value)
        {
            // A null or empty value hides the box, and the text is still assigned.
            careerBox.SetDisplay(!string.IsNullOrEmpty(value));
            career.text = value;
        }

        public void SetLags(int? value)
        {
            // Null hides the box without touching the old text. A value of 3 shows "3".
            if (!value.HasValue)
            {
                lagsBox.SetDisplay(false);
                return;
            }
            
            lagsBox.SetDisplay(true);
            lags.text = $"{value.Value}";
        }

        public void SetSimulatorState(bool available, bool on, float power, float relativePower)
        {
            // When the simulator is unavailable, the status reads "Unavailable" and the control
            // box is hidden. When it is off, the box shows only the button. When it is on, power
            // is rounded to whole watts (152.6 shows "153 W"). relativePower sets the slider
            // without raising a ChangeEvent.
            if (!available)
            {
                simulator.text = "Unavailable";
                simulatorBox.SetDisplay(false);
            }
            else
            {
                simulatorBox.SetDisplay(true);

                if (!on)
                {
                    simulator.text = "Off";
                    simulatorValueLabel.SetDisplay(false);
                    simulatorSlider.SetDisplay(false);
                    simulatorButton.text = "Simulator OFF";
                }
                else
                {
                    simulator.text = $"{power:0} W";
                    simulatorValueLabel.SetDisplay(true);
                    simulatorSlider.SetDisplay(true);
                    simulatorValueLabel.text = $"{power:0} W";
                    simulatorButton.text = "Simulator ON";
                    simulatorSlider.SetValueWithoutNotify(relativePower);
                }
            }
        }

        public void SetNoVideo()
        {
            playerBox.SetDisplay(false);
        }

        public void SetAvrVideo(bool ready)
        {
            playerBox.SetDisplay(true);
            // A trailing "..." marks a player that is not ready yet.
            playerType.text = ready ? "AVRPlayer" : "AVRPlayer...";
        }

        public void SetSydenorVideo(bool ready, string name)
        {
            playerBox.SetDisplay(true);
            // With a null name, the ready case shows "" and the not-ready case shows "...",
            // because null + "..." is "...".
            playerType.text = ready ? name ?? "" : name + "...";
        }

        public void ShowLowMemoryWarning()
        {
            lowMemoryIndicator.RemoveFromClassList("hidden");
            // Each call schedules its own hide. Calls at 0 ms and 2000 ms therefore hide the
            // warning at 3000 ms, not 5000 ms.
            lowMemoryIndicator.schedule.Execute(() => lowMemoryIndicator.AddToClassList("hidden")).StartingIn(3000);
        }

        public void FireLagSignalEffect()
        {
            playerBox.AddToClassList("lag");
            // Adds the "lag" class as a 100 ms flash on the player box.
            playerBox.schedule.Execute(() => playerBox.RemoveFromClassList("lag")).StartingIn(100);
        }

        public void ShowCareerDetailScreenDebugViews(bool show)
        {
            careerModifyBox.SetDisplay(show);
        }

        private void ToggleExpand()
        {
            // Flips the current state, whereas the navigation callback sets it directly.
            background.ToggleClass("expanded");
        }
    }
}
