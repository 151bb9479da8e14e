/*
 * Asks the user whether to join a challenge linked to the workout or route they are about to
 * start. It shows the challenge logo, title, task progress and experience above a large tile for
 * that content. Initialize builds the buttons and child views. SetWorkout or SetRoute then fills
 * them in, stores the two callbacks and flags a relayout so LayoutChildren places the filled
 * labels. Each exit (join, skip or the skip countdown running out) sends an A/B-testing analytics
 * event tagged with the group read in Awake, hides the dialog and runs the skip callback.
 */
using Consts = Sydenor.UI.Common.Consts;
using System;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Route.Content.Container;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.SwimLane;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Workout.Common;
using PeldaRia.Analytics;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Challenge.Dialogs
{
    public class ChallengeJoinQuestionDialog : Design3Dialog
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// One value sets both the square logo and the info strip's height, so the logo fills the
        /// strip from top to bottom.
        /// </summary>
        private const float ChallengeBadgeSize = 94;

        /// <summary>
        /// Read from remote config in Awake and attached to every join, skip and timeout analytics
        /// event.
        /// </summary>
        private string abTestingGroup;
        
        private TileContainerView tileContainer = default!;
        private UIRect challengeInfoRect = default!;
        private UICachedImageView challengeLogo = default!;
        private UILabel challengeTaskLabel = default!;
        private UILabel challengeTitleLabel = default!;
        private SimpleButton skipButton = default!;
        private SimpleButton joinButton = default!;
        /// <summary>
        /// Its custom action is SkipCountdownButtonAction, not SkipButtonAction, so a timed-out
        /// skip is reported apart from a clicked one.
        /// </summary>
        private SimpleButtonCountDown skipCountDown;
        /// <summary>
        /// Set by SetWorkout or SetRoute. The join action runs only on join. The skip action runs
        /// after the dialog hides on every exit, so callers pass their continuation here.
        /// </summary>
        private Action joinAction = default!;
        private Action skipAction = default!;
        private ExperienceView experienceView = default!;
        
        private IAnalyticEventManager analyticEventManager = default!;

        /// <summary>
        /// The tile is made non-selectable, so it only displays the workout. The task label
        /// receives 1 and the segment count; with 4 segments the translated format gets 1 and 4.
        /// The join button gets workout-specific text in place of the ride text set in Initialize.
        /// </summary>
        public void SetWorkout(ChallengeItem challenge, WorkoutDetailViewModel workout, Action joinAction, Action skipAction)
        {
            tileContainer.Set(new WorkoutTileContainer(null, new WorkoutTileViewModel(workout)));
            tileContainer.SetSelectable(false);

            this.joinAction = joinAction;
            this.skipAction = skipAction;

            challengeLogo.Url = challenge.LogoUrl;
            challengeTitleLabel.Text = challenge.Title;
            challengeTaskLabel.Text = string.Format(I18n.Dashboard.Get("joinChallengeDialogTaskXofY"), 1, challenge.ChallengeSegments.Count);
            // A zero experience hides the view, but the value is still set on it.
            experienceView.Hidden = challenge.Experience == 0;
            experienceView.Set(challenge.Experience);
            joinButton.Text = I18n.Workout.Get("joinChallengeAndWorkoutButton");

            // New label texts change their sizes, so the children must be laid out again.
            NeedsLayoutChildren = true;
        }
        
        /// <summary>
        /// Matches SetWorkout but shows a route tile. The join button keeps the ride text set in
        /// Initialize.
        /// </summary>
        public void SetRoute(ChallengeItem challenge, RouteOverview route, Action joinAction, Action skipAction)
        {
            tileContainer.Set(new RouteTileContainer(null, new RouteTileViewModel(route)));
            tileContainer.SetSelectable(false);
            this.joinAction = joinAction;
            this.skipAction = skipAction;
            
            challengeLogo.Url = challenge.LogoUrl;
            challengeTitleLabel.Text = challenge.Title;
            challengeTaskLabel.Text = string.Format(I18n.Dashboard.Get("joinChallengeDialogTaskXofY"), 1, challenge.ChallengeSegments.Count);
            experienceView.Hidden = challenge.Experience == 0;
            experienceView.Set(challenge.Experience);
            
            NeedsLayoutChildren = true;
        }
        
        protected override void Awake()
        {
            analyticEventManager = Caliburn.Micro.IoC.Get<IAnalyticEventManager>();
            // Falls back to the empty default when the remote config has no AB_GROUP_ID key.
            abTestingGroup = Unity.Services.RemoteConfig.RemoteConfigService.Instance.appConfig.GetString("AB_GROUP_ID", "");
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            SetTitle(I18n.Dashboard.Get("joinChallengeDialogTitle"));
            skipButton = AddButton(I18n.Dashboard.Get("skipButton"), DialogActionStyle.Cancel, SkipButtonAction);
            skipCountDown = skipButton.CountDown();
            // The countdown's custom action sends the timeout event, and the timed click is armed
            // for 10 seconds.
            skipCountDown.CustomAction = SkipCountdownButtonAction;
            skipCountDown.SetTimedClick(TimeSpan.FromSeconds(10));
            joinButton = AddButton(I18n.Dashboard.Get("joinChallengeAndRideButton"), DialogActionStyle.Default, JoinButtonAction);

            tileContainer = UIRect.Create<TileContainerView>(transform, "tileContainer");
            tileContainer.Margin = 0;
            tileContainer.Size = Consts.Measures.Tiles.LargeTileSize;

            challengeInfoRect = UIRect.Create<UIRect>(transform, "challengeInfoRect");
            challengeInfoRect.Height = ChallengeBadgeSize;
            challengeLogo = UIRect.Create<UICachedImageView>(challengeInfoRect.transform);
            challengeLogo.Size = new Vector2(ChallengeBadgeSize, ChallengeBadgeSize);
            challengeTaskLabel = LabelFactory.Design3.Create(challengeInfoRect.transform, "challengeTaskLabel", LabelStyles.Text16Bold, Consts.Colors.Design3.Text.Default);
            challengeTitleLabel = LabelFactory.Design3.Create(challengeInfoRect.transform, "challengeTitleLabel", LabelStyles.Text24ExtraBold, Consts.Colors.Design3.Text.Default);
            experienceView = UIRect.Create<ExperienceView>(challengeInfoRect.transform, "experienceView");
            experienceView.ShowSign = true;
            experienceView.SetStyle(PointsViewBase.StyleType.Medium);
            
            // Sends the view analytics event without awaiting it, so the dialog's setup does not
            // wait on the network.
            this.GetAnalytics().GetViewTypeAnalyticEvent("ChallengeJoinQuestionDialogView").SendAsync().AsyncCall();
            joinButton.GetAnalytics().Init("ChallengeJoinQuestion_Join", "ChallengeJoinQuestionDialog_MainButton");
            skipButton.GetAnalytics().Init("ChallengeJoinQuestion_Skip", "ChallengeJoinQuestionDialog_RightButton");
        }

        public override void SetPreferredSize()
        {
            base.SetPreferredSize();

            // Adds the tile, the info strip and two spacings: one below the title and one between
            // the strip and the tile, as in LayoutChildren. For a 300 tile, a 94 strip and a
            // spacing of 16, the height grows by 426.
            Height += tileContainer.Height + challengeInfoRect.Height + VerticalSpacing * 2;
            // Widens the dialog only when the tile plus the horizontal insets would not fit in the
            // base width.
            Width = Mathf.Max(Width, tileContainer.Width + Insets.leftRight);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The strip spans the inner width and sits one spacing below the title.
            challengeInfoRect.Width = Width - Insets.leftRight;
            challengeInfoRect.Top = titleLabel.Bottom + VerticalSpacing;
            challengeInfoRect.Left = Insets.left;
            challengeLogo.Position = Vector2.zero;
            
            // Task, title and experience stack 16 to the right of the logo, starting 6 from the
            // top with 8 between each. Each is trimmed first so its Bottom reflects its text.
            challengeTaskLabel.TrimSize();
            challengeTaskLabel.Top = 6;
            challengeTaskLabel.Left = challengeLogo.Right + 16;
            
            challengeTitleLabel.TrimSize();
            challengeTitleLabel.Top = challengeTaskLabel.Bottom + 8;
            challengeTitleLabel.Left = challengeLogo.Right + 16;
            
            experienceView.TrimSize();
            experienceView.Top = challengeTitleLabel.Bottom + 8;
            experienceView.Left = challengeLogo.Right + 16;

            // The tile sits one spacing below the strip and is centered on the dialog's width.
            tileContainer.Top = challengeInfoRect.Bottom + VerticalSpacing;
            tileContainer.CenterX = Width / 2f;
        }

        private void JoinButtonAction()
        {
            // Failures from the analytics call or the join action are logged as a warning and
            // swallowed, so the dialog still hides and the skip callback still runs.
            try
            {
                analyticEventManager.SendAbTestingAnalyticsAsync("join_challenge", abTestingGroup, "join_challenge_dialog_join_clicked").AsyncCall();
                joinAction?.Invoke();
            }
            catch(Exception ex)
            {
                Log.Warn(ex, "Yes action failed");
            }
            
            this.HideDialog();
            // The skip callback also follows a join, because callers pass their continuation, such
            // as starting the workout, as this callback.
            skipAction?.Invoke();
        }

        private void SkipButtonAction()
        {
            analyticEventManager.SendAbTestingAnalyticsAsync("join_challenge", abTestingGroup, "join_challenge_dialog_skip_clicked").AsyncCall();
            this.HideDialog();
            skipAction?.Invoke();
        }
        
        private void SkipCountdownButtonAction()
        {
            analyticEventManager.SendAbTestingAnalyticsAsync("join_challenge", abTestingGroup, "join_challenge_dialog_skip_timeouted").AsyncCall();
            this.HideDialog();
            skipAction?.Invoke();
        }

    }
}
