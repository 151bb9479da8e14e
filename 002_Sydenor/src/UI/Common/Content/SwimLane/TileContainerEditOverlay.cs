/*
 * Overlay for a tile in edit mode that switches between a trash button and a "removed" state with
 * an undo button. The single selected flag decides which controls are visible and whether the
 * background is dark. RemovePressed and UndoPressed report every change through OnSelected, which
 * must be assigned before either runs. InitState sets the flag without reporting.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Styles;
using UnityEngine;
using UnityEngine.UI;
using static PeldaRia.UI.ListView.UIListView;

namespace Sydenor.UI.Common.Content.SwimLane
{
	public class TileContainerEditOverlay : global::PeldaRia.UI.UIView
	{
		public Action<bool> OnSelected { get; set; }
		private SimpleButton removeButton;
		private SimpleButton undoButton;
		private UIImage removedIcon;
		private UILabel removedLabel;

		private bool selected = false;

		protected override void Initialize()
		{
			base.Initialize();

			this.BackgroundColor = Colors.Clear;

			// The remove button and a tile click both end in RemovePressed.
			this.removeButton = ButtonFactory.Design3.Create(transform, "removeButton", ButtonStyles.Secondary.LargeRoundIcon, null, Resources.Load<Sprite>("Images/Design3/Tiles/icon-trash"), true, RemovePressed);

			this.removedIcon = UIRect.Create<global::PeldaRia.UI.UIImage>(this.transform, "removedIcon");
			this.removedIcon.Sprite = Resources.Load<Sprite>("Images/Design3/Tiles/icon-trash");
			this.removedIcon.Color = Colors.Design3.Text.Subtle;

			this.removedLabel = LabelFactory.Design3.Create(this.transform, "removedLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Subtle, I18n.Get("EditCollectionItemRemovedLabel"));

			this.undoButton = ButtonFactory.Design3.Create(transform, "undoButton", ButtonStyles.Secondary.Large, I18n.Get("UndoButton"), null, true, UndoPressed);

			// Applies the initial unselected state, so only the trash button shows.
			this.SetViews();
		}

		public void InitState(bool selected)
		{
			this.selected = selected;
			SetViews();
		}

		/// <summary>
		/// A click on the tile toggles the state: it acts as undo when removed and as remove
		/// otherwise.
		/// </summary>
		public void OnTileClicked()
		{
			if (selected)
			{
				UndoPressed();
			}
			else
			{
				RemovePressed();
			}
		}

		private void RemovePressed()
		{
			this.selected = true;
			SetViews();
			OnSelected(true);
		}

		private void UndoPressed()
		{
			this.selected = false;
			SetViews();
			OnSelected(false);
		}

		private void SetViews()
		{
			this.undoButton.Active = this.removedIcon.Active = this.removedLabel.Active = this.selected;
			this.removeButton.Active = !this.selected;
			this.BackgroundColor = selected ? Colors.Design3.NonContextual.DarkInkBlue.Default : Colors.Clear;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Trash button sits 24 units in from the top-right corner.
			this.removeButton.Top = 24f;
			this.removeButton.Right = this.Width - 24f;

			this.removedIcon.Size = new Vector2(64, 64);
			this.removedIcon.CenterX = this.Width / 2f;
			// The removed-state group is centred horizontally: a 64×64 icon at top 176, the label
			// 6 below it, and the undo button 24 below the label.
			this.removedIcon.Top = 176;

			this.removedLabel.TrimWidth();
			this.removedLabel.CenterX = this.Width / 2f;
			this.removedLabel.Top = this.removedIcon.Bottom + 6f;

			this.undoButton.SetPreferredSize();
			this.undoButton.CenterX = this.Width / 2f;
			this.undoButton.Top = this.removedLabel.Bottom + 24f;
		}
	}
}
