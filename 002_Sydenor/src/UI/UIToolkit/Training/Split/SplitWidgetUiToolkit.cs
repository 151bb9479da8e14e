/*
 * Shows split information on the training screen in three stages. The first is a progress view
 * while approaching the split. The second is a result view comparing the rider's time with the
 * best other time. The third is a four-row leaderboard. SplitWidget hooks into the
 * SplitsController callbacks and ignores progress updates while the result or leaderboard is
 * visible. Passing a split shows the result, switches to the leaderboard after 5 s, and hides
 * everything 10 s later. The first entry in the results list is treated as the KOS, and rows
 * compare against the best time of anyone other than the rider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.Training.Splits;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using PeldaRia.Utils;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Split
{
	public class SplitLeaderboardLine : UitkTemplateScript
	{
		private const string HighlightStyleSheetClass = "highlight";
		private const string HighlightNewBestStyleSheetClass = "highlight-new-best";

		private readonly Label order;
		private readonly Label riderName;
		private readonly Label time;
		private readonly VisualElement signIcon;
		private readonly VisualElement mainRiderGradient;

		public SplitLeaderboardLine(VisualElement root)
			: base(root)
		{
			mainRiderGradient = root.AssertQ("MainRiderBackground");
			order = root.AssertQ<Label>("Order");
			riderName = root.AssertQ<Label>("Rider");
			time = root.AssertQ<Label>("Time");
			signIcon = root.AssertQ<VisualElement>("SignIcon");
			SetDisplay(false);
		}

		/// <summary>
		/// kosTime is the reference time in seconds; a value of 0 means there is no reference, so
		/// neither a difference nor a sign icon is shown.
		/// </summary>
		public void Set(UserSplitResultContractData splitResult, double kosTime, bool isMainRider = false, bool isKos = false, bool isNewKos = false)
		{
			if (splitResult == null)
			{
				SetDisplay(false);
				return;
			}

			var position = splitResult.Position;
			// Positive positions print as "3."; a zero or negative position prints its absolute
			// value followed by a plus, so -5 gives "5+".
			order.text = position > 0
				? $"{position}."
				: $"{Mathf.Abs(position)}+";
			riderName.text = splitResult.UserName;

			// The KOS row shows its own absolute time, while the other rows show their unsigned
			// difference from kosTime next to a plus or minus icon.
			if (isKos)
			{
				time.text = TimeFormatter.Format(splitResult.TimeMilliseconds / 1000.0, TimeFormat.Style1);
				time.SetDisplay(true);
				signIcon.SetDisplay(false);
			}
			else if (kosTime == 0)
			{
				time.SetDisplay(false);
				signIcon.SetDisplay(false);
			}
			else
			{
				time.SetDisplay(true);
				signIcon.SetDisplay(true);
				// Milliseconds are converted to seconds before the comparison: 62500 ms against a
				// kosTime of 60 gives a diff of 2.5, which lights the plus icon and shows 2.5 s;
				// an exact tie lights neither icon.
				var diff = splitResult.TimeMilliseconds / 1000.0 - kosTime;
				signIcon.EnableInClassList("plus", diff > 0);
				signIcon.EnableInClassList("minus", diff < 0);
				time.text = TimeFormatter.Format(Math.Abs(diff), TimeFormat.Style3);
			}

			order.EnableInClassList(HighlightStyleSheetClass, isKos);
			riderName.EnableInClassList(HighlightStyleSheetClass, isKos);
			// A new best uses its own time highlight instead of the normal KOS highlight.
			time.EnableInClassList(HighlightStyleSheetClass, !isNewKos && isKos);
			time.EnableInClassList(HighlightNewBestStyleSheetClass, isNewKos);
			signIcon.EnableInClassList(HighlightNewBestStyleSheetClass, isNewKos);
			mainRiderGradient.SetDisplay(isMainRider);
			SetDisplay(true);
		}
	}

	public class SplitLeaderboardView : UitkTemplateScript
	{
		private readonly Label splitTitle;
		private readonly SplitLeaderboardLine[] lines;
		private readonly VisualElement dotsAfterFirst;
		private readonly VisualElement dotsAfterLast;

		public SplitLeaderboardView(VisualElement root)
			: base(root)
		{
			splitTitle = root.AssertQ("Split").AssertQ<Label>("Title");

			lines = new[]
			{
				new SplitLeaderboardLine(root.AssertQ("Line1")),
				new SplitLeaderboardLine(root.AssertQ("Line2")),
				new SplitLeaderboardLine(root.AssertQ("Line3")),
				new SplitLeaderboardLine(root.AssertQ("Line4")),
			};

			dotsAfterFirst = root.AssertQ("DotsAfterFirst");
			dotsAfterLast = root.AssertQ("DotsAfterLast");

			// All rows and both dot markers start hidden, and each Set hides them again before
			// choosing what to show.
			ResetVisibility();
			SetDisplay(false);
		}

		public void Set(RouteSplitData split, List<UserSplitResultContractData> results, string riderFirebaseUid)
		{
			ResetVisibility();

			splitTitle.text = $"{split.Name} ({Units.FormatDistance(split.DistanceMeters, UnitSystem)})";

			// The first entry is taken as the KOS; if the list is empty or does not contain the
			// rider, the whole view hides.
			var kosResult = results.FirstOrDefault();
			var mainRiderResult = results.FirstOrDefault(r => r.FirebaseUid == riderFirebaseUid);
			if (kosResult == null || mainRiderResult == null)
			{
				SetDisplay(false);
				return;
			}

			var mainOrKos = kosResult.FirebaseUid == mainRiderResult.FirebaseUid;
			// This is the best time by anyone other than the rider, in seconds, or 0 when no other
			// rider is listed.
			var nextBestTime = (results.FirstOrDefault(r => r.FirebaseUid != riderFirebaseUid)?.TimeMilliseconds ?? 0) / 1000.0;

			// The rider holds first place. Row 0 shows the rider as the new best and row 1 shows
			// the next entry flagged as KOS. When Firebase UIDs are unique, row 1's own time
			// equals nextBestTime.
			if (mainOrKos)
			{
				lines[0].Set(kosResult, nextBestTime, isMainRider: true, isKos: false, isNewKos: true);

				if (results.Count > 1)
					lines[1].Set(results[1], nextBestTime, isMainRider: false, isKos: true);

				if (results.Count > 2)
					lines[2].Set(results[2], nextBestTime);

				if (results.Count > 3)
					lines[3].Set(results[3], nextBestTime);

				dotsAfterLast.SetDisplay(results.Count > 4);
				SetDisplay(true);
				return;
			}

			var mainRiderIndex = results.IndexOf(mainRiderResult);
			// When the rider is in the top four, the first four entries are shown in order, with
			// the trailing dots only if there are more than four.
			if (mainRiderIndex < 4)
			{
				for (var i = 0; i < 4; i++)
				{
					var result = results.ElementAtOrDefault(i);
					if (result != null)
						lines[i].Set(result, nextBestTime, isMainRider: result.FirebaseUid == riderFirebaseUid, isKos: result.FirebaseUid == kosResult.FirebaseUid);
				}

				dotsAfterLast.SetDisplay(results.Count > 4);
				SetDisplay(true);
				return;
			}

			// When the rider ranks lower, the view shows the KOS row, a gap marker, then a
			// three-row window around the rider.
			lines[0].Set(kosResult, nextBestTime, isMainRider: false, isKos: true);
			dotsAfterFirst.SetDisplay(true);

			var beforeMainRider = results.ElementAtOrDefault(mainRiderIndex - 1);
			var afterMainRider = results.ElementAtOrDefault(mainRiderIndex + 1);
			// When the rider is last, the window is the two entries above the rider plus the
			// rider; with the rider at index 6 of 7 entries, the rows show indices 0, 4, 5 and 6.
			if (afterMainRider == null)
			{
				var beforeBeforeMainRider = results.ElementAtOrDefault(mainRiderIndex - 2);
				lines[1].Set(beforeBeforeMainRider, nextBestTime);
				lines[2].Set(beforeMainRider, nextBestTime);
				lines[3].Set(mainRiderResult, nextBestTime, isMainRider: true);
			}
			else
			{
				lines[1].Set(beforeMainRider, nextBestTime);
				lines[2].Set(mainRiderResult, nextBestTime, isMainRider: true);
				lines[3].Set(afterMainRider, nextBestTime);

				// The trailing dots appear only if someone ranks below the row after the rider;
				// with the rider at index 5 of 8 entries, the rows show 0, 4, 5 and 6, and the
				// dots appear because index 7 exists.
				dotsAfterLast.SetDisplay(results.ElementAtOrDefault(mainRiderIndex + 2) != null);
			}

			SetDisplay(true);
		}

		private void ResetVisibility()
		{
			lines.ForEach(l => l.SetDisplay(false));
			dotsAfterLast.SetDisplay(false);
			dotsAfterFirst.SetDisplay(false);
		}
	}

	public class SplitProgressView : UitkTemplateScript
	{
		private readonly Label infoLabel;
		private readonly Label splitName;
		private readonly Label remainingDistance;
		private readonly Label remainingClimb;
		private readonly Label time;
		private readonly ProgressBar progressBar;

		public SplitProgressView(VisualElement root)
			: base(root)
		{
			infoLabel = root.AssertQ<Label>("InfoLabel");
			splitName = root.AssertQ("Split").AssertQ<Label>("Title");
			remainingDistance = root.AssertQ<VisualElement>("RemainingDistance").AssertQ<Label>("Value");
			time = root.AssertQ<VisualElement>("Time").AssertQ<Label>("Value");
			progressBar = root.AssertQ<ProgressBar>("ProgressBar");
			SetDisplay(false);
		}

		public void Set(RouteSplitData split, double currentTime, double riderDistance)
		{
			if (split == null)
			{
				SetDisplay(false);
				return;
			}

			// The info window is the last 500 m of the split, or the whole split if it is shorter;
			// the int cast truncates, so a 300.7 m split gives 300.
			var infoDistanceMeters = split.DistanceMeters < 500 ? (int)split.DistanceMeters : 500;
			infoLabel.text = I18n.Get("RideScreenSplitWidgetRemainingDistance", Units.FormatDistance(infoDistanceMeters, UnitSystem)).ToUpper();

			splitName.text = $"{split.Name} ({Units.FormatDistance(split.DistanceMeters, UnitSystem)})";

			var remainDist = Math.Max(0, split.DistanceMeters - riderDistance);
			remainingDistance.text = Units.FormatDistance(remainDist, UnitSystem);
			time.text = TimeFormatter.Format(currentTime, TimeFormat.Style1);


			var infoEndDist = split.DistanceMeters - infoDistanceMeters;
			// Progress is measured across that window: in a 2000 m split the window starts at
			// 1500, so a rider at 1750 gives 0.5, which the bar shows as 50.
			var progress = (riderDistance - infoEndDist) / (split.DistanceMeters - infoEndDist);
			progressBar.SetValueWithoutNotify((float) progress * 100);
		}
	}

	public class SplitResultView : UitkTemplateScript
	{
		private const string TextKos = "KOS";

		private readonly Label splitTitle;
		private readonly Label finalTime;
		private readonly Label bestTime;

		public SplitResultView(VisualElement root)
			: base(root)
		{
			splitTitle = root.AssertQ("Split").AssertQ<Label>("Title");
			finalTime = root.AssertQ("FinalTime").AssertQ<Label>("Value");
			bestTime = root.AssertQ<Label>("BestTime");
			Root.SetDisplay(false);
		}

		public void Set(RouteSplitData split, List<UserSplitResultContractData> results, double splitTime, string riderFirebaseUid)
		{
			// This is the same reference as the leaderboard uses, the best time by someone other
			// than the rider in seconds; a value of 0 hides the comparison line.
			var nextBestTime = (results.FirstOrDefault(r => r.FirebaseUid != riderFirebaseUid)?.TimeMilliseconds ?? 0) / 1000.0;

			splitTitle.text = $"{split.Name} ({Units.FormatDistance(split.DistanceMeters, UnitSystem)})";
			finalTime.text = TimeFormatter.Format(splitTime, TimeFormat.Style3);

			if (nextBestTime == 0)
			{
				bestTime.SetDisplay(false);
				Root.SetDisplay(true);
				return;
			}

			var diff = splitTime - nextBestTime;
			var timeStr = TimeFormatter.Format(Math.Abs(diff), TimeFormat.Style3);
			// A negative diff means the rider was faster: 58 s against 60 s gives "- " followed by
			// 2 s formatted, plus the new-best highlight.
			var sign = diff < 0 ? "- " : "+ ";

			bestTime.text = sign + timeStr + " " + TextKos;
			bestTime.EnableInClassList("highlight-new-best", diff < 0);
			Root.SetDisplay(true);
		}
	}

	public class SplitWidget : UitkTemplateScript, ITrainingScreenWidget
	{
		private SplitsController splitsController;

		private readonly SplitProgressView progressView;
		private readonly SplitResultView resultView;
		private readonly SplitLeaderboardView leaderboardView;

		public SplitWidget(VisualElement root)
			: base(root)
		{
			progressView = new SplitProgressView(root.AssertQ("SplitProgressView"));
			resultView = new SplitResultView(root.AssertQ("SplitResultView"));
			leaderboardView = new SplitLeaderboardView(root.AssertQ("SplitLeaderboardView"));
			SetDisplay(false);
		}

		/// <summary>
		/// With a null controller no callbacks are attached, so nothing shows the widget after the
		/// constructor hides it.
		/// </summary>
		public void Init(SplitsController controller)
		{
			splitsController = controller;
			if (splitsController == null)
				return;

			splitsController.OnSplitUpdateAction = ShowProgressView;
			splitsController.OnSplitPassedAction = OnSplitPassed;
		}

		private void ShowProgressView(RouteSplitData split, double time, double distance)
		{
			// Progress updates must not replace the result or leaderboard while those timed stages
			// are on screen.
			if (GetDisplay() && (leaderboardView.GetDisplay() || resultView.GetDisplay()))
				return;

			if (split == null)
			{
				SetDisplay(false);
				return;
			}

			progressView.Set(split, time, distance);

			resultView.SetDisplay(false);
			leaderboardView.SetDisplay(false);
			progressView.SetDisplay(true);
			SetDisplay(true);
		}

		private void OnSplitPassed(RouteSplitData split, List<UserSplitResultContractData> results, double time, string riderFirebaseUid)
		{
			ShowResultView(split, results, time, riderFirebaseUid);
			// Both timers run on Root's scheduler: the leaderboard appears 5000 ms after the
			// result, and the widget hides 10000 ms after that, 15 s in total.
			Root.schedule.Execute(() =>
			{
				ShowLeaderboardView(split, results, riderFirebaseUid);
				Root.schedule.Execute(() =>
				{
					// Hiding the whole widget lets the next progress update show the progress view
					// again, because the guard in ShowProgressView only blocks while the widget is
					// displayed.
					SetDisplay(false);
				}).StartingIn(10000);
			}).StartingIn(5000);
		}

		private void ShowResultView(RouteSplitData currentSplit, List<UserSplitResultContractData> results, double splitTime, string riderFirebaseUid)
		{
			if (currentSplit == null)
			{
				SetDisplay(false);
				return;
			}

			resultView.Set(currentSplit, results, splitTime, riderFirebaseUid);

			progressView.SetDisplay(false);
			leaderboardView.SetDisplay(false);
			resultView.SetDisplay(true);
			SetDisplay(true);
		}

		private void ShowLeaderboardView(RouteSplitData split, List<UserSplitResultContractData> results, string riderFirebaseUid)
		{
			if (split == null)
			{
				SetDisplay(false);
				return;
			}

			leaderboardView.Set(split, results, riderFirebaseUid);

			progressView.SetDisplay(false);
			resultView.SetDisplay(false);
			leaderboardView.SetDisplay(true);

			SetDisplay(true);
		}
	}
}
