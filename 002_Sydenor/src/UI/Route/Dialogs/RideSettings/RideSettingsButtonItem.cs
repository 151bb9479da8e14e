/*
 * A settings row that shows a number and a button beside it; the button's caption depends on that
 * number. Callers set the number through UpdateView, attach click handlers with OnClick, and can
 * wire the button into controller or keyboard navigation.
 */
using Sydenor.Backend.Translation;
using System;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Search.FilterPanel;
using Sydenor.UI.Common.Styles;
using PeldaRia.Logging;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Route.Dialogs.RideSettings
{
    public class RideSettingsButtonItem : PanelSettingsItem
    {
        private SimpleButton button;
        protected override void Initialize()
        {
            base.Initialize();
            button = ButtonFactory.Design3.Create(transform, "button", ButtonStyles.Secondary.Large);
        }

        public void UpdateView(int value)
        {
            Value = value.ToString();
            // A positive count shows the translated "changeButton" text; zero or a negative count
            // shows "editButton". The button is then resized to its new caption before the row is
            // relaid out.
            button.Text = value > 0 ? I18n.Dashboard.Get("changeButton") : I18n.Dashboard.Get("editButton");
            button.SetPreferredSize();
            NeedsLayoutChildren = true;
        }

        public void OnClick(Action action)
        {
            // Handlers accumulate, so each call adds one more action to the click.
            button.Action += action;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            button.Right = Right;
            button.CenterY = Height * 0.5f;
            // The button is aligned to this row's right edge, and the value label ends 40 units
            // left of it.
            valueLabel.Right = button.Left - 40;
        }

        public NavBox GetBorderNodes(UINavigation navigation)
        {
            return new NavBox(navigation.Add(button.ButtonComponent));
        }

        public void Navigation(UINavigation navigation, NavBox neighbours)
        {
            navigation
                .Add(button.ButtonComponent)
                .Left(neighbours.Left)
                .Right(neighbours.Right)
                .Up(neighbours.Top)
                .Down(neighbours.Bottom);
        }

        public void SetAnalyticsButtonName(string buttonAnalyticsName)
        {
            // Only renames the button's GameObject; it does not change its caption.
            button.name = buttonAnalyticsName;
        }
    }
}
