using System;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Search.FilterPanel;
using Sydenor.UI.Common.Search.FilterPanel.Design3;
using Sydenor.UI.Common.Styles;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using PeldaRia.Logging;
using PeldaRia.UI;

namespace Sydenor.UI.Route.Dialogs.RideSettings
{
    /// <summary>
    /// Settings row with an on/off switch that also takes part in filter-panel keyboard or
    /// controller navigation.
    /// </summary>
    public class PanelSwitchItem : PanelSettingsItem, IFilterSection
    {
        private UISwitch uiSwitch;

        public UnityEngine.UI.Toggle.ToggleEvent OnValueChanged
        {
            get => uiSwitch.OnValueChanged;
            set => uiSwitch.OnValueChanged = value;
        }

        public bool IsOn
        {
            get => uiSwitch.IsOn;
            set
            {
                // Assigning the value it already has is skipped, so no redundant change is pushed
                // to the switch.
                if (uiSwitch.IsOn == value)
                    return;
                
                uiSwitch.IsOn = value;
            }
        }
        
        protected override void Initialize()
        {
            base.Initialize();
            uiSwitch = ToggleFactory.Design3.Create(transform, "uiSwitch", SwitchStyles.Large);
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            uiSwitch.Right = Width - 20;
            uiSwitch.CenterY = Height * 0.5f;
            
            // Keeps a 60-unit gap between the value text and the switch.
            valueLabel.Right = uiSwitch.Left - 40 - 20;
        }
        
        /// <summary>
        /// The switch is the only focusable node, so it alone is the border of this row.
        /// </summary>
        public NavBox GetBorderNodes(UINavigation navigation)
        {
            return new NavBox(navigation.Add(uiSwitch.ToggleComponent));
        }

        public void Navigation(UINavigation navigation, NavBox neighbours, RectTransform panel, bool last)
        {
            navigation
                .Add(uiSwitch.ToggleComponent)
                .Left(neighbours.Left)
                .Right(neighbours.Right)
                .Up(neighbours.Top)
                .Down(neighbours.Bottom);
        }

        public Action NeedsNavigationUpdate { get; set; }
    }
}
