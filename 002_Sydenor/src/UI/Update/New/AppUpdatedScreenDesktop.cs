/*
 * The desktop variant of the what's-new screen adds directional navigation among the close,
 * feature and try buttons. The navigation graph is rebuilt after every Set and every SetFeature,
 * because both the selected button and the try button's visibility change the links.
 */
using System.Collections.Generic;
using System.Linq;

using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;

using Sydenor.Backend.Updater;

namespace Sydenor.UI.Update.New
{
    public class AppUpdatedScreenDesktop : AppUpdatedScreenBase, INavigableScreen
    {
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();
            navigation = AddComponent<UINavigation>();
        }

        public override void Set(List<WhatsNewEntry> features)
        {
            // base.Set calls the overridden SetFeature, which already rebuilds navigation. This
            // second call also covers an empty list, where base.Set returns early and only the
            // close node is added.
            base.Set(features);
            UpdateNavigation();
        }

        protected override void SetFeature(WhatsNewEntry feature)
        {
            base.SetFeature(feature);
            UpdateNavigation();
        }

        public void UpdateNavigation()
        {
            navigation.Clear();

            var close = navigation.Add(closeButton.ButtonComponent);
            navigation.Default = close;

            var buttons = new List<Node>();
            foreach (var button in featureButtons)
            {
                buttons.Add(navigation.Add(button.ButtonComponent));
            }

            if (buttons.Count == 0)
            {
                navigation.UpdateTopology();
                return;
            }

            var selectedButtonIndex = featureButtons.IndexOf(featureButtons.FirstOrDefault(fb => fb.Selected));
            if (selectedButtonIndex < 0)
            {
                navigation.UpdateTopology();
                return;
            }

            // From close, down goes to the first feature and left goes to the selected one.
            close.Down(buttons.First()).Left(buttons[selectedButtonIndex]);

            var tryBtn = tryButton.Active ? navigation.Add(tryButton.ButtonComponent) : null;
            for (int i = 0; i < buttons.Count; i++)
            {
                // Each feature links up to the previous one or to close, and right to the try
                // button, or to close when it is hidden. The last feature has no down link.
                buttons[i].Up(i == 0 ? close : buttons[i - 1]).Right(tryBtn ?? close).Down(i == buttons.Count - 1 ? null : buttons[i + 1]);
            }

            if (tryBtn != null)
            {
                tryBtn.Left(buttons[selectedButtonIndex]).Up(close).Right(close);
            }

            navigation.UpdateTopology();
        }
    }
}
