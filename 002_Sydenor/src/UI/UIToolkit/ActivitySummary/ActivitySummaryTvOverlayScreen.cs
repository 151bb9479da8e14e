/*
 * Shows an overlay over the activity summary with Continue and Analyze buttons. Each button closes
 * the overlay and then runs its callback, so CloseSummaryAction and AnalyzeSummaryAction must both
 * be assigned before a click. Continue also reports whether Analyze was used during this overlay's
 * life.
 */
using System;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.ActivitySummary
{
    public class ActivitySummaryTvOverlayScreen : UitkScreen, IScaling<DashboardScaling>
    {
        private Button continueButton;
        private Button analyzeButton;

        public override string AnalyticName => "activity-summary/tv-overlay";
        public System.Action CloseSummaryAction { get; set; }
        public System.Action AnalyzeSummaryAction { get; set; }

        /// <summary>
        /// Set by Analyze and never cleared, so a later Continue reports "summary-analyzed/True".
        /// </summary>
        private bool analyzed;
        
        protected override void Awake()
        {
            base.Awake();
            IsOverlayScreen = true;
        }

        protected override void LoadViews()
        {
            base.LoadViews();
            continueButton = root.AssertQ<Button>("ContinueButton");
            analyzeButton = root.AssertQ<Button>("AnalyzeButton");
            continueButton.Clicked(Continue);
            analyzeButton.Clicked(Analyze);
        }

        /// <summary>
        /// Closes the overlay before invoking the callback, so any screen the callback opens does
        /// not sit under the overlay.
        /// </summary>
        private void Analyze()
        {
            analyzed = true;
            Close();
            AnalyzeSummaryAction();
        }

        private void Continue()
        {
            // NOTE: This is a bit hacky, but it allows us to not handle `analyzed` in the outer controller for simple analytics
            (AnalyticName + "/close").Fire($"summary-analyzed/{analyzed}");
            Close();
            CloseSummaryAction();
        }
        
        /// <summary>
        /// Continue gets default focus, and left and right navigation moves between the two
        /// buttons.
        /// </summary>
        protected override void SetUpNavigation(UitkNavigation navigation)
        {
            navigation.Default = continueButton;
            continueButton.Navigation(navigation).Right(analyzeButton);
            analyzeButton.Navigation(navigation).Left(continueButton);
        }

        /// <summary>
        /// Escape moves focus back to Continue instead of closing the overlay.
        /// </summary>
        public override void OnEscape()
        {
            Focus(continueButton);
        }
    }
}
