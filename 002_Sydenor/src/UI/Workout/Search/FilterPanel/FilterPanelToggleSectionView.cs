/*
 * A filter panel section that holds a large switch with a text label to its right and takes the
 * switch's height. Switch changes go to the optional OnValueChanged callback, and IsOn reads and
 * writes the switch state. For controller navigation the switch is the single node, linked up and
 * down to the neighbouring sections.
 */
using System;
using JetBrains.Annotations;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Search.FilterPanel;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using DesignColors = Sydenor.UI.Common.Consts.Colors.Design3;

namespace Sydenor.UI.Workout.Search.FilterPanel
{
    public class FilterPanelToggleSectionView : UIRect, IFilterSection
    {
        public bool IsOn
        {
            get => toggle.IsOn;
            set => toggle.IsOn = value;
        }

        public Action NeedsNavigationUpdate { get; set; }

        [CanBeNull]
        public Action OnValueChanged;

        private UISwitch toggle;
        private UILabel label;

        protected override void Initialize()
        {
            base.Initialize();

            toggle = ToggleFactory.Design3.Create(transform, "toggle", SwitchStyles.Large);
            // The listener ignores the new value; subscribers read IsOn instead.
            toggle.OnValueChanged.AddListener(_ =>
            {
                OnValueChanged?.Invoke();
            });

            label = LabelFactory.Design3.Create(transform, "label", LabelStyles.Text24Bold, DesignColors.Text.Muted, string.Empty);

            Height = toggle.Height;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            toggle.Left = 0;
            toggle.Top = 0;

            label.Left = toggle.Right + 16f;
            label.CenterY = toggle.CenterY;
        }

        public void SetText(string text)
        {
            label.Text = text;
            // Trimming after the text changes keeps the label's width fitted to its content.
            label.TrimWidth();
        }

        public NavBox GetBorderNodes(UINavigation navigation)
        {
            return new NavBox(navigation.Add(toggle.ToggleComponent));
        }

        /// <summary>
        /// The panel and last arguments are not used; only up and down links are set, and no left
        /// or right links.
        /// </summary>
        public void Navigation(UINavigation navigation, NavBox neighbours, RectTransform panel, bool last)
        {
            var node = navigation.Add(toggle.ToggleComponent);
            node.Up(neighbours.Top);
            node.Down(neighbours.Bottom);
        }
    }
}
