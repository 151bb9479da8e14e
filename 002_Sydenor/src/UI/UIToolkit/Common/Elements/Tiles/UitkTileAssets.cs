/*
 * Holds the tile templates and the collection edit overlay, and turns tile view models into tile
 * elements. One scene object's serialized references are stored in a static instance on Awake, and
 * all the static getters read from it. That Awake must therefore run before any getter or any
 * size-based tile constructor that calls one. Each size-taking getter maps a TileSizeType to its
 * template and throws ArgumentOutOfRangeException for sizes it has no template for, though a few
 * ignore the size. CreateFromViewModel picks the tile class from the view model's runtime type,
 * and GetTileSize gives the layout size for it.
 */
using System;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.UIElements;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.Event.Invitation.Model;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Route.RouteCollection.Model;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.Backend.WeeklyGoal.Model;
using Sydenor.Backend.Workout.WorkoutCollection.Model;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.QuestLog.Model;
using Sydenor.Backend.Achievement.Model;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    public class UitkTileAssets : global::PeldaRia.UI.Controller.MonoBehaviourWithLog
    {
        /// <summary>
        /// Set once in Awake and read by every static getter. A getter called before then
        /// dereferences null and throws NullReferenceException.
        /// </summary>
        private static UitkTileAssets instance;

        /// <summary>
        /// These references are assigned in the Unity inspector. A template left unassigned is
        /// returned as null by its getter.
        /// </summary>
        [Header("Tiles")]
        [SerializeField] private VisualTreeAsset routeTileLarge;
        [SerializeField] private VisualTreeAsset routeTileSmall;
        [SerializeField] private VisualTreeAsset workoutTileLarge;
        [SerializeField] private VisualTreeAsset workoutTileSmall;
        [SerializeField] private VisualTreeAsset trainingPlanTileLarge;
        [SerializeField] private VisualTreeAsset trainingPlanTileSmall;
        [SerializeField] private VisualTreeAsset challengeTileLarge;
        [SerializeField] private VisualTreeAsset challengeTileSmall;
        [SerializeField] private VisualTreeAsset trialChallengeTileLarge;
        [SerializeField] private VisualTreeAsset trialChallengeTileSmall;
        [SerializeField] private VisualTreeAsset longTermChallengeTile;
        [SerializeField] private VisualTreeAsset globalChallengeTile;
        [SerializeField] private VisualTreeAsset achievementTile;
        [SerializeField] private VisualTreeAsset eventTileLarge;
        [SerializeField] private VisualTreeAsset eventTileSmall;
        [SerializeField] private VisualTreeAsset rewardTile;
        [SerializeField] private VisualTreeAsset garageItemTileSmall;
        [SerializeField] private VisualTreeAsset routeCollectionTile;
        [SerializeField] private VisualTreeAsset workoutCollectionTile;
        [SerializeField] private VisualTreeAsset weeklyGoalsTileSmall;
        [SerializeField] private VisualTreeAsset weeklyGoalsTileSquare;
        [SerializeField] private VisualTreeAsset showMoreTileLarge;
        [SerializeField] private VisualTreeAsset showMoreTileSmall;
        [SerializeField] private VisualTreeAsset showMoreTileSquare;
        [SerializeField] private VisualTreeAsset exploreSydenorTile;
        [SerializeField] private VisualTreeAsset customTile;
        [SerializeField] private VisualTreeAsset promoTile;
        [SerializeField] private VisualTreeAsset segmentLeaderboardTile;

        [Header("Components")]
        [SerializeField] private VisualTreeAsset collectionEditOverlay;

        public static VisualTreeAsset GetRouteTile(TileSizeType type)
        {
            // Small and Large each map to their own template. Any other size, such as Square,
            // throws.
            return type switch
            {
                TileSizeType.Small => instance.routeTileSmall,
                TileSizeType.Large => instance.routeTileLarge,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        public static VisualTreeAsset GetWorkoutTile(TileSizeType type)
        {
            return type switch
            {
                TileSizeType.Small => instance.workoutTileSmall,
                TileSizeType.Large => instance.workoutTileLarge,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }
        
        /// <summary>
        /// Used by TrainingPlanTile's size constructor, which clones the returned template.
        /// </summary>
        public static VisualTreeAsset GetTrainingPlanTile(TileSizeType type)
        {
            return type switch
            {
                TileSizeType.Small => instance.trainingPlanTileSmall,
                TileSizeType.Large => instance.trainingPlanTileLarge,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }
        
        public static VisualTreeAsset GetChallengeTile(TileSizeType type)
        {
            return type switch
            {
                TileSizeType.Small => instance.challengeTileSmall,
                TileSizeType.Large => instance.challengeTileLarge,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }
        
        /// <summary>
        /// Used by TrialChallengeTile's size constructor, so a trial tile of another size throws
        /// here before any element is looked up.
        /// </summary>
        public static VisualTreeAsset GetTrialChallengeTile(TileSizeType type)
        {
            return type switch
            {
                TileSizeType.Small => instance.trialChallengeTileSmall,
                TileSizeType.Large => instance.trialChallengeTileLarge,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }
        
        /// <summary>
        /// Global challenge tiles exist only in Large, so any other size throws.
        /// </summary>
        public static VisualTreeAsset GetGlobalChallengeTile(TileSizeType type)
        {
            return type switch
            {
                TileSizeType.Large => instance.globalChallengeTile,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }
        
        public static VisualTreeAsset GetLongTermChallengeTile(TileSizeType type)
        {
            return type switch
            {
                TileSizeType.Large => instance.longTermChallengeTile,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        /// <summary>
        /// Achievement tiles exist only in Small, although the field name carries no size.
        /// </summary>
        public static VisualTreeAsset GetAchievementTile(TileSizeType type)
        {
            return type switch
            {
                TileSizeType.Small => instance.achievementTile,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        public static VisualTreeAsset GetEventTile(TileSizeType type)
        {
            return type switch
            {
                TileSizeType.Small => instance.eventTileSmall,
                TileSizeType.Large => instance.eventTileLarge,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        /// <summary>
        /// The size is ignored and the single reward template is returned for any value.
        /// </summary>
        public static VisualTreeAsset GetRewardTile(TileSizeType _)
        {
            return instance.rewardTile;
        }

        /// <summary>
        /// Garage item tiles exist only in Small.
        /// </summary>
        public static VisualTreeAsset GetGarageItemTile(TileSizeType type)
        {
            return type switch
            {
                TileSizeType.Small => instance.garageItemTileSmall,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        /// <summary>
        /// Weekly goals come in Small and Square, with no Large template.
        /// </summary>
        public static VisualTreeAsset GetWeeklyGoalsTile(TileSizeType type)
        {
            return type switch
            {
                TileSizeType.Small => instance.weeklyGoalsTileSmall,
                TileSizeType.Square => instance.weeklyGoalsTileSquare,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }
        
        /// <summary>
        /// Only Large exists. The QuestLogViewModel arm in CreateFromViewModel builds this tile.
        /// </summary>
        public static VisualTreeAsset GetExploreSydenorTile(TileSizeType type)
        {
            return type switch
            {
                TileSizeType.Large => instance.exploreSydenorTile,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        /// <summary>
        /// Custom tiles exist only in Square.
        /// </summary>
        public static VisualTreeAsset GetCustomTile(TileSizeType type)
        {
            return type switch
            {
                TileSizeType.Square => instance.customTile,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        /// <summary>
        /// Promo tiles exist only in Large.
        /// </summary>
        public static VisualTreeAsset GetPromoTile(TileSizeType type)
        {
            return type switch
            {
                TileSizeType.Large => instance.promoTile,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        /// <summary>
        /// This is the only getter with templates for all three sizes: Large, Small and Square.
        /// </summary>
        public static VisualTreeAsset GetShowMoreTile(TileSizeType type)
        {
            return type switch
            {
                TileSizeType.Large => instance.showMoreTileLarge,
                TileSizeType.Small => instance.showMoreTileSmall,
                TileSizeType.Square => instance.showMoreTileSquare,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        /// <summary>
        /// Like GetRewardTile, both collection getters ignore the size.
        /// </summary>
        public static VisualTreeAsset GetWorkoutCollectionTile(TileSizeType _)
        {
            return instance.workoutCollectionTile;
        }

        public static VisualTreeAsset GetRouteCollectionTile(TileSizeType _)
        {
            return instance.routeCollectionTile;
        }

        /// <summary>
        /// Takes no size, which matches GetTileSize giving segment leaderboard tiles a fixed size.
        /// </summary>
        public static VisualTreeAsset GetSegmentLeaderboardTile()
        {
            return instance.segmentLeaderboardTile;
        }

        /// <summary>
        /// Arms are tested top to bottom and the first matching type pattern wins, so a view model
        /// type derived from another listed type must stay above it. Most tiles receive the size.
        /// RewardTile, RouteCollectionTile and SegmentLeaderboardTile are built without it, and
        /// EventInvitationTileViewModel and EventTileViewModel both produce an EventTile. A
        /// non-null model that matches none of the listed types falls to the { } arm and gets a
        /// NotImplementedTile instead of an exception.
        /// </summary>
        public static Tile CreateFromViewModel(BaseTileViewModel model, TileSizeType type)
        {
            return model switch
            {
                RouteTileViewModel m => new RouteTile(type, m),
                WorkoutTileViewModel m => new WorkoutTile(type, m),
                TrainingPlanTileViewModel m => new TrainingPlanTile(type, m),
                ChallengeTileViewModel m => new ChallengeTile(type, m),
                RewardTileViewModel m => new RewardTile(m),
                EventInvitationTileViewModel m => new EventTile(type, m),
                EventTileViewModel m => new EventTile(type, m),
                RouteCollectionTileViewModel m => new RouteCollectionTile(m),
                WorkoutCollectionTileViewModel m => new WorkoutCollectionTile(type, m),
                RouteSegmentLeaderboardTileViewModel m => new SegmentLeaderboardTile(m),
                WeeklyGoalsViewModel m => new WeeklyGoalsTile(type, m),
                AddressRedirectionViewModel m => new ShowMoreTile(type, m),
                LongTermChallengeViewModel m => new LongTermChallengeTile(type, m),
                QuestLogViewModel m => new ExploreSydenorTile(type, m),
                CustomTileViewModel m => new CustomTile(type, m),
                AchievementTileViewModel m => new AchievementTile(type, m),
                TrialChallengeViewModel m => new TrialChallengeTile(type, m),
                GlobalChallengeViewModel m => new GlobalChallengeTile(type, m),
                PromoTileViewModel m => new PromoTile(type, m),
                Backend.NewContent.Model.GarageItemViewModel m => new GarageItemTile(type, m),
                
                { } m => new NotImplementedTile(type, m),
                _ => throw new ArgumentException($"Unknown tile model type: {model.GetType()}")
            };
        }

        /// <summary>
        /// Segment leaderboard tiles always use SegmentLeaderboardTile.TileSize whatever type is
        /// requested. Every other model uses type.GetSize(), so a Small route tile and a Small
        /// workout tile get the same size.
        /// </summary>
        public static Vector2 GetTileSize(BaseTileViewModel model, TileSizeType type)
        {
            return model is RouteSegmentLeaderboardTileViewModel
                ? SegmentLeaderboardTile.TileSize
                : type.GetSize();
        }

        /// <summary>
        /// Unlike the tile getters, this returns a component template and takes no size.
        /// </summary>
        public static VisualTreeAsset GetCollectionEditOverlay()
        {
            return instance.collectionEditOverlay;
        }

        /// <summary>
        /// A second UitkTileAssets throws in its own Awake, and the field keeps pointing at the
        /// first instance.
        /// </summary>
        private void Awake()
        {
            if (instance != null)
                throw new InvalidOperationException("Creating more than one instance of UitkTileAssets singleton is not allowed.");

            instance = this;
        }
    }
}
