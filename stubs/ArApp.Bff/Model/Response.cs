// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Response): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Content;

namespace ArApp.Bff.Model.Response
{
    /// <summary>
    /// Plain data classes and enums with public get/set auto-properties and no logic of their own,
    /// nesting one another (events hold routes and riders, workouts hold segments and instructions,
    /// notifications hold pop-up and center content) so that one response object holds the whole
    /// tree it carries.
    /// </summary>
    public class BadgeContractData { }
    public class TermsOfServiceOverviewContractData
    {
        public string Status { get; set; }
        public int LatestEffectiveTermId { get; set; }
    }
    public class WalletBalanceContractData { public int Amount { get; set; } }
    public class ReverseTrialContractData
    {
        public bool IsInFreeMeters { get; set; }
        public int MetersAvailable { get; set; }
    }
    public class DailyPassContractData
    {
        public bool IsActive { get; set; }
        public long RemainingSeconds { get; set; }
    }
    public class SubscriptionContractData
    {
        public DateTime? ValidUntil { get; set; }
        public bool HasAvailableSubscription { get; set; }
        public bool IsPaused { get; set; }
        public bool IsInTrial { get; set; }
        public bool IsYearlySubscription { get; set; }
    }
    public class DeviceSubscriptionContractData { public bool IsAllowed { get; set; } }
    public class CareerSubLevelContractData
    {
        public string BadgeUrl { get; set; }
        public string Id { get; set; }
        public string Title { get; set; }
    }
    public class ChallengeContractData
    {
        public int Coins { get; set; }
        public string Description { get; set; }
        public DateTime EndDateTime { get; set; }
        public int Experience { get; set; }
        public string Id { get; set; }
        public string Logo { get; set; }
        public int RegisteredCount { get; set; }
        public DateTime StartDateTime { get; set; }
        public ChallengeContractStatus Status { get; set; }
        public string Title { get; set; }
        public List<ChallengeContractSegmentItemData> ChallengeSegments { get; set; }
        public ChallengeContractUserStatus UserStatus { get; set; }
    }
    public class ChallengeContractSegmentItemData
    {
        public bool IsCompleted { get; set; }
        public int? Target { get; set; }
        public string Unit { get; set; }
        public int? Value { get; set; }
        public ChallengeContractSegmentType ContractSegmentType { get; set; }
    }
    public enum ChallengeContractStatus { Actual, Completed, Planned }
    public class ContentContractDataOld
    {
        public string ContentCaptionTag { get; set; }
        public object Data { get; set; }
    }
    public class CreatedByContractData
    {
        public string FirebaseUid { get; set; }
        public string ProfileImageUrl { get; set; }
        public string UserName { get; set; }
    }
    public enum DurationContractType { DISTANCE, Distance=DISTANCE, EndEnd=2, TIME=4, Time=TIME }
    public enum EventConnectionLimitationStatus { Full, None, Partial }
    public class EventContractData
    {
        public int Capacity { get; set; }
        public int CoinsForCompletion { get; set; }
        public bool Drafting { get; set; }
        public string EventId { get; set; }
        public int ExperienceForCompletion { get; set; }
        public string Id { get; set; }
        public string ImageUrl { get; set; }
        public bool IsOfficial { get; set; }
        public bool IsOnlySmartTrainers { get; set; }
        public bool IsPasswordSecured { get; set; }
        public bool IsPublic { get; set; }
        public bool IsUserRegistered { get; set; }
        public int Laps { get; set; }
        public int ParticipantsCount { get; set; }
        public EventRouteData Route { get; set; }
        public DateTime StartDateTime { get; set; }
        public string Title { get; set; }
        public List<EventFriendRiderData> ParticipantsFriends { get; set; }
        public EventStatus Status { get; set; }
        public EventType Type { get; set; }
    }
    public class EventDetailContractData : EventContractData
    {
        public CreatedByContractData CreatedBy { get; set; }
        public string Description { get; set; }
        public int? ForcePresetFemaleId { get; set; }
        public int? ForcePresetMaleId { get; set; }
        public bool IsEnterable { get; set; }
        public bool IsRegistrable { get; set; }
        public bool IsWatchable { get; set; }
        public int LateStart { get; set; }
        public EventConnectionLimitationStatus ConnectionLimitationStatus { get; set; }
    }
    public class EventDetailContractDataWrapper
    {
        public EventDetailContractData Data { get; set; }
        public EventType EventType { get; set; }
    }
    public class EventFriendRiderData { }
    public class EventGroupRideDetailContractData : EventDetailContractData
    {
        public VirtualLeaderContractData VirtualLeaderData { get; set; }
    }
    public class EventInvitationContractData
    {
        public EventContractData Event { get; set; }
        public string FromFirebaseUid { get; set; }
        public string Id { get; set; }
        public string State { get; set; }
        public string ToFirebaseUid { get; set; }
    }
    public class EventInvitationDetailContractData
    {
        public string FromFirebaseUid { get; set; }
        public string FromUserName { get; set; }
        public string Id { get; set; }
        public string State { get; set; }
        public string ToFirebaseUid { get; set; }
        public EventDetailContractDataWrapper EventDetail { get; set; }
    }
    public class EventRiderData
    {
        public int Age { get; set; }
        public string AvatarUrl { get; set; }
        public string CountryCode { get; set; }
        public string FirebaseUid { get; set; }
        public string FirstName { get; set; }
        public double Ftp { get; set; }
        public string JerseyColor { get; set; }
        public string LastName { get; set; }
        public string TeamName { get; set; }
        public string UserName { get; set; }
        public string Gender { get; set; }
    }
    public class EventRouteData
    {
        public double AscendedMeters { get; set; }
        public int CoinsForCompletion { get; set; }
        public double DistanceMeters { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public List<RouteGeometryPointContractData> SimplifiedGeometryPoints { get; set; }
    }
    public enum EventStatus { Upcoming, WarmUp, Active, Finished }
    public enum EventType { Race, GroupRide, SelfPacedGPS }
    public class FeaturedTilesContractData
    {
        public string ContentCaptionTag { get; set; }
        public object Data { get; set; }
    }
    public class FriendContractData
    {
        public int Age { get; set; }
        public string AvatarUrl { get; set; }
        public string CountryCode { get; set; }
        public string FirebaseUid { get; set; }
        public string UserName { get; set; }
        public CareerSubLevelContractData CareerLevel { get; set; }
        public string Gender { get; set; }
        public FriendOnlineStateContractData OnlineState { get; set; }
    }
    public class FriendOnlineStateContractData
    {
        public string EntityImageUrl { get; set; }
        public int? EntityRouteId { get; set; }
        public string EntityTitle { get; set; }
        public string EntityId { get; set; }
        public FriendOnlineStateEntityTypeContractData EntityType { get; set; }
        public FriendOnlineStateTypeContractData State { get; set; }
    }
    public enum FriendOnlineStateEntityTypeContractData { None, Route, Event, Workout, Unknown }
    public enum FriendOnlineStateTypeContractData { Offline, Online, InTraining, InEvent, InWorkout, Unknown }
    public class GlobalChallengeContractData
    {
        public double CurrentMeters { get; set; }
        public string Description { get; set; }
        public DateTime EndDate { get; set; }
        public string GradientStartColor { get; set; }
        public string GradientStopColor { get; set; }
        public string Id { get; set; }
        public string ImageUrl { get; set; }
        public string LogoUrl { get; set; }
        public double MetersPerTierToQualify { get; set; }
        public int RegisteredUsersCount { get; set; }
        public DateTime StartDate { get; set; }
        public string Title { get; set; }
        public string TrophyBadgeUrl { get; set; }
        public string WebUrl { get; set; }
        public GlobalChallengeRealRewardsContractData PromoReward { get; set; }
        public List<GlobalChallengeRealRewardsContractData> RealRewards { get; set; }
        public List<GlobalChallengeStageContractData> Stages { get; set; }
        public GlobalChallengeUserContractData UserData { get; set; }
        public GlobalChallengeVirtualRewardsContractData VirtualRewards { get; set; }
    }
    public class GlobalChallengeLeaderboardContractData
    {
        public List<GlobalChallengeLeaderboardEntryContractData> Entries { get; set; }
        public GlobalChallengeLeaderboardEntryContractData UserEntry { get; set; }
    }
    public class GlobalChallengeLeaderboardEntryContractData
    {
        public string AgeGroup { get; set; }
        public string AvatarUrl { get; set; }
        public string CountryCode { get; set; }
        public double Distance { get; set; }
        public string FirebaseUid { get; set; }
        public bool IsFriend { get; set; }
        public int Position { get; set; }
        public string Team { get; set; }
        public string UserName { get; set; }
        public string Gender { get; set; }
    }
    public class GlobalChallengeRealRewardsContractData
    {
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public string Title { get; set; }
    }
    public class GlobalChallengeRewardAvatarPartContractData
    {
        public string Id { get; set; }
        public string ImageUrl { get; set; }
    }
    public class GlobalChallengeStageContractData
    {
        public string BadgeUrl { get; set; }
        public string Id { get; set; }
        public double TargetMeters { get; set; }
        public List<GlobalChallengeRealRewardsContractData> RealRewards { get; set; }
        public GlobalChallengeStageStateContractType State { get; set; }
        public GlobalChallengeVirtualRewardsContractData VirtualRewards { get; set; }
    }
    public enum GlobalChallengeStageStateContractType { Active, Completed, Locked }
    public class GlobalChallengeUserContractData
    {
        public bool Completed { get; set; }
        public bool Joined { get; set; }
        public bool RewardClaimed { get; set; }
        public List<GlobalChallengeUserStageContractData> Stages { get; set; }
    }
    public class GlobalChallengeUserStageContractData
    {
        public bool Completed { get; set; }
        public string Id { get; set; }
        public double Meters { get; set; }
        public bool RewardClaimed { get; set; }
    }
    public class GlobalChallengeVirtualRewardsContractData
    {
        public int Coins { get; set; }
        public int Experience { get; set; }
        public List<GlobalChallengeRewardAvatarPartContractData> Parts { get; set; }
    }
    public enum GoalType { Climb, Distance, Elevation, Workout }
    public class LiveSegmentContractData
    {
        public List<LiveSegmentItemContractData> Segments { get; set; }
        public StravaConnectionType StravaConnection { get; set; }
    }
    public class LiveSegmentItemContractData
    {
        public int Ascent { get; set; }
        public double AverageGrade { get; set; }
        public double Distance { get; set; }
        public decimal ElevationDifference { get; set; }
        public double[] EndGpsLocation { get; set; }
        public string Name { get; set; }
        public long SegmentId { get; set; }
        public double[] StartGpsLocation { get; set; }
        public List<LiveSegmentEffortContractData> Efforts { get; set; }
        public LiveSegmentPointsContractData Points { get; set; }
    }
    public class LongTermChallengeContractData
    {
        public string CompletedStageBadgeUrl { get; set; }
        public string Description { get; set; }
        public DateTime EndDate { get; set; }
        public string Id { get; set; }
        public string ImageUrl { get; set; }
        public string MapImageUrl { get; set; }
        public int RegisteredUsersCount { get; set; }
        public List<LongTermChallengeStageContractData> Stages { get; set; }
        public DateTime StartDate { get; set; }
        public string Title { get; set; }
        public LongTermChallengeUserContractData UserData { get; set; }
    }
    public class LongTermChallengeStageContractData
    {
        public DateTime UnlockDateUtc { get; set; }
        public string BadgeUrl { get; set; }
        public string CompletedBadgeUrl { get; set; }
        public string Id { get; set; }
        public float RelativeBadgePositionX { get; set; }
        public float RelativeBadgePositionY { get; set; }
        public LongTermChallengeStageRewardContractData Rewards { get; set; }
        public string TaskId { get; set; }
        public LongTermChallengeStageRewardContractData YearlyPlanRewards { get; set; }
    }
    public class LongTermChallengeStageRewardAvatarPartContractData
    {
        public string Description { get; set; }
        public string Id { get; set; }
        public string ImageUrl { get; set; }
        public string Title { get; set; }
    }
    public class LongTermChallengeStageRewardContractData
    {
        public int Coins { get; set; }
        public int Experience { get; set; }
        public List<LongTermChallengeStageRewardAvatarPartContractData> Parts { get; set; }
    }
    public class LongTermChallengeUserContractData
    {
        public bool HasJoined { get; set; }
        public List<LongTermChallengeUserStageContractData> Stages { get; set; }
    }
    public class LongTermChallengeUserStageContractData
    {
        public bool HasCompleted { get; set; }
        public string Id { get; set; }
    }
    public class TutorialRideContractData
    {
        public string RiderType { get; set; }
        public string EntityType { get; set; }
        public string EntityId { get; set; }
        public System.Text.Json.JsonElement Scenario { get; set; }
    }
    public class NewContentContractData<T>
    {
        public List<T> Items { get; set; }
        public int TotalCount { get; set; }
    }
    public class PacePartnerContractData
    {
        public string SignedCookie { get; set; }
        public string BaseUrl { get; set; }
        public double[][] Data { get; set; }
        public double Start { get; set; }
        public double Step { get; set; }
    }
    public class PartnerContractData
    {
        public string LogoImageUrl { get; set; }
        public string Slug { get; set; }
    }
    public class ProgressContractData
    {
        public int Current { get; set; }
        public int CurrentOnInvalidRide { get; set; }
        public int Target { get; set; }
    }
    public enum ProgressType { Parts, Simple }
    public class QuestContractData
    {
        public string RewardItemId { get; set; }
        public DateTime UnlockedAt { get; set; }
        public BadgeContractData BadgeToReward { get; set; }
        public int Coins { get; set; }
        public string Description { get; set; }
        public int Experience { get; set; }
        public List<QuestGoalContractData> Goals { get; set; }
        public string Id { get; set; }
        public bool IsClaimable { get; set; }
        public DateTime StartedAt { get; set; }
        public string Title { get; set; }
    }
    public class QuestGoalContractData
    {
        public string Id { get; set; }
        public string[] Value { get; set; }
        public bool IsComplete { get; set; }
        public string DeepLinkUrl { get; set; }
    }
    public class RewardAvatarPartContractData
    {
        public string ImageUrl { get; set; }
        public string Id { get; set; }
        public string Title { get; set; }
        public string Category { get; set; }
        public string Color { get; set; }
    }
    public class RideNextRecommendationContractData
    {
        public bool CurrentRouteCompletedBefore { get; set; }
        public string IconUrl { get; set; }
        public ProgressContractData ProgressContract { get; set; }
        public string Title { get; set; }
        public List<ArApp.Bff.Model.Content.ContentContractData> RecommendedItems { get; set; }
        public RideNextModeContractData RideNextMode { get; set; }
    }
    public enum RouteAccessibility { Public, Private }
    public class RouteArPropertiesContractData
    {
        public string ArFileUrl { get; set; }
        public int ArVersion { get; set; }
    }
    public class RouteClimbContractData
    {
        public double AverageGrade { get; set; }
        public string ClimbCategory { get; set; }
        public double DistanceMeters { get; set; }
        public double ElevationMeters { get; set; }
        public double EndPointDistanceMeters { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public double StartPointDistanceMeters { get; set; }
    }
    public class RouteCollectionContractData
    {
        public string Description { get; set; }
        public bool IsEditable { get; set; }
        public int ItemsCount { get; set; }
        public string Name { get; set; }
        public string Slug { get; set; }
        public string CollectionType { get; set; }
        public RouteThumbnails Thumbnails { get; set; }
    }
    public class RouteCollectionDetailContractData : RouteCollectionContractData
    {
        public List<RouteContractData> Routes { get; set; }
    }
    public class RouteContractData
    {
        public RouteAccessibility Accessibility { get; set; }
        public int CoinsForCompletion { get; set; }
        public string CountryCodeIso { get; set; }
        public double DistanceMeters { get; set; }
        public IReadOnlyList<string> Flags { get; set; }
        public int Id { get; set; }
        public bool IsOfficialContent { get; set; }
        public double LastPosition { get; set; }
        public string Name { get; set; }
        public int OnlineRidersCount { get; set; }
        public double Rating { get; set; }
        public string RecommendationId { get; set; }
        public RouteThumbnails Thumbnails { get; set; }
        public double AscendedMeters { get; set; }
        public double EstimatedTimeSeconds { get; set; }
        public List<PartnerContractData> Partners { get; set; }
        public List<RouteGeometryPointContractData> SimplifiedGeometryPoints { get; set; }
        public int StravaSegmentsCount { get; set; }
        public int VideoQuality { get; set; }
    }
    public class RouteDetailContractData : RouteContractData
    {
        public RouteArPropertiesContractData ArProperties { get; set; }
        public DateTime CreatedAt { get; set; }
        public CreatedByContractData CreatedBy { get; set; }
        public string GeometryJsonUrl { get; set; }
        public bool IsFavourite { get; set; }
        public bool IsVideoRoute { get; set; }
        public TimeSpan PersonalRecord { get; set; }
        public int RatingsCount { get; set; }
        public RouteSupportedOptionsContractData SupportedOptions { get; set; }
        public int? UserRouteRating { get; set; }
        public List<RouteClimbContractData> Climbs { get; set; }
        public List<RouteSegmentInfoContractData> Segments { get; set; }
        public List<RouteSplitContractData> Splits { get; set; }
        public List<RouteVideoSetContractData> VideoSet { get; set; }
        public RouteSlopeContractData Slope { get; set; }
        public RouteLocationContractData StartLocation { get; set; }
    }
    public class RouteGeometryPointContractData
    {
        public double Altitude { get; set; }
        public double Distance { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
    public enum RouteSegmentType { CLIMB, Climb, Flat, HC, Hill, ROLLING, Rolling, SPRINT, Sprint }
    public class RouteSplitResultContractData
    {
        public double Distance { get; set; }
        public List<UserSplitResultContractData> UserResults { get; set; }
        public string Name { get; set; }
    }
    public class RouteSupportedOptionsContractData
    {
        public bool MultiLap { get; set; }
        public bool Panorama { get; set; }
    }
    public class RouteThumbnails
    {
        public string Large { get; set; }
        public string Medium { get; set; }
        public string Small { get; set; }
    }
    public class RouteVideoSetContractData
    {
        public bool IsOpticalFlow { get; set; }
        public int Quality { get; set; }
        public long SizeBytes { get; set; }
        public string Url { get; set; }
    }
    public class SettingsHintContractData
    {
        public string Description { get; set; }
        public string Type { get; set; }
        public string Url { get; set; }
    }
    public class SpotlightContractData
    {
        public string Description { get; set; }
        public string Slug { get; set; }
        public string Subtitle { get; set; }
        public string Title { get; set; }
        public string BackgroundImageUrl { get; set; }
    }
    public class SpotlightRewardContractData
    {
        public string Deeplink { get; set; }
        public string EntityName { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
    }
    public class TagContractData
    {
        public string Name { get; set; }
        public string Slug { get; set; }
    }
    public class TagsContractData
    {
        public string Name { get; set; }
        public string Slug { get; set; }
        public List<TagContractData> Tags { get; set; }
    }
    public class TrainingPlanContractData
    {
        public int BlocksCount { get; set; }
        public int CoinsForCompletion { get; set; }
        public string Description { get; set; }
        public double ExpectedDurationDays { get; set; }
        public int Id { get; set; }
        public TrainingPlanSessionContractData LastUserSessionContract { get; set; }
        public string Name { get; set; }
        public int TrainingUnitsCount { get; set; }
        public string BackgroundImageUrl { get; set; }
        public List<TrainingPlanTagContractData> Tags { get; set; }
        public double TotalDurationSeconds { get; set; }
    }
    public class TrainingPlanDetailContractData
    {
        public TrainingPlanContractData TrainingPlan { get; set; }
        public List<TrainingPlanBlockContractData> TrainingPlanBlocks { get; set; }
    }
    public class TrainingPlanSessionContractData
    {
        public int FinishedUnitsCount { get; set; }
        public int Id { get; set; }
        public DateTime StartTime { get; set; }
        public TrainingPlanSessionState State { get; set; }
        public double ElapsedTimeSeconds { get; set; }
    }
    public enum TrainingPlanSessionState { Active, Cancelled, Completed }
    public class TrainingPlanTagContractData
    {
        public string ColorString { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
    }
    public class TrainingPlanUnitContractData
    {
        public bool Finished { get; set; }
        public int Id { get; set; }
        public int Order { get; set; }
        public int UnitId { get; set; }
        public double DurationSecond { get; set; }
        public int UnitType { get; set; }
    }
    public class UserSplitResultContractData
    {
        public int CareerLevelIndex { get; set; }
        public string CountryCode { get; set; }
        public string FirebaseUid { get; set; }
        public string NameLong { get; set; }
        public string NameShort { get; set; }
        public int Position { get; set; }
        public string TeamName { get; set; }
        public TimeSpan Time { get; set; }
        public long TimeMilliseconds { get; set; }
        public string UserAvatarUrl { get; set; }
        public string UserName { get; set; }
        public int Gender { get; set; }
    }
    public class VirtualPartnerActivityContractData
    {
        public double Ftp { get; set; }
        public double Weight { get; set; }
        public List<RewardAvatarPartContractData> AvatarParts { get; set; }
        public Dictionary<string, List<double>> Timeseries { get; set; }
    }
    public class VirtualPartnersContractData
    {
        public VirtualPartnerContractData PersonalBest { get; set; }
        public List<VirtualPartnerContractData> Friends { get; set; }
    }
    public class VirtualPartnerContractData
    {
        public string ActivityId { get; set; }
        public string FirebaseUID { get; set; }
        public bool? IsFriend { get; set; }
        public string ProfileImageUrl { get; set; }
        public string Username { get; set; }
        public double AvgWkg { get; set; }
        public double Duration { get; set; }
    }
    public class WeeklyGoalContractData
    {
        public DateTime AvailableTo { get; set; }
        public int CoinsForCompletion { get; set; }
        public DateTime CompletedAt { get; set; }
        public string DeepLinkUrl { get; set; }
        public string Description { get; set; }
        public int ExperienceForCompletion { get; set; }
        public GoalType GoalType { get; set; }
        public string Id { get; set; }
        public bool IsClaimable { get; set; }
        public ProgressType ProgressType { get; set; }
        public int TargetValue { get; set; }
        public string Title { get; set; }
        public float ValueProgress { get; set; }
    }
    public class WeeklyGoalsContractData
    {
        public WeeklyGoalsFullCompletionRewardContractData FullCompletionReward { get; set; }
        public List<WeeklyGoalContractData> WeeklyGoals { get; set; }
    }
    public class WeeklyGoalsFullCompletionRewardContractData
    {
        public int CoinsForCompletion { get; set; }
        public DateTime CompletedAt { get; set; }
        public int ExperienceForCompletion { get; set; }
        public bool IsClaimable { get; set; }
    }
    public class WorkoutCollectionContractData
    {
        public string CollectionType { get; set; }
        public string Description { get; set; }
        public string IconUrl { get; set; }
        public string ImageUrl { get; set; }
        public bool IsEditable { get; set; }
        public bool IsExternal { get; set; }
        public int ItemsCount { get; set; }
        public string LinkUrl { get; set; }
        public string Name { get; set; }
        public string Slug { get; set; }
    }
    public class WorkoutCollectionDetailContractData
    {
        public WorkoutCollectionContractData WorkoutCollection { get; set; }
        public List<WorkoutContractData> Workouts { get; set; }
    }
    public class WorkoutContractData
    {
        public int CoinsForCompletion { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public int Tss { get; set; }
        public WorkoutType WorkoutType { get; set; }
        public double Duration { get; set; }
        public List<WorkoutSegment> Intervals { get; set; }
        public List<PartnerContractData> Partners { get; set; }
        public RouteContractData RecommendedRouteOverview { get; set; }
        public List<TagContractData> Tags { get; set; }
    }
    public class WorkoutDetailContractData : WorkoutContractData
    {
        public IReadOnlyList<string> Collections { get; set; }
        public CreatedByContractData CreatedBy { get; set; }
        public string Description { get; set; }
        public DurationContractType DurationType { get; set; }
        public double IntensityFactor { get; set; }
        public bool RouteCanBeChanged { get; set; }
        public int WorkoutId { get; set; }
        public int Access { get; set; }
        public List<Instruction> Instructions { get; set; }
        public RouteDetailContractData RecommendedRouteDetail { get; set; }
        public List<WorkoutSegment> Segments { get; set; }
    }
    public class WorkoutSegment
    {
        public float Duration { get; set; }
        public bool IsTestSegment { get; set; }
        public float PrimaryValue { get; set; }
        public float SecondaryMax { get; set; }
        public float SecondaryMin { get; set; }
        public double FreeRideSegmentSlopePercent { get; set; }
        public double PrimaryEnd { get; set; }
        public int PrimaryIntervalType { get; set; }
        public int PrimaryPhaseType { get; set; }
        public double PrimaryStart { get; set; }
        public SegmentType PrimaryType { get; set; }
        public SegmentType SecondaryType { get; set; }
    }
    public enum WorkoutType { STANDARD=0, Ftp=1, FtpTest20Minutes=2, FreeRide=6 }
    public class ActivityUploadContractData
    {
        public string IpAddress { get; set; }
        public double[] LatLon { get; set; }
        public string UploadUrl { get; set; }
        public string ActivityId { get; set; }
    }
    public class FriendsCountContractData
    {
        public int OnlineFriendsCount { get; set; }
        public int OfflineFriendsCount { get; set; }
    }
    public class WhatsNewContractData { public string Name { get; set; } public string Description { get; set; } public string ImageUrl { get; set; } public string ActionTitle { get; set; } public string AppActionUrl { get; set; } }
    public class MultiplayerEndpointContractData
    {
        public string Address { get; set; }
    }
    public class RateboxInfoModel
    {
        public RateboxInfoStatus Status { get; set; }
    }
    public enum RateboxInfoStatus { None, CanShow, Declined, Rated }
    public class SpotlightSwimlaneContractData
    {
        public EventContractData Event { get; set; }
        public TrainingPlanContractData TrainingPlan { get; set; }
        public WorkoutContractData Workout { get; set; }
        public ChallengeContractData Challenge { get; set; }
        public RouteContractData Route { get; set; }
    }
    public class TrainingCalendarPlannedEntriesContractData
    {
        public List<ArApp.Bff.Model.Content.ContentContractData> PlannedEntries { get; set; }
    }
    public class SearchResultContractData
    {
        public List<ArApp.Bff.Model.Content.ContentContractData> Items { get; set; }
        public int? TotalCount { get; set; }
        public List<string> Metadata { get; set; }
        public string ResultsHeaderTitle { get; set; }
    }
    public class RewardAvatarPresetContractData
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string ImageUrl { get; set; }
    }
    public enum ChallengeContractUserStatus { NotRegistered, Registered }
    public enum ChallengeContractSegmentType { Attribute, Time, Route, SingleDistance, Distance, Workout }
    public class RouteSegmentInfoContractData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public RouteSegmentType Type { get; set; }
        public string ClimbCategory { get; set; }
        public double DistanceMeters { get; set; }
        public double ElevationMeters { get; set; }
        public double StartPointDistanceMeters { get; set; }
        public double EndPointDistanceMeters { get; set; }
        public List<RouteSegmentEffortContractData> Efforts { get; set; }
    }
    public class PersonalRecordContractData
    {
        public string Type { get; set; }
        public string Period { get; set; }
        public double Value { get; set; }
        public DateTime? Date { get; set; }
        public string RootName { get; set; }
        public string IconUrl { get; set; }
    }
    public class RouteSegmentEffortContractData
    {
        public RouteSegmentEffortType Type { get; set; }
        public double TimeInSeconds { get; set; }
        public string UserName { get; set; }
        public string ProfileImageUrl { get; set; }
        public string Gender { get; set; }
        public double Ftp { get; set; }
        public double Weight { get; set; }
    }
    public class RouteSegmentLeaderboardEntryContractData
    {
        public string UserName { get; set; }
        public string ProfileImageUrl { get; set; }
        public double TimeSeconds { get; set; }
        public RouteSegmentEffortType Type { get; set; }
    }
    public class VirtualLeaderContractData
    {
        public string AvatarUrl { get; set; }
        public string FirebaseUid { get; set; }
        public string FirstName { get; set; }
        public double Ftp { get; set; }
        public string Gender { get; set; }
        public string TimeSeriesUrl { get; set; }
        public string UserName { get; set; }
        public double Weight { get; set; }
    }
    public enum StravaConnectionType { NotConnected, Connected }
    public class LiveSegmentEffortContractData
    {
        public DateTime? Date { get; set; }
        public long TimeSeconds { get; set; }
        public string Type { get; set; }
        public string UserName { get; set; }
    }
    public class LiveSegmentPointsContractData
    {
        public string[] Fields { get; set; }
        public double[][] Values { get; set; }
    }
    public enum RideNextModeContractData { Default, Challenge }
    public class RouteSplitContractData { }
    public class TrainingPlanBlockContractData
    {
        public string Name { get; set; }
        public List<TrainingPlanUnitContractData> TrainingUnits { get; set; }
    }
    public enum SegmentType { None=0, Power=1, PowerWeight=2, Ftp=3, Slope=4, Cadence=5 }
    public class RouteLocationContractData
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
    public class RouteSlopeContractData
    {
        public double AvgPercent { get; set; }
        public double MaxPercent { get; set; }
    }
    public class Instruction
    {
        public float ShowTimeDuration { get; set; }
        public string Text { get; set; }
        public float TimeFromStart { get; set; }
    }
    public class NotificationActionContractData
    {
        public string Text { get; set; }
        public string OnPressText { get; set; }
        public string AppActionUrl { get; set; }
        public NotificationImpressionContractData Impression { get; set; }
    }
    public enum NotificationImpressionContractData { None, Positive, Negative }
    public class NotificationContractData
    {
        public string Id { get; set; }
        public int Type { get; set; }
        public int Status { get; set; }
        public NotificationImpressionContractData UserImpression { get; set; }
        public NotificationCenterContentContractData NotificationCenter { get; set; }
        public NotificationPopUpContentContractData PopUp { get; set; }
    }
    public class NotificationCenterContentContractData
    {
        public string Message { get; set; }
        public string ImageUrl { get; set; }
        public string SubImageUrl { get; set; }
        public NotificationTeaserContractData Teaser { get; set; }
        public List<NotificationActionContractData> Actions { get; set; }
        public NotificationUserStatsPayloadContractData UserStats { get; set; }
    }
    public class NotificationTeaserContractData
    {
        public string Title { get; set; }
        public string ImageUrl { get; set; }
        public List<NotificationActionContractData> Actions { get; set; }
    }
    public class NotificationPopUpContentContractData
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string ImageUrl { get; set; }
        public List<NotificationActionContractData> Actions { get; set; }
        public NotificationEntityCompletedPayloadContractData EntityCompleted { get; set; }
    }
    public class NotificationUserStatsPayloadContractData
    {
        public string Distance { get; set; }
        public string Elevation { get; set; }
        public string Duration { get; set; }
        public string CompanionAppPromoText { get; set; }
        public string CompanionAppButtonText { get; set; }
        public string CompanionAppPromoUrl { get; set; }
    }
    public class NotificationEntityCompletedPayloadContractData
    {
        public int? Coins { get; set; }
        public int? Experience { get; set; }
        public List<string> PartIds { get; set; }
        public List<string> PresetIds { get; set; }
    }
    public enum RouteSegmentEffortType { Overall, High, FriendsHigh, PersonalRecord, KOM, QOM, KingOfTheMountain, QueenOfTheMountain, OwnedByUser, BeatMe, ChallengeSegmentEfforts, ChallengeVirtualPartners }
    public enum AchievementType { DistanceType, ClimbType, CaloriesType, MovingTimeType, ActivityType, ChallengeType }
}
