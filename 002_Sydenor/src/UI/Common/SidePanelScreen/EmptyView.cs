/*
 * Shows an empty state: an icon above a wrapped, centered title and a muted description, all
 * centered in the view. Initialize creates the three children, so it must run before Set. Set
 * copies an EmptyViewModel into them and flags a relayout, and LayoutChildren then sizes the
 * labels and stacks the three pieces.
 */
using static Sydenor.UI.Common.Consts.Colors.Design3;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.SidePanelScreen
{
	public class EmptyView : UIView
	{
		private const float IconSize = 160.0f;
		private const float Spacing = 16.0f;
		private const float SideMargin = 80.0f;
		
		private UILabel titleLabel;
		private UILabel descriptionLabel;
		private UIImage icon;
		
		protected override void Initialize()
		{
			base.Initialize();
			titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Text40ExtraBold, Text.Default);
			titleLabel.EnableWordWrapping = true;
			titleLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Center;
			descriptionLabel = LabelFactory.Design3.Create(transform, "descriptionLabel", LabelStyles.Text24Bold, Text.Muted);
			descriptionLabel.EnableWordWrapping = true;
			descriptionLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Center;
			icon = UIRect.Create<UIImage>(transform, "icon");
			icon.Size = new Vector2(IconSize, IconSize);
		}

		public void Set(EmptyViewModel viewModel)
		{
			titleLabel.Text = viewModel.Title;
			descriptionLabel.Text = viewModel.Description;
			// Resources.Load returns null when no sprite exists at the path, which leaves the icon
			// without a sprite.
			icon.Sprite = Resources.Load<Sprite>(viewModel.IconPath);
			NeedsLayoutChildren = true;
		}
		
		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			titleLabel.TrimSize(Width - IconSize);
			descriptionLabel.TrimSize(Width - IconSize);
			// Example: the 160 icon, two gaps of 16, a 48 tall title and a 60 tall description
			// give 300; with Height 500 the icon's top is 100, and a stack taller than the view
			// gets a negative top.
			var stackHight = IconSize + 2 * Spacing +titleLabel.Height + descriptionLabel.Height;
			icon.Top = (Height - stackHight)*0.5f;
			titleLabel.Top = icon.Bottom + Spacing;
			descriptionLabel.Top = titleLabel.Bottom + Spacing;
			icon.CenterX = titleLabel.CenterX = descriptionLabel.CenterX = Width * 0.5f;
		}
	}
}
