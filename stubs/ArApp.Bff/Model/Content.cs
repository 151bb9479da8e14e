// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Content): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Basic;

namespace ArApp.Bff.Model.Content
{
    public class CompositeContainerMetaData
    {
        public string BackgroundUrl { get; set; }
        public bool BlurBackground { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
        public string AppActionUrl { get; set; }
        public CollectionMetaDataContractData CollectionMetaData { get; set; }
        public PresentationStyle PresentationStyle { get; set; }
        public bool CanContainClientLocalData { get; set; }
        public string FloatingBackgroundUrl { get; set; }
    }
    public class ContentAddress
    {
        public string Path { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
    }
    public class ContentCompositeContainerContractData : IContentContainerContractData
    {
        public bool CanLoadMore { get; set; }
        public List<IContentContainerContractData> Containers { get; set; }
        public CompositeContainerMetaData MetaData { get; set; }
        public bool Preload { get; set; }
        public ContentAddress Address { get; set; }
        public ContentCompositeContainerType CompositeContainerType { get; set; }
    }
    public class ContentContractData
    {
        public ContentDataContainerType DataContainerType { get; set; }
        public ContentEntityType EntityType { get; set; }
        public object Data { get; set; }
    }
    public class ContentDataContainerContractData : IContentContainerContractData
    {
        public ContentDataContainerType DataContainerType { get; set; }
        public ContentEntityType EntityType { get; set; }
        public ContentAddress Address { get; set; }
        public object Data { get; set; }
    }
    public enum ContentDataContainerType { Button, Buttons, Chart, CreateEvent, Header, LongTermChallengeButtons, LongTermChallengeHeader, LongTermChallengeMap, LongTermChallengeProgress, LongTermChallengeTile, LongTermChallengeUpgrade, Overview, ShowMoreTile, Table, Tile, Upload, Video, Progress }
    public enum ContentEntityType { Achievement, AchievementReward, Achievements, AchievementsScreenHeader, Address, AddressRedirection, CalendarEvent, CalendarEventInvitation, Challenge, ControlWorkout, CustomTile, Friend, GlobalChallenge, GlobalChallengeChevronStage, GlobalChallengeHighlightStage, GlobalChallengeLeaderboard, GlobalChallengeSpecialReward, LongTermChallenge, PowerControlWorkout, PromoTile, QuestLog, Reward, Route, RouteCollection, RouteCollectionTile, RouteSegmentLeaderboardTile, SlopeControlWorkout, TrainingPlan, TrialChallenge, TrialChallengeReward, TrialChallengeTask, TrialChallengeTaskTile, TrialChallengeTile, WeeklyGoals, WeeklyGoalsView, Workout, WorkoutCollection, WorkoutCreator }
    public interface IContentContainerContractData { }
    public class CollectionMetaDataContractData
    {
        public string Slug { get; set; }
        public bool IsEditable { get; set; }
        public string ExternalProviderSlug { get; set; }
        public List<ArApp.Bff.Model.Basic.RemoteAppActionContractData> CollectionControls { get; set; }
    }
    public enum PresentationStyle { Tiny, Small, SmallSquare, Medium, MediumSquare, Large }
    public enum ContentCompositeContainerType { Page, SwimLane, Grid, CollectionDetail, SwimLaneLaneDetail }
}
