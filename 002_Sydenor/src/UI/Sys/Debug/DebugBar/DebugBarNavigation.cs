/*
 * Lets the debug bar be driven by directional input. It builds a UitkNavigation over the bar's
 * focusable elements and moves the global active navigation between it and the top UITK screen
 * when the ToggleDebugBarWithNavigation input fires. The constructor subscribes to input and
 * cancel events and runs ReScan; Dispose removes both subscriptions. Turning on opens the bar
 * through the supplied callback and activates navigation after a delay, while turning off hands
 * navigation back to the screen and then closes the bar.
 */
using System.Linq;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Toasts;
using UnityEngine.UIElements;

namespace Sydenor.UI.Sys.Debug.DebugBar
{
    public class DebugBarNavigation
    {
        private readonly VisualElement root;
        private readonly System.Action<bool> barToggle;
        
        public UitkNavigation Navigation { get; private set; }

        /// <summary>
        /// True only while this instance's navigation is the globally active one.
        /// </summary>
        public bool IsActive => UitkNavigation.ActiveNavigation == Navigation;
        
        public DebugBarNavigation(VisualElement root, System.Action<bool> toggleDebugBar)
        {
            this.root = root;
            
            Navigation = new UitkNavigation(root);
            Navigation.OnCancelPressed += TurnNavigationOff;
            
            barToggle = toggleDebugBar;
            
            InputController.Instance.ToggleDebugBarWithNavigation += ToggleDebugBarNavigation;

            ReScan();
        }
        
        public void Dispose()
        {
            InputController.Instance.ToggleDebugBarWithNavigation -= ToggleDebugBarNavigation;
            Navigation.OnCancelPressed -= TurnNavigationOff;
        }
        
        private void ToggleDebugBarNavigation()
        {
            if (!IsActive)
            {
                TurnNavigationOn();
            }
            else
            {
                TurnNavigationOff();
            }
        }

        public void ReScan()
        {
            if (Navigation == null)
            {
                return;
            }
            
            Navigation.Clear();
            
            // Every focusable element found is registered, with all four directions pointing at
            // root.
            var navItems = root.Query().Where(x => x.focusable).ToList();
            
            foreach (var item in navItems) {
                item.Navigation(Navigation)
                    .Left(root)
                    .Right(root)
                    .Up(root)
                    .Down(root);
            }
            
            // Root is the default focus target when nothing else is focused.
            Navigation.Default = root;
            Navigation.SetUp();
            Navigation.RefreshOrFocusDefault();
            // Keeps the highlight in front so it is not hidden behind the bar's elements.
            Navigation.Highlight.BringToFront();
        }

        private void TurnNavigationOn()
        {
            if (IsActive)
            {
                return;
            }

            // On non-UITK screens only a three-second toast appears and the bar stays closed.
            if (Screens.TopScreen is not UitkScreen)
            {
                new Toast("Opening debug bar with double tap on play/pause button is supported on UITK screens only!")
                    .Show(System.TimeSpan.FromSeconds(3));
                return;
            }

            barToggle(true);
            
            // Navigation becomes active 130 ms after the bar is opened, via the root's scheduler,
            // and then focuses the default.
            root.schedule.Execute(() => {
                UitkNavigation.ActiveNavigation = Navigation;
                Navigation.RefreshOrFocusDefault();
            }).ExecuteLater(130);
        }
        
        private void TurnNavigationOff()
        {
            if (!IsActive)
            {
                return;
            }
            
            UitkNavigation.ActiveNavigation = null;

            // The screen's own navigation is reactivated before the bar is closed.
            if (Screens.TopScreen is UitkScreen uitkScreen)
            {
                uitkScreen.SetNavigationActive();
            }

            barToggle(false);
        }
    }
}
