/*
 * Settings row ending in a switch, usable as a filter section in navigation. The switch sits 20
 * units from the right edge, with the value label 60 units to its left. The switch's toggle is the
 * section's only navigation node. Navigation links it to the neighbouring sections in all four
 * directions.
 */
using System;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Search.FilterPanel;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Views
{
	public class PanelSwitchItem : PanelSettingsItem, IFilterSection 
	{
		private UISwitch uiSwitch;

		public Toggle.ToggleEvent OnValueChanged
		{
			get => uiSwitch.OnValueChanged;
			set => uiSwitch.OnValueChanged = value;
		}

		public bool IsOn
		{
			get => uiSwitch.IsOn;
			set
			{
				// Assigning the value the switch already has does not touch the switch at all.
				if (uiSwitch.IsOn == value)
				{
					return;
				}

				uiSwitch.IsOn = value;
			}
		}

		protected override void Initialize()
		{
			base.Initialize();
			uiSwitch = ToggleFactory.Design3.Create(transform, nameof(uiSwitch), SwitchStyles.Large);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			uiSwitch.Right = Width - 20f;
			uiSwitch.CenterY = Height * 0.5f;
			// This runs after the base layout, which only trims and vertically centers valueLabel.
			// That leaves horizontal placement to this line.
			valueLabel.Right = uiSwitch.Left - 40 - 20f;
		}

		public NavBox GetBorderNodes(UINavigation navigation)
		{
			// The toggle component is the sole node this section contributes at its borders.
			return new NavBox(navigation.Add(uiSwitch.ToggleComponent));
		}

		public void Navigation(UINavigation navigation, NavBox neighbours, RectTransform panel, bool last)
		{
			navigation.Add(uiSwitch.ToggleComponent).Left(neighbours.Left).Right(neighbours.Right).Up(neighbours.Top)
				.Down(neighbours.Bottom);
		}

		public Action NeedsNavigationUpdate { get; set; }
	}
}
