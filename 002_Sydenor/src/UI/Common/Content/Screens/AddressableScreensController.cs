/*
 * Keeps a screen stack that also tracks an address for the current screen and raises
 * AddressUpdated whenever that address is set. ScreenAddressResolver turns addresses into screens,
 * so it must be assigned before Push or NavigateTo creates a screen.
 */
using System;
using System.Linq;
using Sydenor.Backend.ContentProvider;
using PeldaRia.UI;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Common.Content.Screens {
    public class AddressableScreensController : ScreensController {
        private IScreenAddress currentAddress;

        public event Action AddressUpdated;
        
        public ScreenAddressResolver ScreenAddressResolver { get; set; }

        public IScreenAddress CurrentAddress {
            get => currentAddress;
            private set {
                currentAddress = value;
                AddressUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Declared with new, so calls through a ScreensController reference reach the base Push
        /// and leave CurrentAddress unchanged.
        /// </summary>
        public new UIScreen Push(IScreenAddress screenAddress) {
            var screen = ScreenAddressResolver.ResolveScreenAddress(screenAddress);
            if (screen is IAddressableScreen addressableScreen) {
                addressableScreen.SetAddress(screenAddress);
            }
            base.Push(screen);
            CurrentAddress = screenAddress;
            return screen;
        }

        public void NavigateTo(IScreenAddress screenAddress) {
            // Matching is by ScreenType only: an existing screen of that type is reused with the
            // new address and the stack is popped back to it; otherwise a new screen is pushed.
            var matchedScreen = Screens.OfType<IAddressableScreen>()
                .FirstOrDefault(s => s.Address?.ScreenType == screenAddress.ScreenType);

            if (matchedScreen == null) {
                Push(screenAddress);
            }
            else {
                matchedScreen.SetAddress(screenAddress);
                PopTo((UIScreen)(object)matchedScreen);
                CurrentAddress = screenAddress;
            }
        }

        public override void Clear() {
            base.Clear();
            CurrentAddress = null;
        }

        public override void Pop() {
            base.Pop();
            // After popping, the address follows the new top screen, or becomes null when that
            // screen has no address interface.
            if (Top is IAddressableScreen screen) {
                CurrentAddress = screen.Address;
            }
            else {
                CurrentAddress = null;
            }

            AddressUpdated?.Invoke();
        }
    }
}
