/*
 * Decides which challenge prompts to show before a ride on a route starts, then dispatches the
 * start command. StartTraining waits for CheckAndJoinChallenge, which tries three cases in order
 * and stops at the first that applies: a long-term challenge stage for this route, an unsigned
 * running monthly distance-and-elevation challenge whose prompt is not muted, and any other
 * unsigned running challenge that contains the route. Joining one of the regular challenges can be
 * followed by a prompt to reset a non-default reality level. Init must run first, because it
 * resolves the managers from IoC and stores the route data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PeldaRia.Utils;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.LongTermChallenge;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Detail;
using UnityEngine;
using Caliburn.Micro;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Route.Content.ControlComponents {
public class TrainingStartControlComponent {
    private const string RealityLevelIcon = "Images/Icons/icon-mountain";

    private RouteButtonsViewModel data;
    private IChallengeManager challengeManager;
    private LongTermChallengeManager longTermChallengeManager;
    /// <summary>
    /// Passed into the ride settings only; it does not change which prompts appear.
    /// </summary>
    private bool openedFromLongTermChallenge;
    private IUserSettingsManager userSettingsManager;

    public void Init(RouteButtonsViewModel data, bool isOpenedFromLongTermChallenge = false) {
        // Each dependency fails fast with an exception when IoC returns null.
        challengeManager = IoC.Get<IChallengeManager>() ?? throw new Exception("IChallengeManager not provided by IoC!");
        userSettingsManager = IoC.Get<IUserSettingsManager>() ?? throw new Exception("IUserSettingsManager not provided by IoC!");
        longTermChallengeManager = IoC.Get<LongTermChallengeManager>() ?? throw new Exception("LongTermChallengeManager not provided by IoC!");
        this.data = data;
        openedFromLongTermChallenge = isOpenedFromLongTermChallenge;
    }

    public async Task StartTraining() {
        // Without Init, data stays null and no training starts.
        if (data == null) {
            return;
        }
        
        var settings = TrainingPrepareSettingsData.CreateRide(data.Id, false, openedFromLongTermChallenge, false);

        // The ride starts only when the check returns true, and only the long-term dialog's join
        // choice returns false.
        if (await CheckAndJoinChallenge()) {
            UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(settings));
        }
    }
    
    private async Task<bool> CheckAndJoinChallenge() {
        var challengeData = await longTermChallengeManager.GetChallengeDataAsync();
        // The route counts as a long-term stage when any stage's TaskId equals the route id.
        var currentStage = challengeData?.Stages?.FirstOrDefault(s => s.TaskId == data.Id);
        var hasJoined = challengeData?.UserData?.HasJoined == true;

        // The dialog appears when the route is a stage and the user either has not joined or is on
        // another stage. Choosing JoinChallenge opens the long-term challenge page instead of
        // riding, while any other result rides. When this case does not apply, the code falls
        // through to the regular challenges.
        if (currentStage != null && (!hasJoined || challengeData.GetCurrentStage() != currentStage)) {
            var dialog = new LongTermChallengeDialog(challengeData, hasJoined);
            Screens.ShowUitkDialog(dialog, true);
            var dialogResult = await dialog.Lifetime.Task;
            if (dialogResult is LongTermChallengeDialog.Result takeMeToDashboardResult && takeMeToDashboardResult == LongTermChallengeDialog.Result.JoinChallenge) {
                Screens.NavigateTo(AddressRegistry.DetailAddress.LongTermChallenge.Page);
                return false;
            } 
            return true;
        }

        var challengesFilter = ChallengesQueryFilter.CreateOnlyRunningChallengesFilter();
        // Only challenges the user has not signed up for, with the soonest end date first.
        challengesFilter.IsSigned = false;
        challengesFilter.OrderByType = OrderType.EndDateTime;
        challengesFilter.OrderDirection = OrderDirection.Asc;

        var challenges = await challengeManager.GetChallengesAsync(challengesFilter);
        var monthlyChallenges = challenges.Where(IsMonthlyChallenge);
        var shortestMonthlyChallenge = PickShortestMonthlyChallenge(monthlyChallenges);

        var mutedUntil = userSettingsManager.GetRemoteSettings().DistanceChallengePromptMutedUntil;
        // The mute date is saved before the dialog opens, so dismissing the dialog still mutes the
        // prompt. For example, muting until a challenge's DateTo hides the prompt until UtcNow
        // passes that date.
        if (shortestMonthlyChallenge != null && DateTime.UtcNow > mutedUntil) {
            userSettingsManager.SaveRemoteSettings(x => {
                x.DistanceChallengePromptMutedUntil = shortestMonthlyChallenge.DateTo;
            });

            var overrideTrainingDialog = new OngoingChallengeDialog(shortestMonthlyChallenge, true);
            Screens.ShowUitkDialog(overrideTrainingDialog, true);
            var userResult = await overrideTrainingDialog.Lifetime.Task;
            if (userResult is OngoingChallengeDialog.Result okMonthlyChallenge && okMonthlyChallenge == OngoingChallengeDialog.Result.JoinChallenge) {
                await challengeManager.RegisterToChallengeAsync(shortestMonthlyChallenge.Id);
                if (!userSettingsManager.GetRemoteSettings().HasDefaultRealityLevel())
                    await ShowRealityLevelModifiedDialog();
            }
            
            // Returns true whatever the user chose, and skips the other-challenge check.
            return true;
        }

        // Because of the ascending end-date order, the first match is the challenge that ends
        // soonest.
        var otherChallenge = challenges.FirstOrDefault(c => c.ChallengeSegments.Any(r => r.RouteId == data.Id));
        if (otherChallenge != null) {
            var signChallengeDialog = new OngoingChallengeDialog(otherChallenge, false);
            Screens.ShowUitkDialog(signChallengeDialog, true);
            var userResult = await signChallengeDialog.Lifetime.Task;
            if (userResult is OngoingChallengeDialog.Result okOtherChallenge && okOtherChallenge == OngoingChallengeDialog.Result.JoinChallenge) {
                await challengeManager.RegisterToChallengeAsync(otherChallenge.Id);
                if (!userSettingsManager.GetRemoteSettings().HasDefaultRealityLevel())
                    await ShowRealityLevelModifiedDialog();
            }
        }

        return true;
    }

    private static bool IsMonthlyChallenge(ChallengeItem challenge) {
        // The duration is rounded to whole days: 30.6 days becomes 31 and passes, while 31.6
        // becomes 32 and fails.
        var days = Mathf.RoundToInt((float)challenge.Duration.TotalDays);
        if (days < 28 || days > 31) return false;

        var segments = challenge.ChallengeSegments;
        // Exactly two progressable segments are required, and together they must be a km distance
        // and an m attribute.
        if (segments.Count != 2 || segments.Any(x => !x.IsProgressable())) return false;

        var hasDistance = segments.Any(x => x.SegmentType == ChallengeSegmentType.Distance && x.Unit == "km");
        var hasElevation = segments.Any(x => x.SegmentType == ChallengeSegmentType.Attribute && x.Unit == "m");

        return hasDistance && hasElevation;
    }
    
    private static ChallengeItem PickShortestMonthlyChallenge(IEnumerable<ChallengeItem> monthlyChallenges) {
        // Picks the challenge with the smallest distance target; a challenge with no distance
        // segment ranks last. An empty input gives the default tuple, so the result is null.
        return monthlyChallenges.Select(x => (
                Challenge: x,
                DistanceMeters: x.ChallengeSegments.FirstOrDefault(s => s.SegmentType == ChallengeSegmentType.Distance)?.TargetValue ?? double.MaxValue))
            .DefaultIfEmpty().MinBy(x => x.DistanceMeters).Challenge;
    }

    private async Task ShowRealityLevelModifiedDialog() {
        var dialog = new SimpleUitkDialog(
            I18n.Get("RealityLevelChangedDialogTitle"),
            I18n.Get("RealityLevelChangedDialogDescription"),
            new SimpleUitkDialog.ButtonDefinition(
                SimpleUitkDialog.ButtonStyle.Highlight,
                I18n.Get("RealityLevelChangedDialogResetButton"),
                null,
                true,
                true
            ),
            new SimpleUitkDialog.ButtonDefinition(
                SimpleUitkDialog.ButtonStyle.Alternative,
                I18n.Get("RealityLevelChangedDialogRideAnywayButton"),
                null,
                true
            )
        );
        dialog.SetImage(Resources.Load<Sprite>(RealityLevelIcon));
        Screens.ShowUitkDialog(dialog, false);
        var result = await dialog.Lifetime.Task;
        // Only a result of true resets the level, and any other result leaves it unchanged.
        if (result is true) {
            ResetRealityLevel();
        }
    }
    
    /// <summary>
    /// Overwrites the remote reality level with 1 through the same save call that stores the prompt
    /// mute date.
    /// </summary>
    private void ResetRealityLevel() {
        userSettingsManager.SaveRemoteSettings(s => {
            s.RealityLevel = 1f;
        });
    }
}
}
