/*
 * Base class for the ride-next tiles. It reads named parts from a UXML template, keeps the first
 * attribute and the sample tag as templates for later clones, and styles the title, badge and
 * button from the button type. Subclasses fill in the title, tags and attributes through the
 * protected helpers. Recommended tiles also get a per-frame countdown. It runs down only while the
 * tile is expanded and the rider pedals, and fires Clicked with AcceptViaPedalling at zero. It
 * stops for good once the tile collapses.
 */
using System;
using System.Linq;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Route.Content;
using Sydenor.UI.Route.Tiles.Utils;
using Sydenor.UI.Training.Analytics;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Content;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using Attribute = Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts.Attribute;

namespace Sydenor.UI.UIToolkit.RideNext
{
	public abstract class RideNextTile : UitkTemplateScript
	{
		public Button Button => button;
		public Action ExpandRequested { get; set; }
		public Action<RideNextAnalyticsActionType> Clicked { get; set; }

		/// <summary>
		/// Setting this also drives the pedalling state: expanding a waiting tile starts the
		/// countdown, and collapsing an active one cancels it.
		/// </summary>
		public bool Expanded
		{
			get => tile.ClassListContains("expanded");
			set
			{
				tile.EnableInClassList("expanded", value);
				UpdatePedallingCheckerState(value);
			}
		}

		public bool ExtraMargin
		{
			get => tile.ClassListContains("extra-margin");
			set => tile.EnableInClassList("extra-margin", value);
		}

		/// <summary>
		/// Inactive for non-Recommended tiles, Standby after setup, and Active while expanded.
		/// Cancelled is final, since no transition leaves it.
		/// </summary>
		private enum PedallingCheckerState
		{
			Inactive,
			Standby,
			Active,
			Cancelled
		}

		/// <summary>
		/// Seconds of continuous pedalling needed before the tile accepts itself.
		/// </summary>
		private const float InitialCounterCount = 30f;

		private readonly VisualTreeAsset tagAsset;
		private readonly VisualTreeAsset attributeAsset;
		protected readonly Label title;
		private readonly VisualElement attributes;
		private readonly VisualElement tags;
		private readonly VisualElement doneTag;

		protected readonly VisualElement tile;
		private readonly Button button;
		private readonly Label countdown;
		private readonly VisualElement progressBar;

		private PedalingChecker pedalingChecker;
		private float pedallingCounter;
		private float lastPedallingUpdate;

		private PedallingCheckerState pedallingCheckerState = PedallingCheckerState.Inactive;

		protected RideNextTile(VisualElement root, string challengeBadgeUrl, RideNextButtonType buttonType) : base(root)
		{
			tile = root.AssertQ("Tile");
			tile.RemoveFromClassList("expanded");

			title = tile.AssertQ<Label>("Title");
			title.EnableInClassList("default", buttonType != RideNextButtonType.Normal);
			title.EnableInClassList("muted", buttonType == RideNextButtonType.Again);

			VisualElement badge = root.AssertQ("ChallengeBadge");
			if (string.IsNullOrEmpty(challengeBadgeUrl))
			{
				badge.style.display = DisplayStyle.None;
			}
			else
			{
				badge.style.display = DisplayStyle.Flex;
				badge.AssertQ<RemoteImage>("Badge").Url = challengeBadgeUrl;
			}

			attributes = tile.AssertQ("Attributes");
			// The first child serves only as a clone source. It is captured before Clear removes
			// all children, so the template must contain at least one attribute.
			attributeAsset = attributes.Children().First().GetTemplate();
			attributes.Clear();

			tags = tile.AssertQ("Tags");
			doneTag = tags.AssertQ(className: "done-tag");
			tagAsset = tags.AssertQ(className: "sample-tag").GetTemplate();

			// Leaves only the done tag in place, so tags added later come after it. The children
			// are copied to a list first so removal does not change the collection being walked.
			tags.Children().ToList().Where(tag => tag != doneTag).ToList().ForEach(tag => tag.RemoveFromHierarchy());
			doneTag.SetDisplay(false);

			tile.AssertQ("RecommendedGradient").SetDisplay(buttonType == RideNextButtonType.Recommended);

			countdown = tile.AssertQ<Label>("Countdown");
			button = tile.AssertQ<Button>("RideButton");
			progressBar = tile.AssertQ("PedallingProgress");

			SetButton(buttonType);

			// Clicking, hovering over, or focusing the tile or its button all ask the owner to
			// expand it; the tile never sets Expanded itself.
			tile.RegisterCallback<ClickEvent>(_ => ExpandRequested?.Invoke());
			tile.RegisterCallback<PointerMoveEvent>(_ => ExpandRequested?.Invoke());
			tile.RegisterCallback<FocusEvent>(_ => ExpandRequested?.Invoke());
			button.RegisterCallback<FocusEvent>(_ => ExpandRequested?.Invoke());

			SetUpPedallingChecker(buttonType == RideNextButtonType.Recommended);
		}

		public void HideTags()
		{
			tile.AddToClassList("no-tags");
		}

		public void AnimateDoneTag(Action onAnimationFinish)
		{
			doneTag.AddToClassList("big");
			doneTag.SetDisplay(true);
			// The big class is dropped after one second, and onAnimationFinish runs two seconds
			// after that, three seconds from the call.
			doneTag.schedule.Execute(() => doneTag.RemoveFromClassList("big")).ExecuteLater(1000);
			doneTag.schedule.Execute(onAnimationFinish).ExecuteLater(3000);
		}

		private void SetUpPedallingChecker(bool allow)
		{
			if (!allow)
			{
				countdown.SetDisplay(false);
				progressBar.SetDisplay(false);
				return;
			}

			countdown.SetDisplay(true);
			progressBar.SetDisplay(true);
			pedalingChecker = new PedalingChecker(Caliburn.Micro.IoC.Get<DeviceSetManager>(), TimeSpan.FromSeconds(1));
			pedallingCounter = InitialCounterCount;
			// Seeds the timestamp so the first tick measures from setup rather than from zero.
			lastPedallingUpdate = Time.time;
			progressBar.style.scale = new Vector2(0, 1);
			// Runs UpdatePedalling on every scheduler tick, starting after one millisecond.
			countdown.schedule.Execute(UpdatePedalling).Every(0).StartingIn(1);
			pedallingCheckerState = PedallingCheckerState.Standby;
		}

		private void UpdatePedallingCheckerState(bool extended)
		{
			if (extended && pedallingCheckerState == PedallingCheckerState.Standby)
			{
				pedallingCheckerState = PedallingCheckerState.Active;
			}
			else if (!extended && pedallingCheckerState == PedallingCheckerState.Active)
			{
				countdown.SetDisplay(false);
				progressBar.SetDisplay(false);
				pedallingCheckerState = PedallingCheckerState.Cancelled;
			}
		}

		private void UpdatePedalling()
		{
			// The timestamp advances even when the state is not Active, so the first active tick
			// measures only one tick and not the whole Standby period.
			var diff = Time.time - lastPedallingUpdate;
			lastPedallingUpdate = Time.time;
			if (pedallingCheckerState != PedallingCheckerState.Active)
			{
				return;
			}

			pedalingChecker?.CheckActivity();

			// Any pause in pedalling resets the count to the full 30 seconds. For example,
			// one-second active ticks take 30 to 29, then 28, and one inactive check puts it back
			// at 30.
			if (pedalingChecker.IsActive)
			{
				pedallingCounter = Mathf.Max(pedallingCounter - diff, 0);
			}
			else
			{
				pedallingCounter = InitialCounterCount;
			}

			countdown.text = I18n.Get("RideNextTilePedalToRideLabel", pedallingCounter.ToString("0"));
			progressBar.style.scale = new Vector2(1 - (pedallingCounter - diff) / InitialCounterCount, 1);
			if (pedallingCounter <= 0)
			{
				// Reaching zero accepts the tile as if the ride button had been clicked, but with
				// its own analytics action.
				Clicked?.Invoke(RideNextAnalyticsActionType.AcceptViaPedalling);
			}
		}

		private void SetButton(RideNextButtonType buttonType)
		{
			button.EnableInClassList("alternative", buttonType != RideNextButtonType.Recommended);
			button.EnableInClassList("highlight", buttonType == RideNextButtonType.Recommended);
			button.Clicked(() => Clicked?.Invoke(RideNextAnalyticsActionType.AcceptViaClick));
			// Only Again gets its own label; Normal and Recommended share the plain ride text.
			button.text = (buttonType switch
			{
				RideNextButtonType.Again => I18n.Get("RideNextTileRideAgain"),
				_ => I18n.Get("RideNextTileRide")
			}).ToUpperInvariant();
		}

		protected void AddTag(string text, Color? backgroundColor = null, Color? textColor = null, string iconPath = null, Color? iconColor = null)
		{
			tags.Add(new TileTag(tagAsset.CloneTree(), text, backgroundColor, textColor, iconPath, iconColor).Root);
		}

		protected void AddAttribute(ApiBaseFormatter formattedValue)
		{
			// Formatters that report nothing to show add no element, so the attribute row can hold
			// fewer items than there were calls.
			if (!formattedValue.ShouldShow)
			{
				return;
			}
			var element = new Attribute(attributeAsset.CloneTree(), formattedValue.GetFormattedValue(), formattedValue.IconUrl, formattedValue.TextColor);
			element.Root.style.marginRight = 20;
			attributes.Add(element.Root);
		}
	}
}
