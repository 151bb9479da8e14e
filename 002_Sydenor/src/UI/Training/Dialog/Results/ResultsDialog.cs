/*
 * Results dialog showing a heading, a vertical list of top result rows, a "my result" heading and
 * a separate row for the current user. SetResults reuses rows by index, creates missing ones under
 * a VerticalLayoutGroup and destroys extras from the end. Every gap is measured against
 * results[0]. SetPreferredSize derives the list height from the row count, and LayoutChildren
 * stacks the parts below the base dialog's trainingTimeLabel.
 */
using Sydenor.Backend.Translation;
using System.Collections.Generic;
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Dialog.Results
{
    public class ResultsDialog : CoolDownDialog
    {
        /// <summary>
        /// Vertical gap between rows, also counted once per row in the list height.
        /// </summary>
        private const float ResultSpacing = 2.0f;
        private const float LabelTableSpacing = 16f;
        private const float CloseButtonHeight = 32f;

        private UILabel topResultLabel;
        private UILabel myResultLabel;
        private UIRect resultsView;
        private ResultView userResultView;

        private readonly List<ResultView> resultViews = new List<ResultView>();
        public ResultsDialogController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<ResultsDialogController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            resultsView = UIRect.Create<UIRect>(transform, "resultsView");
            resultsView.Width = DefaultWidth;
            // The layout group stacks rows; the list height itself is set in SetPreferredSize.
            var resultsLayout = resultsView.AddComponent<VerticalLayoutGroup>();
            resultsLayout.spacing = ResultSpacing;

            topResultLabel =
                LabelFactory.Design3.Create(
                    transform,
                    "myResultLabel",
                    HeadingStyle,
                    Colors.Design3.Text.Muted,
                    I18n.Training.Get("resultsResultsDialogTitleLabel")
                );

            myResultLabel =
                LabelFactory.Design3.Create(
                    transform,
                    "myResultLabel",
                    HeadingStyle,
                    Colors.Design3.Text.Muted,
                    I18n.Training.Get("resultsResultsDialogMyResultLabel")
                );

            userResultView = UIRect.Create<ResultView>(transform, "userResultView");
            // Clips anything that extends past the dialog's bounds.
            MaskChildren = true;
        }

        public override void SetPreferredSize()
        {
            base.SetPreferredSize();
            // Keeps the dialog at least 960 wide.
            Width = Mathf.Max(Width, 960f);
            // Each row counts 64 + 2: five rows give 330, including one trailing spacing.
            resultsView.Height = resultsView.transform.childCount * (ResultView.DefaultHeight + ResultSpacing);
            // Adds to the height the base computed: both headings, the list, the user row, two
            // vertical spacings and the 32-high close button.
            Height += topResultLabel.Height + resultsView.Height + myResultLabel.Height + userResultView.Height + VerticalSpacing * 2f + CloseButtonHeight;
        }

        /// <summary>
        /// results must hold at least one entry: results[0] is read for the user row even when the
        /// loop does not run.
        /// </summary>
        public void SetResults(List<UserSplitResultData> results, UserSplitResultData userResult, Color userColor)
        {
            for (int i = 0; i < results.Count; ++i)
            {
                UpdateResultView(results, userResult, userColor, i);
            }

            // Removes rows left over from a longer previous list.
            DestroyUnusedViews(results.Count);

            userResultView.Set(
                Colors.Design3.Background.Inset,
                userResult.Position,
                userColor,
                userResult.UserAvatarUrl,
                userResult.NameLong,
                userResult.Time.TotalSeconds,
                userResult.Time.TotalSeconds - results[0].Time.TotalSeconds
            );

            NeedsLayoutChildren = true;
        }

        private void UpdateResultView(IReadOnlyList<UserSplitResultData> results, UserSplitResultData userResult, Color userColor, int index)
        {
            var rView = GetResultsView(index);
            var result = results[index];
            
            // The row that matches userResult under == gets the inset background and the user's
            // own color.
            bool isUserResult = result == userResult;
            
            var backgroundColor = result == userResult
                ? Colors.Design3.Background.Inset
                : Colors.Design3.Background.Default;
            
            var riderColor = isUserResult
                ? userColor
                : Colors.RiderColors[index % Colors.RiderColors.Length];
            var timeSeconds = result.Time.TotalSeconds;
            // Gap to the first entry: 125 s against a leader's 118 s gives 7 s.
            var timeDiff = timeSeconds - results[0].Time.TotalSeconds;

            rView.Set(
                backgroundColor,
                index + 1,
                riderColor,
                result.UserAvatarUrl,
                result.NameLong,
                timeSeconds,
                timeDiff
            );
        }

        private ResultView GetResultsView(int index)
        {
            if (index < resultViews.Count)
            {
                return resultViews[index];
            }

            // Parented under resultsView so the VerticalLayoutGroup positions it.
            var resultView = UIRect.Create<ResultView>(resultsView.transform);
            resultViews.Add(resultView);
            return resultView;
        }

        private void DestroyUnusedViews(int usedCount)
        {
            // Destroys from the end so the indices of the remaining rows stay valid.
            while (resultViews.Count > usedCount)
            {
                var lastIndex = resultViews.Count - 1;
                
                Destroy(resultViews[lastIndex].gameObject);
                resultViews.RemoveAt(lastIndex);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            topResultLabel.TrimWidth();
            topResultLabel.Left = Insets.left;
            // Stacking starts below the base dialog's trainingTimeLabel.
            topResultLabel.Top = trainingTimeLabel.Bottom + VerticalSpacing;

            resultsView.Width = Width - Insets.leftRight;
            resultsView.Left = Insets.left;
            // Each table sits 16 below its heading, while each heading sits VerticalSpacing below
            // what comes before it.
            resultsView.Top = topResultLabel.Bottom + LabelTableSpacing;

            myResultLabel.TrimWidth();
            myResultLabel.Left = Insets.left;
            myResultLabel.Top = resultsView.Bottom + VerticalSpacing;

            userResultView.Width = Width - Insets.leftRight;
            userResultView.Left = Insets.left;
            userResultView.Top = myResultLabel.Bottom + LabelTableSpacing;
        }
    }
}
