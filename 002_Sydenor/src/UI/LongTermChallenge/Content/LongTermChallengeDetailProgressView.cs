/*
 * Shows a long-term challenge as a fixed header column beside a horizontally scrolling row of
 * stage reward columns, with a progress bar under the row filled up to the last completed stage.
 * Initialize builds the fixed widgets once. Populate reads the container's challenge, rebuilds one
 * LongTermChallengeStageRewardItem per stage and sets the completed count and the "opens in"
 * countdown. It then requests layout and a navigation update. LayoutChildren positions everything
 * from the stage dictionary and the challenge, next stage and last completed id that Populate
 * stored, so it depends on Populate having run. Scrolling toggles the edge arrows, and the arrow
 * buttons scroll by one column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.LongTermChallenge;
using Sydenor.Backend.LongTermChallenge.Content.Container;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.LongTermChallenge.Content
{
	public class LongTermChallengeDetailProgressView : SingleDataContainerView<LongTermChallengeProgressContainer>
	{
		private const float ColumnWidth = 192f;

		private const float Space = 24f;

		private const float ColumnHeight = 500f;

		private const string SunBeamsImagePath = "Images/Design3/PersonalRecords/sun-beams";

		private const string BackgroundGradientPath = "Images/Design3/Common/Progress/background-gradient";

		private const string ArrowRightBackgroundGradient = "Images/Design3/LongTermChallenge/arrow-right-background";

		private const string ArrowLeftBackgroundGradient = "Images/Design3/LongTermChallenge/arrow-left-background";

		/// <summary>
		/// Stage columns keyed by stage id. A duplicate id in challenge.Stages makes Add throw.
		/// LayoutChildren places the columns left to right in this dictionary's enumeration order.
		/// </summary>
		private readonly Dictionary<string, LongTermChallengeStageRewardItem> stages = new Dictionary<string, LongTermChallengeStageRewardItem>();

		private UILabel titleLabel;

		private UILabel opensInLabel;

		private UIView headerColumn;

		private UILabel monthlyPlanLabel;

		private UIImageLabel progressLabel;

		private UIImage yearlySunBeams;

		private UIImage yearlyImage;

		private UILabel yearlyPlanLabel;

		private UIView divider;

		private UIScrollView progressScrollView;

		private UIImage arrowRightBackground;

		private UIImage arrowRight;

		private Button arrowRightButton;

		private UIImage arrowLeftBackground;

		private UIImage arrowLeft;

		private Button arrowLeftButton;

		private UIProgressBar progressBar;

		private LongTermChallengeData challenge;

		private LongTermChallengeStageData nextStageToUnlock;

		/// <summary>
		/// Id of the last stage, in challenge.Stages order, that the user has completed. The
		/// progress fill ends at that stage's column.
		/// </summary>
		private string lastCompletedStageId;

		public override bool HasNodes()
		{
			// True only after Populate has created at least one stage column.
			return stages.Count > 0;
		}

		protected override void Start()
		{
			base.Start();
			// The horizontal view is linked to the enclosing page's ScrollRect only when that page
			// is a UIScrollView; otherwise the link stays unset.
			UIScrollView parentScrollView = GetParentContentPage() as UIScrollView;
			if ((object)parentScrollView != null)
			{
				progressScrollView.ParentScrollRectComponent = parentScrollView.ScrollRectComponent;
			}
		}

		protected override void Initialize()
		{
			base.Initialize();
			titleLabel = LabelFactory.Design3.Create(base.transform, "titleLabel", LabelStyles.Uppercase24, Colors.Design3.Text.Default, Sydenor.Backend.Translation.I18n.Get("LongTermChallengeWeeklyRewards"));
			headerColumn = UIRect.Create<UIView>(base.transform, "headerColumn");
			monthlyPlanLabel = LabelFactory.Design3.Create(headerColumn.transform, "monthlyPlanLabel", LabelStyles.Display32, Colors.Design3.Text.Muted, Sydenor.Backend.Translation.I18n.Get("LongTermChallengeMonthlyPlanLabel"));
			monthlyPlanLabel.Alignment = TextAnchor.MiddleCenter;
			yearlySunBeams = UIRect.Create<UIImage>(headerColumn.transform);
			yearlySunBeams.Sprite = Resources.Load<Sprite>("Images/Design3/PersonalRecords/sun-beams");
			yearlyImage = UIRect.Create<UIImage>(headerColumn.transform, "yearlyImage");
			yearlyImage.Sprite = Resources.Load<Sprite>("Images/Design3/LongTermChallenge/Icons/icon-diamond-stone");
			yearlyPlanLabel = LabelFactory.Design3.Create(headerColumn.transform, "yearlyPlanLabel", LabelStyles.Display32, Colors.Design3.Text.Accent, Sydenor.Backend.Translation.I18n.Get("LongTermChallengeYearlyPlanLabel"));
			yearlyPlanLabel.Alignment = TextAnchor.MiddleCenter;
			progressLabel = ImageLabelFactory.Design3.Create(headerColumn.transform, "progressLabel", LabelStyles.Text28Bold, Resources.Load<Sprite>("Images/Design3/ValueIcons/icon-yes-circle"), Colors.Design3.Text.Default, "1/12", 32f);
			progressLabel.Image.Color = Colors.Design3.NonContextual.JonquilYellow.Default;
			progressLabel.Label.RichText = true;
			divider = UIRect.Create<UIView>(base.transform);
			divider.name = "divider";
			divider.BackgroundColor = Colors.Design3.Border.Default;
			progressScrollView = ScrollViewFactory.Create(base.transform);
			progressScrollView.name = "progressScrollView";
			// Each scroll change updates which edge arrows are visible.
			progressScrollView.OnValueChanged.AddListener(ProgressValueChanged);
			progressScrollView.MaskChildren = false;
			// The horizontal bar is removed and vertical scrolling is turned off, so the row
			// scrolls sideways with no visible bar.
			UnityEngine.Object.Destroy(progressScrollView.HorizontalScrollBar.gameObject);
			progressScrollView.Vertical = false;
			// The countdown label is a child of the scroll content, so it moves with the columns.
			opensInLabel = LabelFactory.Design3.Create(progressScrollView.Content.transform, "opensInLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Muted);
			// The arrow backgrounds are children of the scroll view rather than its content, so
			// they stay fixed at its edges while the columns scroll.
			arrowRightBackground = UIRect.Create<UIImage>(progressScrollView.transform);
			arrowRightBackground.name = "arrowRightBackground";
			arrowRightBackground.Sprite = Resources.Load<Sprite>("Images/Design3/LongTermChallenge/arrow-right-background");
			arrowRight = CreateArrowImage(arrowRightBackground.transform, "arrowRight", "Images/Design3/LongTermChallenge/Icons/icon-chevron-right");
			arrowRightButton = CreateArrowButton(arrowRight, ScrollContentRight);
			arrowLeftBackground = UIRect.Create<UIImage>(progressScrollView.transform);
			arrowLeftBackground.name = "arrowLeftBackground";
			arrowLeftBackground.Sprite = Resources.Load<Sprite>("Images/Design3/LongTermChallenge/arrow-left-background");
			arrowLeft = CreateArrowImage(arrowLeftBackground.transform, "arrowLeft", "Images/Design3/LongTermChallenge/Icons/icon-chevron-left");
			arrowLeftButton = CreateArrowButton(arrowLeft, ScrollContentLeft);
			// The progress bar sits in the scroll content and is sized to span every column.
			progressBar = ProgressBarFactory.Create(progressScrollView.Content.transform);
			progressBar.BackgroundColor = Colors.Design3.Background.Inset;
			progressBar.FillView.BackgroundSprite = Resources.Load<Sprite>("Images/Design3/Common/Progress/background-gradient");
			progressBar.FillView.BackgroundColor = Colors.White;
			progressBar.MaskChildren = true;
		}

		protected override void Populate()
		{
			base.Populate();
			challenge = base.ContentContainer.Data.Data;
			bool hasYearlySubscription = base.ContentContainer.Data.HasYearlySubscription;
			// Old columns are destroyed before new ones are added, so repeated Populate calls
			// don't stack duplicates.
			ClearStages();
			_ = challenge.GetCurrentStage();
			string text = Sydenor.Backend.Utils.ColorUtils.ToHexRGB(Colors.Design3.NonContextual.JonquilYellow.Default);
			// Only the completed count is tinted. For example, 3 of 12 stages gives
			// "<color=#…>3</color>/12", and it renders as colour because RichText was enabled in
			// Initialize.
			progressLabel.Text = $"<color=#{text}>{challenge.UserData.Stages.Count((LongTermChallengeUserStageData s) => s.HasCompleted)}</color>/{challenge.Stages.Count}";
			foreach (LongTermChallengeStageData stage in challenge.Stages)
			{
				// Stages may be completed in any order. The id kept is the completed one that
				// comes latest in the list.
				if (challenge.UserCompletedStage(stage.Id))
				{
					lastCompletedStageId = stage.Id;
				}
				LongTermChallengeStageRewardItem longTermChallengeStageRewardItem = UIRect.Create<LongTermChallengeStageRewardItem>(progressScrollView.Content.transform);
				longTermChallengeStageRewardItem.SetPrefferedWidth();
				longTermChallengeStageRewardItem.Set(stage, challenge.Stages.IndexOf(stage), challenge.UserCompletedStage(stage.Id), hasYearlySubscription);
				stages.Add(stage.Id, longTermChallengeStageRewardItem);
			}
			nextStageToUnlock = challenge.GetNextToUnlockStage();
			// A next stage without an unlock date shows no countdown.
			opensInLabel.Active = nextStageToUnlock?.UnlockDate != null;
			if (opensInLabel.Active)
			{
				// The remaining time is computed once, at populate time, from UTC now.
				opensInLabel.Text = Sydenor.Backend.Translation.I18n.Get("LongTermChallengeOpensIn", TimeTextHelper.Abbreviate(nextStageToUnlock.UnlockDate.Value - DateTime.UtcNow));
			}
			NeedsLayoutChildren = true;
			this.NeedsNavigationUpdate?.Invoke();
		}

		private void ProgressValueChanged(Vector2 scrollPosition)
		{
			// With x as a 0–1 fraction, the right arrow hides past 0.9 and the left arrow hides
			// below 0.1. At 0.5 both show.
			arrowRightBackground.Active = scrollPosition.x < 0.9f;
			arrowLeftBackground.Active = scrollPosition.x > 0.1f;
		}

		private UIImage CreateArrowImage(Transform parent, string name, string iconPath)
		{
			UIImage uIImage = UIRect.Create<UIImage>(parent, name);
			uIImage.Sprite = Resources.Load<Sprite>(iconPath);
			return uIImage;
		}

		private Button CreateArrowButton(UIImage arrowImage, Action clickAction)
		{
			// On tvOS no button is created and null is returned. Navigation skips the arrows
			// there.
			if (!Platform.IsTvOs)
			{
				arrowImage.AddComponent<MouseOverPointer>();
				Button button = arrowImage.AddComponent<Button>();
				button.onClick.AddListener(delegate
				{
					clickAction?.Invoke();
				});
				return button;
			}
			return null;
		}

		private void ScrollContentLeft()
		{
			// Moves by one column width (192) without the 24 gap, so repeated clicks drift against
			// the column grid.
			progressScrollView.SetContentOffsetXAnimated(progressScrollView.ContentOffsetX - ColumnWidth);
		}

		private void ScrollContentRight()
		{
			progressScrollView.SetContentOffsetXAnimated(progressScrollView.ContentOffsetX + ColumnWidth);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			Height = 660f;
			opensInLabel.TrimSize();
			titleLabel.TrimSize();
			titleLabel.Left = LeftMargin + 80f;
			// The header drops by the countdown label's height when it is visible, so it stays
			// level with the stage columns that are pushed down below it.
			headerColumn.Top = titleLabel.Bottom + (opensInLabel.Active ? opensInLabel.Height : 0f) + 48f;
			headerColumn.Size = new Vector2(ColumnWidth, ColumnHeight);
			headerColumn.Left = LeftMargin + 40f;
			monthlyPlanLabel.TrimSize(113f);
			monthlyPlanLabel.CenterX = headerColumn.Width / 2f;
			progressLabel.TrimSize();
			progressLabel.CenterY = headerColumn.Height / 2f;
			progressLabel.CenterX = headerColumn.Width / 2f;
			yearlyPlanLabel.TrimSize(113f);
			yearlyPlanLabel.CenterX = headerColumn.Width / 2f;
			yearlyPlanLabel.Bottom = 472f;
			yearlySunBeams.Size = new Vector2(180f, 180f);
			yearlyImage.Size = new Vector2(64f, 64f);
			yearlyImage.Bottom = yearlyPlanLabel.Top - 8f;
			yearlyImage.CenterX = headerColumn.Width / 2f;
			yearlySunBeams.Center = yearlyImage.Center;
			divider.Top = headerColumn.Top;
			divider.Left = headerColumn.Right;
			divider.Size = new Vector2(2f, headerColumn.Height);
			// Centres the monthly label in the space above the progress label. This uses
			// progressLabel.Top, which is only final after the centring above.
			monthlyPlanLabel.CenterY = progressLabel.Top / 2f;
			progressScrollView.Left = divider.Right;
			// When the countdown shows, the scroll view starts opensInLabel.Height − 8 above the
			// header. This leaves room for the label above the columns.
			progressScrollView.Top = headerColumn.Top - ((!opensInLabel.Active) ? 0f : (opensInLabel.Height - 8f));
			progressScrollView.Height = ColumnHeight + (opensInLabel.Active ? opensInLabel.Height : 0f);
			progressScrollView.Width = Width - 2f * LeftMargin - headerColumn.Width - 40f;
			// One 24 gap before each column, plus a trailing gap. For example, 12 stages give
			// 12·24 + 12·192 + 24 = 2616.
			progressScrollView.Content.Width = stages.Count * Space + stages.Count * ColumnWidth + Space;
			progressScrollView.Content.Height = progressScrollView.Height;
			progressBar.Left = 0f;
			// The bar's vertical offset depends on whether the countdown label takes space at the
			// top.
			progressBar.CenterY = progressScrollView.Content.CenterY + ((!opensInLabel.Active) ? (-2f) : (opensInLabel.Height - 6f));
			progressBar.Height = 32f;
			progressBar.Width = progressScrollView.Content.Width;
			arrowRightBackground.Size = new Vector2(104f, progressScrollView.Height);
			arrowRightBackground.Right = progressScrollView.Width;
			arrowRight.Size = new Vector2(64f, 64f);
			arrowRight.Center = arrowRightBackground.Size / 2f;
			arrowLeftBackground.Size = new Vector2(104f, progressScrollView.Height);
			arrowLeftBackground.Left = 0f;
			arrowLeft.Size = new Vector2(64f, 64f);
			arrowLeft.Center = arrowLeftBackground.Size / 2f;
			float previousRight = 0f;
			float lastCompletedCenterX = 0f;
			// The first column starts at 24, and each next one starts 24 past the previous right
			// edge. With 192-wide columns the centres fall at 120, 336, 552, and so on.
			foreach (KeyValuePair<string, LongTermChallengeStageRewardItem> stage in stages)
			{
				stage.Value.Size = new Vector2(ColumnWidth, ColumnHeight);
				// Columns are pushed down by the label height plus 8 when the countdown is
				// visible.
				stage.Value.Top = progressScrollView.Content.Top + (opensInLabel.Active ? (opensInLabel.Height + 8f) : 0f);
				stage.Value.Left = previousRight + Space;
				if (stage.Key == lastCompletedStageId)
				{
					lastCompletedCenterX = stage.Value.CenterX;
				}
				previousRight = stage.Value.Right;
			}
			// When every stage is done, the fill spans the whole bar, past the last column's
			// centre.
			if (challenge.UserCompletedAllStages())
			{
				progressBar.FillView.Width = progressBar.Width;
			}
			else
			{
				// Fills up to the center of the last completed column plus 24. If no stage is
				// completed, lastCompletedCenterX stays 0 and the fill is 24 wide.
				progressBar.FillView.Width = lastCompletedCenterX + 24f;
			}
			if (nextStageToUnlock != null)
			{
				// The countdown sits at the content's top, above the pushed-down columns, centred
				// on the next stage's column.
				opensInLabel.Top = progressScrollView.Content.Top;
				if (stages[nextStageToUnlock.Id] != null)
				{
					opensInLabel.CenterX = stages[nextStageToUnlock.Id].CenterX;
				}
			}
		}

		private void ClearStages()
		{
			foreach (KeyValuePair<string, LongTermChallengeStageRewardItem> stage in stages)
			{
				// Destroy takes effect at the end of the frame, but Clear drops the references
				// immediately.
				UnityEngine.Object.Destroy(stage.Value.gameObject);
			}
			stages.Clear();
		}

		/// <summary>
		/// Registers a monthly and a yearly reward button for each stage, then the two arrow
		/// buttons everywhere except tvOS, where they were never created.
		/// </summary>
		public override void Navigation(UINavigation navigation, NavBox surroundings)
		{
			if (!stages.IsNullOrEmpty())
			{
				List<Node> nodes = new List<Node>();
				stages.Values.ForEach(delegate(LongTermChallengeStageRewardItem stage)
				{
					nodes.Add(navigation.Add(stage.MonthlyRewardView.ButtonComponent).Up().Right()
						.Down()
						.Left());
					nodes.Add(navigation.Add(stage.YearlyRewardView.ButtonComponent).Up().Right()
						.Left());
				});
				if (!Platform.IsTvOs)
				{
					nodes.Add(navigation.Add(arrowRightButton).Up().Down()
						.Left());
					nodes.Add(navigation.Add(arrowLeftButton).Up().Down()
						.Right());
				}
			}
		}
	}
}
