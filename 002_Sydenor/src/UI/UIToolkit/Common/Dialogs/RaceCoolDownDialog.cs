/*
 * Shows a transparent overlay after a race with a cooldown timer, the top five split results, the
 * local user's own result row, gear-shift buttons and a finish button. The constructor clones the
 * dialog asset and wires the buttons to the given callbacks. It keeps the first "Result" element
 * as a row template and schedules SparseUpdate every second. SetResults rebuilds the rows as
 * RaceCoolDownDialogResultEntry objects, and each row measures its gap from the first result. Both
 * the finish button and escape close the dialog before running the finish callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using NLog;
using Sydenor.Backend.Training.Route;
using Sydenor.UI.Device.Cycling;
using Sydenor.UI.Common.ScreenSystem;
using static Sydenor.UI.Common.ScreenSystem.Screens;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Logging;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;
using Image = UnityEngine.UIElements.Image;

namespace Sydenor.UI.UIToolkit.Common.Dialogs
{
    public class RaceCoolDownDialog : UitkDialog, IDialogWithShifting
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private readonly Label coolDownTimeLabel;
        private readonly VisualElement resultsList;
        private readonly VisualElement myResultBox;
        private readonly VisualElement shiftingButtonsContainer;

        private readonly Action leaveAction;

        private readonly CooldownTraining cooldownTraining;
        private readonly VisualTreeAsset template;

        public bool ShiftingButtonsEnabled { get; set; }

        public override VisualElement Root { get; }
        /// <summary>
        /// The clear overlay and flex-start alignment leave the ride visible behind the dialog.
        /// </summary>
        public override PlacementStyle Style => new PlacementStyle { OverlayColor = Color.clear, Alignment = Justify.FlexStart };
        
        public RaceCoolDownDialog(CooldownTraining cooldown, Action finish, Action shiftGearPlus = null, Action shiftGearMinus = null)
        {
            var asset = UitkScreensManager.Instance.GetDialogAsset<RaceCoolDownDialog>();
            var root = asset.CloneTree();
            Root = root;

            coolDownTimeLabel = root.AssertQ("CoolDownBox").AssertQ<Label>("Value");
            var finishButton = root.AssertQ<Button>("FinishButton");
            shiftingButtonsContainer = Root.AssertQ("ShiftingButtons");
            var shiftMinus = shiftingButtonsContainer.AssertQ<Button>("ShiftMinus");
            var shiftPlus = shiftingButtonsContainer.AssertQ<Button>("ShiftPlus");
            // The null-conditional calls mean a missing shift callback turns that button into a
            // no-op.
            shiftMinus.Clicked(() => shiftGearMinus?.Invoke());
            shiftPlus.Clicked(() => shiftGearPlus?.Invoke());
            resultsList = root.AssertQ("ResultsList");
            myResultBox = root.AssertQ("MyResultBox");

            // The label shows zero until the first SparseUpdate writes the training's time.
            coolDownTimeLabel.text = TimeFormatter.Format(0, TimeFormat.Style1);
            finishButton.Clicked(() =>
            {
                CloseAnd(finish);
            });

            leaveAction = finish;

            this.cooldownTraining = cooldown;

            // This repeats every 1000 ms, so the timer and the shifting-button visibility refresh
            // once a second.
            root.schedule.Execute(SparseUpdate).Every(1000);

            // The row template must be read before the list is cleared, otherwise the "Result"
            // element would no longer be found.
            var item = resultsList.AssertQ("Result");
            template = item.GetTemplate();

            resultsList.Clear();
        }


        /// <summary>
        /// Returns false without changing the UI if the list element is missing, the results are
        /// null or empty, or userResult is null. A null first entry returns false too, but only
        /// after both containers were cleared.
        /// </summary>
        public bool SetResults(List<UserSplitResultContractData> splitResults, UserSplitResultContractData userResult)
        {
            if (resultsList == null)
            {
                return false;
            }

            if (splitResults == null || splitResults.Count == 0)
            {
                return false;
            }

            if (userResult == null)
            {
                return false;
            }

            resultsList?.Clear();
            myResultBox?.Clear();

            // The list is treated as ordered with the winner first. The winner's time is the
            // baseline for every gap.
            var winner = splitResults[0];
            if (winner == null)
            {
                return false;
            }

            var winnerTime = winner.Time;

            // At most five rows are shown. Null entries are skipped and not replaced, so fewer
            // rows may appear. A row is highlighted when its FirebaseUid equals the user's.
            foreach (var result in splitResults.Take(5))
            {
                if (result == null)
                {
                    continue;
                }

                resultsList?.Add(new RaceCoolDownDialogResultEntry(template.CloneTree(), result, result.FirebaseUid == userResult.FirebaseUid, winnerTime).Root);
            }

            // The user's row is always added to its own box, even when the user is also in the top
            // five.
            myResultBox?.Add(new RaceCoolDownDialogResultEntry(template.CloneTree(), userResult, true, winnerTime).Root);

            return true;
        }


        public override void OnEscape()
        {
            CloseAnd(leaveAction);
        }

        private void SparseUpdate()
        {
            if (cooldownTraining == null)
                return;

            coolDownTimeLabel.text = TimeFormatter.Format(cooldownTraining.Time, TimeFormat.Style1);



            // Changes to ShiftingButtonsEnabled take effect on the next tick, within about a
            // second.
            shiftingButtonsContainer.SetDisplay(ShiftingButtonsEnabled);
        }

        /// <summary>
        /// The dialog is closed before the callback runs, so the callback sees it already closed.
        /// </summary>
        private void CloseAnd(Action action)
        {
            Close();
            action?.Invoke();
        }
    }

    /// <summary>
    /// Fills one cloned result row: background class, rank, avatar, name, time and gap to the
    /// winner.
    /// </summary>
    public class RaceCoolDownDialogResultEntry: UitkTemplateScript
    {
        public RaceCoolDownDialogResultEntry(VisualElement root, UserSplitResultContractData result, bool isCurrentUser, TimeSpan winnerTime) : base(root)
        {
            var background = root.AssertQ("Background");
            var profileImageEl = root.AssertQ<RemoteImage>("ProfileImage");
            var nameLabel = root.AssertQ<Label>("NameLabel");
            var timeLabel = root.AssertQ<Label>("TimeLabel");
            var gapLabel = root.AssertQ<Label>("GapLabel");
            var rankLabel = root.AssertQ<Label>("RankLabel");

            background.EnableInClassList("background-inset", isCurrentUser);
            background.EnableInClassList("background-subtle", !isCurrentUser);

            var pos = result.Position;
            // A positive Position gives "3."; zero or a negative value gives its absolute value
            // with "+". For example, -10 gives "10+" and 0 gives "0+".
            rankLabel.text = pos > 0 ? $"{pos}." : $"{Mathf.Abs(pos)}+";
            profileImageEl.Url = result.UserAvatarUrl;
            nameLabel.text = result.NameLong;

            timeLabel.text = TimeFormatter.Format(result.Time.TotalSeconds, TimeFormat.Style5);

            // Exact equality: any row tied with the winner hides its gap. A 605 s result against a
            // 600 s winner shows "+" followed by 5 seconds in Style5.
            var isWinner = result.Time == winnerTime;
            gapLabel.SetDisplay(!isWinner);
            if (isWinner == false)
                gapLabel.text = $"+{TimeFormatter.Format((result.Time - winnerTime).TotalSeconds, TimeFormat.Style5)}";
        }
    }
}
