/*
 * Keeps the app's screens as an ordered list, bottom first, all parented under one "Screens"
 * GameObject. Push, Pop, Remove, the pop-to methods and Clear edit the list and destroy or detach
 * the screens they take out. Each then calls ScreenStackModified, which drops destroyed entries
 * and re-sorts by SortingOverride. It also updates CurrentAddress, decides which screens are
 * shown, notifies the top controller, applies scaling and publishes TopScreenChanged. The
 * address-based Push and NavigateTo create or find a screen by its address's screen type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Training;
using PeldaRia.Logging;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.ScreenSystem
{
    /// <summary>
    /// Navigation stack of screens. The last screen in the stack is the top screen.
    /// </summary>
    public class ScreenStack
    {
        private NLog.ILogger log;
        private readonly Caliburn.Micro.IEventAggregator messenger;
        private readonly GameObject root;
        private readonly ScreenAddressResolver screenAddressResolver = new ScreenAddressResolver();
        private IScreenAddress currentAddress;

        /// <summary>
        /// Creates the logger on first access and reuses it afterwards.
        /// </summary>
        protected NLog.ILogger Log => log ?? (log = SydenorLogger.GetLogger(this));

        private List<IScreen> Stack { get; } = new List<IScreen>();

        public event Action AddressUpdated;

        public IScreenAddress CurrentAddress
        {
            get => currentAddress;
            private set
            {
                // The comparison is by reference, so setting the same address object again raises
                // no AddressUpdated event.
                if (currentAddress == value)
                    return;

                currentAddress = value;
                AddressUpdated?.Invoke();
            }
        }

        public IScreen TopScreen => Stack.LastOrDefault();

        /// <summary>
        /// The stack from the bottom up, for callers of the former ScreensController.
        /// </summary>
        public List<IScreen> Screens => Stack;

        /// <summary>
        /// Null when the stack is empty or the top screen is not a UIScreen.
        /// </summary>
        public UIScreen Top => TopScreen as UIScreen;

        public void Pop() => Pop(TopScreen);

        public ScreenStack(Transform uiRoot)
        {
            root = new GameObject("Screens");
            root.transform.parent = uiRoot;
            messenger = Caliburn.Micro.IoC.Get<Caliburn.Micro.IEventAggregator>();

            // A portrait device is first turned to landscape-left, then auto-rotation is limited
            // to the two landscape orientations.
            if (UnityEngine.Screen.orientation == ScreenOrientation.Portrait)
            {
                UnityEngine.Screen.orientation = ScreenOrientation.LandscapeLeft;
            }

            UnityEngine.Screen.autorotateToLandscapeLeft = true;
            UnityEngine.Screen.autorotateToLandscapeRight = true;
            UnityEngine.Screen.autorotateToPortraitUpsideDown = false;
            UnityEngine.Screen.autorotateToPortrait = false;
            UnityEngine.Screen.orientation = ScreenOrientation.AutoRotation;
        }

        public bool HasScreen(IScreen screen) => Stack.Contains(screen);

        /// <summary>
        /// Searches from the top down, so the highest matching screen is returned.
        /// </summary>
        public IScreen GetScreen(Predicate<IScreen> predicate) =>
            Stack.LastOrDefault(s => predicate(s));

        public List<IScreen> GetScreens(Predicate<IScreen> predicate) =>
            Stack.Where(s => predicate(s)).ToList();

        /// <summary>
        /// With no predicate, returns the topmost screen of type T.
        /// </summary>
        public T GetScreen<T>(Predicate<T> predicate = null) where T : class, IScreen =>
            Stack.LastOrDefault(s => s is T typed && (predicate == null || predicate(typed))) as T;

        public void Push(IScreen screen)
        {
            // A screen that is already on the stack moves to the top instead of appearing twice.
            if (Stack.Contains(screen))
            {
                Log.Warn("Trying to push screen that is already in stack: {0}", screen?.name);
                Stack.Remove(screen);
            }

            Stack.Add(screen);
            screen.transform.SetParent(root.transform);

            // Any screen that is neither a UitkScreen nor a BaseScreen throws
            // NotSupportedException.
            if (screen is UitkScreen uitkScreen)
            {
                SetUpUITKScreen(uitkScreen);
            }
            else if (screen is BaseScreen baseScreen)
            {
                SetUpLegacyScreen(baseScreen);
            }
            else
            {
                throw new NotSupportedException($"Screen type {screen.GetType()} is not supported.");
            }

            ScreenStackModified(true);
        }

        private void SetUpLegacyScreen(BaseScreen screen)
        {
            // Adds a Canvas and a CanvasScaler only when they are missing, then scales against
            // 1920x1080 in Expand mode.
            if (!screen.TryGetComponent(out Canvas canvas))
            {
                canvas = screen.AddComponent<Canvas>();
            }

            if (!screen.TryGetComponent(out CanvasScaler scaler))
            {
                scaler = screen.AddComponent<CanvasScaler>();
            }

            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
        }

        private void SetUpUITKScreen(UitkScreen screen)
        {
            screen.Panel.referenceResolution = new Vector2Int(1920, 1080);
        }

        public void Pop(IScreen screen, bool closeScreen = true)
        {
            // Only the top screen can be popped; for any other screen an error is logged and
            // nothing changes.
            if (TopScreen != screen)
            {
                Log.Error("Trying to pop screen that is not on top: {0}", screen?.name);
                return;
            }

            Stack.Remove(screen);

            // With closeScreen false, the screen is not destroyed; it is only detached from root.
            if (closeScreen)
                CloseScreen(screen);
            else
                screen.transform.parent = null;

            ScreenStackModified(false);
        }

        public bool Remove(IScreen screen, bool closeScreen = true) =>
            Remove(x => x == screen, screen?.name, closeScreen);

        public bool Remove(Predicate<IScreen> predicate, string screenName = null, bool closeScreen = true)
        {
            // Removes the topmost match, even when it is not on top; if nothing matches, it
            // returns false and logs the stack's names.
            var screen = Stack.LastOrDefault(s => predicate(s));
            if (screen == null)
            {
                var stackNames = string.Join(", ", Stack.Select(s => s.name));
                Log.Warn("Trying to remove screen: [" + screenName + "] that is not on stack: [" + stackNames + "]");
                return false;
            }

            Stack.Remove(screen);

            if (closeScreen)
                CloseScreen(screen);
            else
                screen.transform.parent = null;

            ScreenStackModified(false);
            return true;
        }

        public bool TryPopTo(IScreen screen)
        {
            if (!Stack.Contains(screen))
                return false;

            var index = Stack.IndexOf(screen);
            // Takes everything above screen: for [A, B, C, D] and B, it removes C and D and closes
            // D first. If screen is already on top, nothing is removed but the refresh still runs.
            var removedScreens = Stack.Skip(index + 1).ToArray();
            Stack.RemoveRange(index + 1, removedScreens.Length);

            foreach (var removedScreen in removedScreens.Reverse())
            {
                CloseScreen(removedScreen);
            }

            ScreenStackModified(false);
            return true;
        }

        public void PopTo(IScreen screen)
        {
            if (!TryPopTo(screen))
            {
                Log.Error("Screen not in stack while trying to pop-to: {0}", screen?.name);
            }
        }

        public void PopAbove(IScreen screen, Predicate<IScreen> doNotPopException = null)
        {
            if (!Stack.Contains(screen))
            {
                Log.Error("Screen not in stack while trying to pop-above: {0}", screen?.name);
                return;
            }

            var index = Stack.IndexOf(screen);
            // Like TryPopTo, except that screens matching doNotPopException stay put. For [A, B,
            // C, D], popping above A while keeping C removes B and D.
            var removedScreens = Stack
                .Skip(index + 1)
                .Where(x => doNotPopException == null || !doNotPopException(x))
                .ToArray();

            Stack.RemoveAll(s => removedScreens.Contains(s));

            foreach (var removedScreen in removedScreens.Reverse())
            {
                CloseScreen(removedScreen);
            }

            ScreenStackModified(false);
        }

        /// <summary>
        /// A screen already on the stack is revealed by popping everything above it; a new screen
        /// is pushed.
        /// </summary>
        public void NavigateTo(IScreen screen)
        {
            if (Stack.Contains(screen))
            {
                PopTo(screen);
                return;
            }

            Push(screen);
        }

        public IScreen PopToFirst()
        {
            // With at most one screen there is nothing to pop, so it returns null; otherwise only
            // the bottom screen remains.
            if (Stack.Count <= 1)
                return null;

            var first = Stack.First();
            PopTo(first);
            return first;
        }

        public void Clear()
        {
            // Snapshots the list before clearing, then closes the screens top-down.
            var screens = Stack.ToArray();
            Stack.Clear();

            foreach (var screen in screens.Reverse())
            {
                CloseScreen(screen);
            }

            ScreenStackModified(false);
        }

        public IScreen Push(IScreenAddress screenAddress)
        {
            var screen = screenAddressResolver.ResolveScreenAddress(screenAddress);
            // The address is set before Push so that ScreenStackModified already reads it for
            // CurrentAddress.
            SetAddressableScreenAddress(screen, screenAddress);
            Push(screen);
            return screen;
        }

        public IScreen NavigateTo(IScreenAddress screenAddress)
        {
            // Matches on screen type only. The topmost screen of that type is reused and gets the
            // new address before PopTo refreshes, so the address is published even when that
            // screen is already on top.
            var screen = Stack.LastOrDefault(s =>
                s is IAddressableScreen addressable && addressable.Address?.ScreenType == screenAddress.ScreenType);

            if (screen == null)
                return Push(screenAddress);

            SetAddressableScreenAddress(screen, screenAddress);
            PopTo(screen);
            return screen;
        }

        public void ScalingSettingsChanged()
        {
            Scaler.ReloadScaling();
            Scaler.ApplyScaling(Stack);
        }

        private void CloseScreen(IScreen screen)
        {
            // BaseScreen controllers get OnClose before the GameObject is destroyed; other screens
            // are only destroyed.
            if (screen is BaseScreen baseScreen)
            {
                var controller = baseScreen.GetController();
                if (controller != null)
                {
                    controller.OnClose();
                }
            }

            UnityEngine.Object.Destroy(screen.gameObject);
        }

        private void SetAddressableScreenAddress(IScreen screen, IScreenAddress address)
        {
            (screen as IAddressableScreen)?.SetAddress(address);
            (screen as UitkScreen)?.BaseController?.SetScreenAddress(address);
        }

        /// <summary>
        /// Runs after every change. It drops destroyed screens, whose Unity null check is true, and
        /// then recomputes order, address, visibility, scaling and navigation.
        /// </summary>
        private void ScreenStackModified(bool pushedNewScreen)
        {
            // The cast to UnityEngine.Object is needed because == on the IScreen interface
            // compares references and skips Unity's overload.
            Stack.RemoveAll(s => s == null || (s is UnityEngine.Object unityObject && unityObject == null));

            SetScreenOrder();

            CurrentAddress = TopScreen is IAddressableScreen addressable ? addressable.Address : null;

            var visible = true;
            // Walks from the top down. The top screen is always shown, and a lower screen is shown
            // only while every screen above it is an overlay, or when it has KeepActive set. For
            // [A, B, C] where only C is an overlay, B and C are shown and A is hidden.
            for (var i = Stack.Count - 1; i >= 0; i--)
            {
                var screen = Stack[i];
                EnableScreen(screen, screen.KeepActive | visible);
                visible = visible && screen.IsOverlayScreen;
            }

            if (TopScreen is UitkScreen uitkScreen)
            {
                uitkScreen.BaseController?.OnAppear(pushedNewScreen);
            }
            else if (TopScreen is BaseScreen baseScreen)
            {
                baseScreen.GetController()?.OnAppear(pushedNewScreen);
            }

            Scaler.ApplyScaling(Stack);

            UIController.Instance.ToastController.SetBottomMargin(Stack.Any(s => s is TrainingScreen) ? 196f : 0f);

            // Only a UITK top screen drives navigation; otherwise the active UITK navigation is
            // cleared.
            if (TopScreen is UitkScreen topUitkScreen)
                topUitkScreen.SetNavigationActive();
            else
                UitkNavigation.ActiveNavigation = null;

            // Published on every change, including pops; pushedNewScreen tells the two apart.
            Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThread(messenger, new TopScreenChanged(TopScreen, pushedNewScreen));
        }

        private void EnableScreen(IScreen screen, bool enable)
        {
            // The full enable or disable path needs a BaseScreen with both a CanvasScaler and a
            // UINavigation; any other screen only has Active toggled.
            if (screen is BaseScreen baseScreen
                && baseScreen.TryGetComponent(out CanvasScaler scaler)
                && baseScreen.TryGetComponent(out UINavigation navigation))
            {
                if (enable)
                {
                    screen.Active = true;
                    scaler.enabled = true;
                    baseScreen.enabled = true;
                    navigation.enabled = true;
                    return;
                }

                screen.Active = false;
                navigation.enabled = false;
                baseScreen.enabled = false;
                scaler.enabled = false;
                return;
            }

            screen.Active = enable;
        }

        private void SetScreenOrder()
        {
            if (Stack.Count == 0)
                return;

            // OrderBy is stable and falls back to the stack index. For [A, B, C] where A overrides
            // to 5, the orders are 5, 1 and 2, so the list becomes [B, C, A] and A is the top
            // screen.
            var ordered = Stack
                .Select((screen, i) => (screen, order: screen.SortingOverride ?? i))
                .OrderBy(s => s.order)
                .ToList();

            Stack.Clear();
            Stack.AddRange(ordered.Select(s => s.screen));

            for (var i = 0; i < ordered.Count; i++)
            {
                var (screen, order) = ordered[i];
                // The sibling index follows list position, while the panel or canvas sortingOrder
                // takes the computed order value.
                screen.transform.SetSiblingIndex(i);

                if (screen is UitkScreen uitkScreen)
                {
                    uitkScreen.Panel.sortingOrder = order;
                }
                else if (screen is BaseScreen baseScreen)
                {
                    // A legacy screen gained its Canvas in SetUpLegacyScreen when it was pushed.
                    baseScreen.GetComponent<Canvas>().sortingOrder = order;
                }
            }
        }
    }
}
