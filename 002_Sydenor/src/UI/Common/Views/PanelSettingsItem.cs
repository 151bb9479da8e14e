/*
 * Base for a 72-high settings row with a muted title at the left and a large right-aligned value.
 * Setting Title or Value updates the label and flags a relayout. LayoutChildren trims both labels
 * and centers them vertically. Horizontal placement of the value label is left to subclasses.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;


namespace Sydenor.UI.Common.Views
{
	public abstract class PanelSettingsItem : UIRect
	{
		protected UILabel titleLabel;
		protected UILabel valueLabel;

		public string Title
		{
			get => titleLabel.Text;
			set
			{
				titleLabel.Text = value;
				// Text changes alter the label size, so a relayout is requested for TrimSize to
				// run again.
				NeedsLayoutChildren = true;
			}
		}

		public string Value
		{
			get => valueLabel.Text;
			set
			{
				valueLabel.Text = value;
				NeedsLayoutChildren = true;
			}
		}

		protected override void Initialize()
		{
			base.Initialize();

			LayoutChildrenMode = LayoutChildrenModeType.Width;
			Height = 72;

			titleLabel = LabelFactory.Design3.Create(transform, nameof(titleLabel), LabelStyles.Text24, Colors.Design3.Text.Muted);
			valueLabel = LabelFactory.Design3.Create(transform, nameof(valueLabel), LabelStyles.Text40ExtraBold, Colors.Design3.Text.Default);
			valueLabel.Alignment =  TextAnchor.MiddleRight;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			titleLabel.TrimSize();
			titleLabel.Left = 0;
			titleLabel.CenterY = Height * 0.5f;

			// The value label gets no horizontal position here; PanelSwitchItem, for one, sets its
			// Right after calling this base layout.
			valueLabel.TrimSize();
			valueLabel.CenterY = Height * 0.5f;
		}
	}
}
