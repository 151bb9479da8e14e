using System;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.LongTermChallenge;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Factories;
using static Sydenor.UI.Common.Formatting.ApiFormatters;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.LongTermChallenge;
using UnityEngine;

namespace Sydenor.UI.LongTermChallenge.Content
{
    /// <summary>
    /// Detail page header for a long-term challenge: a countdown row, then the title, the
    /// description and the attribute rows, laid out top to bottom.
    /// </summary>
    public class LongTermChallengeDetailHeaderView : DetailHeaderView<DetailPageHeaderContainer<LongTermChallengeViewModel>>
    {
        //timer
        private global::PeldaRia.UI.UILabel dateTimeDayValue;
        private global::PeldaRia.UI.UILabel dateTimeDayDesc;
        private global::PeldaRia.UI.UILabel dateTimeHourValue;
        private global::PeldaRia.UI.UILabel dateTimeHourDesc;
        private global::PeldaRia.UI.UILabel dateTimeMinuteValue;
        private global::PeldaRia.UI.UILabel dateTimeMinuteDesc;
        private global::PeldaRia.UI.UILabel endsInLabel;

        protected override void Initialize()
        {
            base.Initialize();

            // Timer
            dateTimeDayValue = LabelFactory.Design3.Create(MainBox, "dateTimeDayValue", LabelStyles.Text32Bold, Colors.Design3.Text.Default);
            dateTimeDayDesc = LabelFactory.Design3.Create(MainBox, "dateTimeDayDesc", LabelStyles.Text16, Colors.Design3.Text.Muted, I18n.Get("LongTermChallengeDays"));
            dateTimeHourValue = LabelFactory.Design3.Create(MainBox, "dateTimeHourValue", LabelStyles.Text32Bold, Colors.Design3.Text.Default);
            dateTimeHourDesc = LabelFactory.Design3.Create(MainBox, "dateTimeHourDesc", LabelStyles.Text16, Colors.Design3.Text.Muted, I18n.Get("LongTermChallengeHours"));
            dateTimeMinuteValue = LabelFactory.Design3.Create(MainBox, "dateTimeMinuteValue", LabelStyles.Text32Bold, Colors.Design3.Text.Default);
            dateTimeMinuteDesc = LabelFactory.Design3.Create(MainBox, "dateTimeMinuteDesc", LabelStyles.Text16, Colors.Design3.Text.Muted, I18n.Get("LongTermChallengeMinutes"));
            endsInLabel = LabelFactory.Design3.Create(MainBox, "endsInLabel", LabelStyles.Text24ExtraBold, Colors.Design3.Text.Default, I18n.Get("LongTermChallengeEndsIn"));

            // Placeholders stay on screen until Populate writes a non-negative remaining time.
            dateTimeDayValue.Text = "00";
            dateTimeHourValue.Text = "00";
            dateTimeMinuteValue.Text = "00";

            subtitleWidget.Action = ShowExplanation;
            // Keeps the description tappable so the explanation screen can always be opened.
            subtitleWidget.ForceButtonActive = true;
        }

        protected override float LayoutMainBoxComponents()
        {
            float top = 0;

            LayoutTopContent(ref top);
            
            // Sizes must be trimmed to their text before any of the positions below read Width,
            // Height, Right or Bottom.
            endsInLabel.TrimSize();
            dateTimeDayDesc.TrimSize();
            dateTimeDayValue.TrimSize();
            dateTimeHourDesc.TrimSize();
            dateTimeHourValue.TrimSize();
            dateTimeMinuteDesc.TrimSize();
            dateTimeMinuteValue.TrimSize();
            
            const float innerPadding = 35;
            top += 24;
            endsInLabel.Left = 0;
            // Centres the label vertically against the value and description stack. A value 40
            // high, a description 20 high and a label 30 high put it 15 below top.
            endsInLabel.Top = top + (dateTimeDayValue.Height+dateTimeDayDesc.Height-endsInLabel.Height)/2;
            dateTimeDayValue.Top = top;
            dateTimeDayValue.Left = endsInLabel.Right + innerPadding;
            dateTimeDayDesc.CenterX = dateTimeDayValue.CenterX;
            dateTimeDayDesc.Top = dateTimeDayValue.Bottom;
            dateTimeHourValue.Top = top;
            dateTimeHourValue.Left = dateTimeDayValue.Right + innerPadding;
            dateTimeHourDesc.CenterX = dateTimeHourValue.CenterX;
            dateTimeHourDesc.Top = dateTimeHourValue.Bottom;
            dateTimeMinuteValue.Top = top;
            dateTimeMinuteValue.Left = dateTimeHourDesc.Right + innerPadding;
            dateTimeMinuteDesc.CenterX = dateTimeMinuteValue.CenterX;
            dateTimeMinuteDesc.Top = dateTimeMinuteValue.Bottom;          

            // All description labels share one style, so the hour description's bottom stands for
            // the bottom of the whole countdown row.
            top = dateTimeHourDesc.Bottom + 24;

            LayoutTitle(ref top);
            LayoutSubtitle(ref top);
            LayoutAttributes(ref top);
        
            return top;
        }

        protected override void Populate()
        {
            LongTermChallengeData data = ContentContainer.Data.Data;

            SetTitle(data.Title);
            SetSubtitle(data.Description);

            ClearTags();
            // The joined tag and the done tag never appear together. Completing every stage
            // replaces joined with done.
            if (data.UserData.HasJoined && !data.UserCompletedAllStages())
                AddJoinedTag();

            if (data.UserCompletedAllStages())
                AddDoneTag();

            ClearAttributes();
            LongTermChallengeFormatter formatter = new LongTermChallengeFormatter(data);
            AddAttribute(formatter.JoinedRiders, true);
            AddAttribute(formatter.Progress, true);

            //dateTime
            TimeSpan timer = data.EndDate - DateTime.UtcNow;
            // A challenge that has already ended leaves the labels as they were, so they keep "00"
            // or the last values written.
            if (timer >= TimeSpan.Zero)
            {
                // These are the parts of the TimeSpan, not totals. Hours stays in 0 to 23 and
                // Minutes in 0 to 59, so 2 days, 3 hours and 15 minutes left shows "2", "3", "15".
                dateTimeDayValue.Text = timer.Days.ToString();
                dateTimeHourValue.Text = timer.Hours.ToString();
                dateTimeMinuteValue.Text = timer.Minutes.ToString();
            }

            // New texts change the label widths, so the header has to be laid out again before it
            // is shown.
            NeedsLayoutChildren = true;
            NeedsNavigationUpdate?.Invoke();
        }

        private void ShowExplanation()
        {
            LongTermChallengeData data = ContentContainer.Data.Data;

            LongTermChallengeExplanationScreen screen = UitkScreensManager.Instance.InstantiateScreen<LongTermChallengeExplanationScreen>();
            screen.Set(data.Title, data.Description, data.GetMainReward());

            Screens.Push(screen);
        }
    }
}
