/*
 * Mobile variant of the training menu that adds a Lap button to the bottom row. The button closes
 * the menu and invokes the controller's LapAction if it is set, and RemoveLapButton destroys it
 * again.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Menu;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Common.Navigation;

using I18n = Sydenor.Backend.Translation.I18n;

namespace Sydenor.UI.Training.Menu
{
    public class MenuScreenMobile : MenuScreen
    {
        public override bool AllowLegacyScaling => false;
        
        private const string iconLap = "menu-lap";

        public MenuButtonView LapButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            LapButton = UIRect.Create<MenuButtonView>(bottomRow.transform, null);
            LapButton.SetButtonLabel(I18n.Other.Get("menuLap", true));
            LapButton.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconLap)));
            LapButton.ButtonClickAction = () =>
            {
                Close();
                Controller.LapAction?.Invoke();
            };
            // Moves the lap button to the first sibling slot of the bottom row, ahead of Sensors,
            // which the base Initialize created earlier.
            LapButton.transform.SetSiblingIndex(0);
        }

        public override void RemoveLapButton()
        {
            Destroy(LapButton.gameObject);

            base.RemoveLapButton();
        }
    }
}
