/*
 * Lays out a three-row warm-up dialog. The top row has the route title and a riders count. The
 * middle row has a warm-up column with the training time, beside start and leave buttons. The
 * bottom row has centred devices and settings links. SetOnlineRaceMode is a one-way switch that
 * adds a race-start countdown column and removes the start button. SetPreferredSize,
 * LayoutChildren and UpdateNavigation branch on that mode or on startButton being null. The start,
 * leave and settings actions run caller-set callbacks, while the devices link pushes the
 * paired-devices screen itself.
 */
using PeldaRia.UI.Dialogs;
using Sydenor.Backend.Translation;
using System;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Device.Cycling;

namespace Sydenor.UI.Training.Dialog
{
	/// <summary>
	/// Ride warm up dialog displayed when user paused training
	/// </summary>
	public class WarmUpDialog : TrainingDialog
	{
		private const float MaxTitleWidth = 650;
		private const float ButtonsSpacing = 20;

		/// <summary>
		/// Set once by SetOnlineRaceMode and never cleared.
		/// </summary>
		private bool onlineRaceMode = false;

		private UILabel warmupTitleLabel;
		private SimpleButton startButton;
		private SimpleButton leaveButton;
		private SimpleButton devicesButton;
		private SimpleButton settingsButton;

		private UILabel startsInTitleLabel;
		protected UIImage startsInIcon;
		protected UILabel startsInLabel;
		
		protected UIImage ridersIcon;
		protected UILabel ridersLabel;

		public Action StartButtonAction;
		public Action LeaveButtonAction;
		public Action ShowMenuAction;

		public void SetOnlineRaceMode(string raceStartText)
		{
			// Repeat calls return early, so the first call's text stays and no duplicate widgets
			// are made.
			if (onlineRaceMode)
				return;
			
			onlineRaceMode = true;

			startsInTitleLabel = LabelFactory.Design3.Create(transform, "startsInTitleLabel", HeadingStyle, Common.Consts.Colors.Design3.Text.Muted, raceStartText);
			
			startsInLabel = LabelFactory.Design3.Create(transform, "startsInLabel", ValueStyle, Common.Consts.Colors.Design3.Text.Default, "00:00:00");
			startsInLabel.EnableWordWrapping = false;

			startsInIcon = UIRect.Create<UIImage>(transform, "startsInIcon");
			startsInIcon.Size = new Vector2(IconSize, IconSize);
			startsInIcon.Sprite = Resources.Load<Sprite>("Images/Design3/Dialogs/icon-stopwatch");

			if (startButton != null)
			{
				// Removed from Buttons before it is destroyed. A null startButton is the marker
				// that later methods test.
				Buttons.Remove(startButton);
				
				Destroy(startButton.gameObject);
				startButton = null;
			}
		}

		public void SetCountDown(string timeString)
		{
			// Does nothing until race mode has created the label.
			if (startsInLabel != null)
				startsInLabel.Text = timeString;
		}

		public void SetRidersCount(int count)
		{
			// ridersLabel is created in Initialize, so this needs Initialize to have run.
			ridersLabel.Text = count.ToString();
		}

		protected override void Initialize()
		{
			base.Initialize();

			SetTitle("Route");
			titleLabel.EnableWordWrapping = false;
			titleLabel.OverflowMode = TextOverflowModes.Ellipsis;

			ridersIcon = UIRect.Create<UIImage>(transform, "ridersIcon");
			ridersIcon.Size = new Vector2(IconSize, IconSize);
			ridersIcon.Sprite = Resources.Load<Sprite>("Images/Design3/Dialogs/icon-rider-head");

			ridersLabel = LabelFactory.Design3.Create(transform, "ridersLabel", LabelStyles.Text32Bold, Common.Consts.Colors.Design3.Text.Default, "00");
			ridersLabel.EnableWordWrapping = false;

			// Start and leave are added through AddButton, so they live in Buttons; the two links
			// are plain children.
			startButton = AddButton(I18n.Training.Get("startButton"), DialogActionStyle.Default, () => StartButtonAction?.Invoke());
			ButtonFactory.Design3.Style(startButton, ButtonStyles.Accent.XLarge);
			
			leaveButton = AddButton(I18n.Get("TrainingWarmupDialogLeave"), DialogActionStyle.Cancel, () => LeaveButtonAction?.Invoke());
			ButtonFactory.Design3.Style(leaveButton, ButtonStyles.Tertiary.XLarge);

			warmupTitleLabel = LabelFactory.Design3.Create(transform, "warmupTitleLabel", HeadingStyle, Common.Consts.Colors.Design3.Text.Muted, I18n.Training.Get("warmUpDialogTitle"));

			devicesButton = ButtonFactory.Design3.Create(transform, "devicesButton", ButtonStyles.TextLinkButton.With(LabelStyles.Text20Bold.With(fontStyle: FontStyles.UpperCase), layout: new SimpleButtonLayout(SimpleButtonLayout.LayoutType.IconLeftOfText)), 
				I18n.Get("WarmUpDialogCyclingDevicesLink"), Resources.Load<Sprite>("Images/Design3/Dialogs/icon-devices"), true, OpenDevicesScreen);
			settingsButton = ButtonFactory.Design3.Create(transform, "settingsButton", ButtonStyles.TextLinkButton.With(LabelStyles.Text20Bold.With(fontStyle: FontStyles.UpperCase), layout: new SimpleButtonLayout(SimpleButtonLayout.LayoutType.IconLeftOfText)), 
				I18n.Get("WarmUpDialogRideSettingsLink"), Resources.Load<Sprite>("Images/Design3/Dialogs/icon-settings"), true, () => ShowMenuAction?.Invoke());
		}

		public override void SetPreferredSize()
		{
			base.SetPreferredSize();
			
			leaveButton.SetPreferredSize();
			if (startButton != null)
				startButton.SetPreferredSize();

			// The title is capped at 650. For a 700-wide title, 48 icon and 40 label: 650 + 64 +
			// 48 + 16 + 40 = 818.
			var middleRowWidth = Mathf.Min(titleLabel.GetTrimmedSize().x, MaxTitleWidth) + ValueSpacing.x + ridersIcon.Width + IconTextSpacing + ridersLabel.Width;
			// Race mode sums the warm-up column, the starts-in column and the leave button, with
			// 64-unit gaps. Otherwise it sums the warm-up column, the start button, a 20-unit gap
			// and the leave button. Each column is as wide as its heading or its icon plus value,
			// whichever is wider.
			var topRowWidth = 
				onlineRaceMode ?
					System.Math.Max(warmupTitleLabel.Width, trainingTimeIcon.Width + IconTextSpacing + trainingTimeLabel.Width) + ValueSpacing.x +
						System.Math.Max(startsInTitleLabel.Width, startsInIcon.Width + IconTextSpacing + startsInLabel.Width) + ValueSpacing.x +
						leaveButton.Width :
					System.Math.Max(warmupTitleLabel.Width, trainingTimeIcon.Width + IconTextSpacing + trainingTimeLabel.Width) + ValueSpacing.x +
						startButton.Width + ButtonsSpacing + leaveButton.Width;
			var bottomRowWidth = devicesButton.Width + ValueSpacing.x + settingsButton.Width;
			// The width fits the widest of the three rows plus the horizontal insets.
			Width = Insets.leftRight + System.Math.Max(middleRowWidth, System.Math.Max(topRowWidth, bottomRowWidth));
			
			var row1Height = titleLabel.Height;
			// The middle row is as tall as the leave button, or as the icon plus a 12-unit gap
			// plus the heading, whichever is taller.
			var row2Height = Mathf.Max(leaveButton.Height, trainingTimeIcon.Height + ValueSpacing.y + warmupTitleLabel.Height);
			var row3Height = devicesButton.Height;
			Height = row1Height + row2Height + row3Height + Insets.topBottom + VerticalSpacing * 2;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Button sizes are refreshed before their widths are used for placement.
			leaveButton.SetPreferredSize();
			if (startButton != null)
				startButton.SetPreferredSize();
			
			// Top row
			titleLabel.TrimSize();
			titleLabel.Width = Mathf.Min(titleLabel.Width, MaxTitleWidth);
			titleLabel.Left = Insets.left;
			titleLabel.Top = Insets.top;

			ridersLabel.Right = Width - Insets.right;
			ridersLabel.CenterY = titleLabel.CenterY;
			ridersIcon.Right = ridersLabel.Left - IconTextSpacing;
			ridersIcon.CenterY = titleLabel.CenterY;

			// Middle row
			var middleRowHeight = Mathf.Max(leaveButton.Height, trainingTimeIcon.Height + ValueSpacing.y + warmupTitleLabel.Height);

			// Middle-row items are centred on this line.
			var middleRowCenterY = titleLabel.Bottom + VerticalSpacing + middleRowHeight / 2f;

			var columnHeight = trainingTimeIcon.Height + ValueSpacing.y + warmupTitleLabel.Height;

			warmupTitleLabel.Left = Insets.left;
			warmupTitleLabel.Top = middleRowCenterY - columnHeight / 2f;

			trainingTimeIcon.Left = Insets.left;
			trainingTimeIcon.Top = warmupTitleLabel.Bottom + ValueSpacing.y;

			trainingTimeLabel.Left = trainingTimeIcon.Right + IconTextSpacing;
			trainingTimeLabel.CenterY = trainingTimeIcon.CenterY;

			if (onlineRaceMode)
			{
				// The starts-in column begins 64 units past the wider of the time label and the
				// warm-up heading.
				startsInTitleLabel.Left = Mathf.Max(trainingTimeLabel.Right, warmupTitleLabel.Right) + ValueSpacing.x;
				startsInTitleLabel.CenterY = warmupTitleLabel.CenterY;

				startsInIcon.Left = startsInTitleLabel.Left;
				startsInIcon.CenterY = trainingTimeIcon.CenterY;

				startsInLabel.Left = startsInIcon.Right + IconTextSpacing;
				startsInLabel.CenterY = startsInIcon.CenterY;
			}
			
			leaveButton.Right = Width - Insets.right;
			leaveButton.CenterY = middleRowCenterY;

			if (startButton != null)
			{
				// The start button sits 20 units left of the leave button.
				startButton.Right = leaveButton.Left - ButtonsSpacing;
				startButton.CenterY = middleRowCenterY;
			}

			// Bottom row
			devicesButton.Top = middleRowCenterY + columnHeight / 2f + VerticalSpacing;
			// Both links are laid out from 0, then shifted right by half the leftover width. For
			// example, Width 900 with settings ending at 500 moves both 200 units right.
			devicesButton.Left = 0;

			settingsButton.Top = devicesButton.Top;
			settingsButton.Left = devicesButton.Right + ValueSpacing.x;

			var centering = (Width - settingsButton.Right) / 2f;
			devicesButton.Left += centering;
			settingsButton.Left += centering;
		}

		public override void UpdateNavigation(UINavigation navigation)
		{
			base.UpdateNavigation(navigation);

			var leaveButtonNavNode = navigation.Add(leaveButton.ButtonComponent);
			var devicesButtonNavNode = navigation.Add(devicesButton.ButtonComponent);
			var settingsButtonNavNode = navigation.Add(settingsButton.ButtonComponent);
			// Null in race mode, where the start button has been destroyed.
			var startButtonNavNode = startButton == null ? null : navigation.Add(startButton.ButtonComponent);

			leaveButtonNavNode.Left(startButtonNavNode).Down(settingsButtonNavNode);

			startButtonNavNode?.Right(leaveButtonNavNode)?.Down(settingsButtonNavNode);
			// Up goes to the start button if present, else to the leave button.
			devicesButtonNavNode.Right(settingsButtonNavNode).Up(startButtonNavNode ?? leaveButtonNavNode);
			settingsButtonNavNode.Left(devicesButtonNavNode).Up(startButtonNavNode ?? leaveButtonNavNode);

			navigation.UpdateTopology();
		}

		private void OpenDevicesScreen()
		{
            var devicesScreenController = CyclingPairedDevicesScreenBase.CreateScreen();
            // Pushed onto the controller's screen stack.
            UIController.Instance.ScreensController.Push(devicesScreenController);
		}
	}
}
