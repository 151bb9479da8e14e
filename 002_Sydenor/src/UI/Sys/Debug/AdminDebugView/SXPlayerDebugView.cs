/*
 * A compact debug badge for a video player. The top row shows hardware acceleration, track count
 * and quality, and the second row shows speed, track and frame gap. Cache bars run along the
 * bottom, and a spinner is shown until SetInitialized reports the player ready. Two invisible
 * halves act as left and right buttons, whose short and long presses go out through the four
 * actions. Its controller is added in Awake and feeds it values.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using System;
using Sydenor.UI.Common.Consts;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Sys.Debug.AdminDebugView
{
	public class SXPlayerDebugView : UIView
	{
		/// <summary>
		/// DefaultWidth is used for two columns, and FullWidth when the track count column is
		/// visible.
		/// </summary>
		public const float DefaultWidth = 120;
		public const float FullWidth = 150;

		private UILabel hwLabel;
		private UILabel trackCountLabel;
		private UILabel qualityLabel;
		private UILabel speedLabel;
		private UILabel trackLabel;
		private UILabel gapLabel;
		private UIProgressBar cacheProgressBar;
		private UIProgressBar targetCacheProgressBar;
		private UIImage loadingView;
		private CustomButton leftButton;
		private CustomButton rightButton;
		private SXPlayerDebugViewController controller;

		public Action LeftButtonClicked { get; set; }
		public Action LeftButtonLongClicked { get; set; }
		public Action RightButtonClicked { get; set; }
		public Action RightButtonLongClicked { get; set; }

		public SXPlayerDebugViewController Controller => controller;

		protected override void Awake()
		{
			base.Awake();
			controller = this.AddComponent<SXPlayerDebugViewController>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			Size = new Vector2(DefaultWidth, 36);

			BackgroundColor = Colors.Black50;
			SetCornerRadius(Size.y / 3);
			MaskChildren = true;

			hwLabel = CreateLabel(13, 10, 13);
			hwLabel.name = nameof(hwLabel);
			hwLabel.VerticalAlignment = VerticalAlignmentOptions.Top;

			trackCountLabel = CreateLabel(13, 10, 13);
			trackCountLabel.name = nameof(trackCountLabel);
			trackCountLabel.VerticalAlignment = VerticalAlignmentOptions.Top;

			qualityLabel = CreateLabel(13, 10, 13);
			qualityLabel.name = nameof(qualityLabel);
			qualityLabel.VerticalAlignment = VerticalAlignmentOptions.Top;

			speedLabel = CreateLabel(20, 15, 20);
			speedLabel.name = nameof(speedLabel);

			trackLabel = CreateLabel(15, 15, 20);
			trackLabel.name = nameof(trackLabel);

			gapLabel = CreateLabel(15, 10, 15);
			gapLabel.name = nameof(gapLabel);

			cacheProgressBar = Create<UIProgressBar>(transform);
			cacheProgressBar.name = nameof(cacheProgressBar);
			cacheProgressBar.Height = 5;

			// The thin magenta bar shares the cache bar's top, so it covers that bar's upper half.
			// Its clear background lets the cache bar show beneath it.
			targetCacheProgressBar = Create<UIProgressBar>(transform);
			targetCacheProgressBar.name = nameof(targetCacheProgressBar);
			targetCacheProgressBar.Height = 2.5f;
			targetCacheProgressBar.BackgroundColor = Color.clear;
			targetCacheProgressBar.FillView.BackgroundColor = Color.magenta;

			loadingView = Create<UIImage>(transform);
			loadingView.name = nameof(loadingView);
			loadingView.Sprite = Resources.Load<Sprite>("Images/Design3/icon-button_spinner");
			loadingView.RectTransform.pivot = new Vector2(0.5f, 0.5f);
			loadingView.PreserveAspect = true;

			leftButton = Create<CustomButton>(transform);
			leftButton.name = nameof(leftButton);
			// The actions are copied into the buttons at this point. Anything assigned to the
			// view's properties later never reaches the buttons.
			leftButton.Clicked = LeftButtonClicked;
			leftButton.LongClicked = LeftButtonLongClicked;

			rightButton = Create<CustomButton>(transform);
			rightButton.name = nameof(rightButton);
			rightButton.Clicked = RightButtonClicked;
			rightButton.LongClicked = RightButtonLongClicked;

			// Starts in the loading state, with data hidden, the spinner shown and the default
			// width.
			SetInitialized(false, false);
		}

		public void SetInitialized(bool value, bool showTrack)
		{
			hwLabel.Active = value;
			// Track elements appear only when both flags are true. The track count label then
			// switches the width from 120 to 150.
			trackCountLabel.Active = value && showTrack;
			qualityLabel.Active = value;
			speedLabel.Active = value;
			trackLabel.Active = value && showTrack;
			gapLabel.Active = value;
			cacheProgressBar.Active = value;
			targetCacheProgressBar.Active = value && showTrack;
			loadingView.Active = !value;

			if (trackCountLabel.Active)
			{
				Width = FullWidth;
			}
			else
			{
				Width = DefaultWidth;
			}
		}

		public void SetHardwareAccelerated(bool value)
		{
			hwLabel.Text = "HW:" + (value ? "Y" : "N");

			if (value)
			{
				hwLabel.Color = Colors.White;
			}
			else
			{
				hwLabel.Color = Colors.Orange;
			}
		}

		public void SetTrackCount(int value, int? maxTrackIndex)
		{
			// For example, 4 tracks with a maximum of 2 gives "#T:4|2", and a null maximum drops
			// the suffix.
			trackCountLabel.Text = "#T:" + value + (maxTrackIndex != null ? $"|{maxTrackIndex}" : "");
		}

		public void SetQuality(int value, bool auto)
		{
			// For example, 720 with auto gives "Q:720A", and in manual mode "Q:720M".
			qualityLabel.Text = "Q:" + value + (auto ? "A" : "M");
		}

		public void SetSpeed(double value)
		{
			speedLabel.Text = value.ToString("0.0");
		}

		public void SetTrack(int current, int target)
		{
			// Shows "current>target", such as "2>1", when they differ, and orange marks a target
			// below the current one.
			if (current == target)
			{
				trackLabel.Text = $"{current}";
				trackLabel.Color = Colors.White;
			}
			else if (target < current)
			{
				trackLabel.Text = $"{current}>{target}";
				trackLabel.Color = Colors.Orange;
			}
			else
			{
				trackLabel.Text = $"{current}>{target}";
				trackLabel.Color = Colors.White;
			}
		}

		public void SetGap(double value)
		{
			// One decimal is shown below an absolute value of 1000 and none from there up. Any gap
			// beyond 0.05 in either direction is red, so -0.1 is red and 0.04 is green.
			if (Math.Abs(value) < 1000)
			{
				gapLabel.Text = value.ToString("0.0");
			}
			else
			{
				gapLabel.Text = value.ToString("0");
			}

			if (Math.Abs(value) > 0.05)
			{
				gapLabel.Color = Color.red;
			}
			else
			{
				gapLabel.Color = Color.green;
			}
		}

		public void SetCacheValue(float value)
		{
			cacheProgressBar.Value = value;

			// Empty shows a red background, full a green fill, and anything between a white fill.
			if (value <= 0)
			{
				cacheProgressBar.BackgroundColor = Color.red;
				cacheProgressBar.FillView.BackgroundColor = Color.clear;
			}
			else if (value >= 1)
			{
				cacheProgressBar.BackgroundColor = Color.clear;
				cacheProgressBar.FillView.BackgroundColor = Color.green;
			}
			else
			{
				cacheProgressBar.BackgroundColor = Color.clear;
				cacheProgressBar.FillView.BackgroundColor = Color.white;
			}
		}

		public void SetTargetCacheValue(float value)
		{
			targetCacheProgressBar.Value = value;
		}

		protected override void Update()
		{
			base.Update();

			// Turns the spinner at half a turn per second, which is -180 degrees per second about
			// z.
			loadingView.transform.Rotate(new Vector3(0, 0, Time.deltaTime * 0.5f * -360));
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Three columns when the track count is visible, otherwise two. At 150 wide each
			// column is 50, and at 120 wide each is 60.
			float count = trackCountLabel.Active ? 3 : 2;

			hwLabel.Width = Width / count;
			hwLabel.Height = Height;
			hwLabel.Left = 0;
			// Top-row labels span the full height with text aligned to the top. The second row
			// starts 7 units down and is 6 units shorter.
			hwLabel.Top = 1;

			trackCountLabel.Width = Width / count;
			trackCountLabel.Height = Height;
			trackCountLabel.CenterX = Width / 2;
			trackCountLabel.Top = 1;

			qualityLabel.Width = Width / count;
			qualityLabel.Height = Height;
			qualityLabel.Right = Width;
			qualityLabel.Top = 1;

			speedLabel.Width = Width / count;
			speedLabel.Height = Height - 6;
			speedLabel.Left = 0;
			speedLabel.Top = 7;

			trackLabel.Width = Width / count;
			trackLabel.Height = Height - 6;
			trackLabel.CenterX = Width / 2;
			trackLabel.Top = 7;

			gapLabel.Width = Width / count;
			gapLabel.Height = Height - 6;
			gapLabel.Right = Width;
			gapLabel.Top = 7;

			cacheProgressBar.Width = Width;
			cacheProgressBar.Left = 0;
			// The cache bar rests on the bottom edge of the view.
			cacheProgressBar.Bottom = Height;

			targetCacheProgressBar.Width = Width;
			targetCacheProgressBar.Left = 0;
			targetCacheProgressBar.Top = cacheProgressBar.Top;

			// The spinner is centred in the view, with its height reduced by 5.
			loadingView.Size = new Vector2(Width, Height - 5);
			loadingView.Position = Size / 2;

			// Each button covers half the width at full height.
			leftButton.Size = new Vector2(Width / 2, Height);
			leftButton.Left = 0;
			leftButton.CenterY = Height / 2;

			rightButton.Size = new Vector2(Width / 2, Height);
			rightButton.Right = Width;
			rightButton.CenterY = Height / 2;
		}

		private UILabel CreateLabel(float fontSize, float fontSizeMin, float FontSizeMax)
		{
			UILabel label = Create<UILabel>(transform);
			label.HorizontalAlignment = HorizontalAlignmentOptions.Center;
			label.VerticalAlignment = VerticalAlignmentOptions.Geometry;
			label.Color = Colors.White;
			label.FontSize = fontSize;
			label.FontSizeMin = fontSizeMin;
			label.FontSizeMax = FontSizeMax;
			label.Font = Fonts.GetFont((int)label.FontSize, FontTypeFace.Monospaced);
			label.EnableAutoSizing = true;
			label.EnableWordWrapping = false;
			label.OverflowMode = TextOverflowModes.Overflow;
			return label;
		}

		private class CustomButton : UIView, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
		{
			/// <summary>
			/// Time of the last press. The default value means no press is in progress, so a
			/// release after leaving the view does nothing.
			/// </summary>
			private TimeSpan downTimestamp;

			public Action Clicked { get; set; }
			public Action LongClicked { get; set; }

			public void OnPointerDown(PointerEventData eventData)
			{
				downTimestamp = Clock.Now;
			}

			public void OnPointerUp(PointerEventData eventData)
			{
				if (downTimestamp != default)
				{
					// A release under one second counts as a click, and a longer one as a long
					// click.
					if (Clock.SecondsSince(downTimestamp) < 1)
					{
						Clicked?.Invoke();
					}
					else
					{
						LongClicked?.Invoke();
					}
				}

				downTimestamp = default;
			}

			public void OnPointerExit(PointerEventData eventData)
			{
				downTimestamp = default;
			}
		}
	}
}
