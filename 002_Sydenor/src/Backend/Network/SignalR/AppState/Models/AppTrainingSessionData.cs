/*
 * Describes the training session state as JSON, with property names fixed by the attributes. The
 * session data and its nested summary, event result and pace partner types define value equality,
 * so an unchanged state compares equal to its previous copy. The small records get value equality
 * from being records, while the classes override Equals by hand. Clone copies only the dialog and
 * summary in depth; all other nested values stay shared between the copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    /// <summary>
    /// The app state while a training session is open. The provider clones it, changes the copy and
    /// swaps it in, so Equals decides whether the companion app gets an update.
    /// </summary>
    public class AppTrainingSessionData : IAppState
    {
        [JsonPropertyName("state")]
        public AppStateType State { get; set; } = AppStateType.Ride;
        [JsonPropertyName("phase")]
        public AppTrainingSessionPhaseType Phase { get; set; }
        [JsonPropertyName("type")]
        public AppTrainingSessionType Type { get; set; }
        [JsonPropertyName("itemId")]
        public string ItemId { get; set; }
        [JsonPropertyName("routeId")]
        public int RouteId { get; set; }
        [JsonPropertyName("sessionId")]
        public Guid SessionId { get; set; }
        [JsonPropertyName("trainingState")]
        public AppStateTrainingState TrainingState { get; set; }
        [JsonPropertyName("countdown")]
        public int Countdown { get; set; } = -1;
        [JsonPropertyName("guiVisible")]
        public bool GuiVisible { get; set; } = true;
        [JsonPropertyName("dialog")]
        public AppTrainingSessionDialogData Dialog { get; set; }
        [JsonPropertyName("summary")]
        public AppTrainingSessionSummaryData Summary { get; set; }
        [JsonPropertyName("canTakeSnapshot")]
        public bool CanTakeSnapshot { get; set; }
        /// <summary>
        /// Compared item by item in Equals, so a new sequence with the same names in the same order
        /// counts as unchanged.
        /// </summary>
        [JsonPropertyName("snapshots")]
        public IEnumerable<string> Snapshots { get; set; }
        [JsonPropertyName("selectedSnapshots")]
        public IEnumerable<string> SelectedSnapshots { get; set; }
        [JsonPropertyName("virtualGear")]
        public AppVirtualGearData VirtualGearIndicator { get; set; }
        [JsonPropertyName("areKudosAllowed")]
        public bool AreKudosAllowed { get; set; }
        [JsonPropertyName("canSendKudos")]
        public bool CanSendKudos { get; set; }
        [JsonPropertyName("eventResult")]
        public AppTrainingSessionEventResult EventResult { get; set; }
        [JsonPropertyName("workoutControlMode")]
        public ResistanceControlMode? WorkoutControlMode { get; set; }
        [JsonPropertyName("pacePartners")]
        public AppTrainingSessionPacePartners PacePartners { get; set; }

        /// <summary>
        /// The parts that updates change in place (dialog, summary) are copied; the others are
        /// replaced whole by the updates.
        /// </summary>
        public AppTrainingSessionData Clone()
        {
            // MemberwiseClone copies every property reference; only the next two lines stop the
            // copy sharing an object with the original.
            var copy = (AppTrainingSessionData)MemberwiseClone();
            copy.Dialog = Dialog?.Clone();
            copy.Summary = Summary?.Clone();
            return copy;
        }

        public override bool Equals(object obj)
        {
            // Nested values use the static Equals, which treats two nulls as equal and otherwise
            // calls the left value's override.
            return obj is AppTrainingSessionData o &&
                   State == o.State && Phase == o.Phase && Type == o.Type && ItemId == o.ItemId &&
                   RouteId == o.RouteId && SessionId == o.SessionId && TrainingState == o.TrainingState &&
                   Countdown == o.Countdown && GuiVisible == o.GuiVisible && Equals(Dialog, o.Dialog) &&
                   Equals(Summary, o.Summary) && CanTakeSnapshot == o.CanTakeSnapshot &&
                   SameItems(Snapshots, o.Snapshots) && SameItems(SelectedSnapshots, o.SelectedSnapshots) &&
                   Equals(VirtualGearIndicator, o.VirtualGearIndicator) && AreKudosAllowed == o.AreKudosAllowed &&
                   CanSendKudos == o.CanSendKudos && Equals(EventResult, o.EventResult) &&
                   WorkoutControlMode == o.WorkoutControlMode && Equals(PacePartners, o.PacePartners);
        }

        /// <summary>
        /// Hashes only part of what Equals compares; this stays consistent because every hashed
        /// field is also compared, so equal objects always hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(State, Phase, Type, ItemId, RouteId, SessionId, TrainingState, Countdown);

        private static bool SameItems(IEnumerable<string> a, IEnumerable<string> b) =>
            ReferenceEquals(a, b) || a != null && b != null && a.SequenceEqual(b);
    }

    public record AppVirtualGearData
    {
        [JsonPropertyName("currentGearIndex")]
        public int CurrentGearIndex { get; init; }
        [JsonPropertyName("maxGearIndex")]
        public int MaxGearIndex { get; init; }
    }

    public record AppTrainingSessionFtpTestData
    {
        [JsonPropertyName("newFtp")]
        public int NewFtp { get; init; }
        [JsonPropertyName("oldFtp")]
        public double OldFtp { get; init; }
        [JsonPropertyName("isCompleted")]
        public bool IsCompleted { get; init; }
        /// <summary>
        /// The only property with a setter; the other three are init-only.
        /// </summary>
        [JsonPropertyName("saveFtp")]
        public bool SaveFtp { get; set; }
    }

    public class AppTrainingSessionSummaryData
    {
        [JsonPropertyName("title")]
        public string Title { get; init; }
        [JsonPropertyName("earnedExperience")]
        public int EarnedExperience { get; init; }
        [JsonPropertyName("earnedCoins")]
        public int EarnedCoins { get; init; }
        [JsonPropertyName("ftpTest")]
        public AppTrainingSessionFtpTestData FtpTest { get; set; }

        /// <summary>
        /// FtpTest is copied with an empty with expression, so setting SaveFtp on the clone leaves
        /// the original summary's test unchanged.
        /// </summary>
        public AppTrainingSessionSummaryData Clone() => new()
        {
            Title = Title, EarnedExperience = EarnedExperience, EarnedCoins = EarnedCoins, FtpTest = FtpTest == null ? null : FtpTest with { }
        };

        /// <summary>
        /// FtpTest uses record value equality, so two separate copies holding the same values are
        /// equal.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is AppTrainingSessionSummaryData o && Title == o.Title && EarnedExperience == o.EarnedExperience &&
            EarnedCoins == o.EarnedCoins && Equals(FtpTest, o.FtpTest);

        public override int GetHashCode() => HashCode.Combine(Title, EarnedExperience, EarnedCoins);
    }

    public class AppTrainingSessionEventResult
    {
        public AppTrainingSessionEventResult(UserSplitResultContractData userResult, List<UserSplitResultContractData> allResults)
        {
            UserResult = userResult;
            AllResults = allResults;
        }

        [JsonPropertyName("userResult")]
        public UserSplitResultContractData UserResult { get; }
        [JsonPropertyName("allResults")]
        public List<UserSplitResultContractData> AllResults { get; }

        public override bool Equals(object obj) =>
            obj is AppTrainingSessionEventResult o && UserResult == o.UserResult &&
            (AllResults == o.AllResults || AllResults != null && o.AllResults != null && AllResults.SequenceEqual(o.AllResults));

        /// <summary>
        /// Hashes only the list count, so lists of the same length are then told apart by Equals.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(UserResult, AllResults?.Count);
    }

    /// <summary>
    /// Records compare Id, Name and Distance, so any distance change makes the pace partners, and
    /// therefore the state, unequal.
    /// </summary>
    public record AppPacePartnerData(
        [property: JsonPropertyName("id")] int Id,
        [property: JsonPropertyName("name")] string Name,
        [property: JsonPropertyName("distance")] double Distance);

    public class AppTrainingSessionPacePartners
    {
        public AppTrainingSessionPacePartners(IEnumerable<IRouteRider> riders)
        {
            // A null rider sequence gives an empty list, so Riders is never null and Equals and
            // GetHashCode can use it without a check.
            Riders = riders?.Select(r => new AppPacePartnerData(r.Id, r.NameShort, r.RouteDistance)).ToList() ?? new List<AppPacePartnerData>();
        }

        [JsonPropertyName("riders")]
        public List<AppPacePartnerData> Riders { get; }

        /// <summary>
        /// Order-sensitive: the same riders in a new order count as a change.
        /// </summary>
        public override bool Equals(object obj) => obj is AppTrainingSessionPacePartners o && Riders.SequenceEqual(o.Riders);

        public override int GetHashCode() => Riders.Count;
    }
}
