/*
 * Pools and schedules the tile views shown inside TileContainerView slots. A request for a
 * container first drops that container's pending work and puts a placeholder in its slot, then
 * queues a request typed by the data's container class. Update runs at most one queued request per
 * frame: it builds or reuses a tile of the chosen view class, fills it with the data and swaps it
 * into the slot. Each tile taken out of a slot goes back into a per-class pool parked under a
 * hidden child object, so later requests for the same view class reuse it instead of creating a
 * new one. Disabling or destroying a container cancels its queued work and returns its tile to the
 * pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Achievement.Content.Container;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Challenge.Content.Container;
using Sydenor.Backend.Content.Container;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.Event.Content.Container;
using Sydenor.Backend.Event.Invitation.Content.Container;
using Sydenor.Backend.Friend.Content.Container;
using Sydenor.Backend.GlobalChallenge.Content.Container;
using Sydenor.Backend.LongTermChallenge.Content.Container;
using Sydenor.Backend.NewContent.Content.Container;
using Sydenor.Backend.QuestLog.Content.Container;
using Sydenor.Backend.Route.Content.Container;
using Sydenor.Backend.Route.RouteCollection.Content.Container;
using Sydenor.Backend.Settings;
using Sydenor.Backend.TrainingPlan.Content.Container;
using Sydenor.Backend.TrialChallenge.Content.Container;
using Sydenor.Backend.User;
using Sydenor.Backend.WeeklyGoal.Content;
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.Backend.Workout.WorkoutCollection.Content.Container;
using Sydenor.UI.Achievement.Tiles;
using Sydenor.UI.Challenge.Tiles;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Common.Views;
using Sydenor.UI.Event.Tiles;
using Sydenor.UI.Friend.Tiles;
using Sydenor.UI.GlobalChallenge.Tiles;
using Sydenor.UI.LongTermChallenge.Tiles;
using Sydenor.UI.NewContent.Tiles;
using Sydenor.UI.Quest.Tiles;
using Sydenor.UI.Route.Tiles;
using Sydenor.UI.TrainingPlan.Tiles;
using Sydenor.UI.Workout.Tiles;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Common.Content.SwimLane
{
    public class TileRecyclingFactory : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and not cleared by the code shown here; with more than one instance, the
        /// last one to wake wins.
        /// </summary>
        public static TileRecyclingFactory Instance { get; private set; }
        private Transform poolTransform;
        /// <summary>
        /// Pooled tiles keyed by the short class name of the view, with each list used first in,
        /// first out.
        /// </summary>
        private Dictionary<string, LinkedList<BaseTileView>> typePool;
        /// <summary>
        /// Pending tile builds in request order, with at most one per container, since each new
        /// request for a container removes its older ones.
        /// </summary>
        private Queue<ITileLoadRequest> requests;
        private ICancellationManager cancellationManager;

        private void Awake()
        {
            Instance = this;
            typePool = new Dictionary<string, LinkedList<BaseTileView>>();
            requests = new Queue<ITileLoadRequest>();
            // The pool parent is inactive, so tiles parked under it are not shown even though they
            // stay active themselves.
            poolTransform = new GameObject("tilePool").transform;
            poolTransform.parent = transform;
            poolTransform.gameObject.SetActive(false);
            cancellationManager = IoC.Get<ICancellationManager>();
        }

        private void Update()
        {
            CheckRequests();
        }

        private void CheckRequests()
        {
            // Handling one request per frame spreads tile building over several frames; an empty
            // queue does nothing.
            if (!requests.TryDequeue(out var request))
            {
                return;
            }

            // When the user operation token is cancelled, all pending requests are dropped,
            // including the one just dequeued, and their containers keep whatever tile they show.
            if (cancellationManager.GetUserOperationToken().IsCancellationRequested)
            {
                requests.Clear();
                return;
            }

            // Run fills the tile; the swap then pools whatever the slot held, normally the
            // placeholder put in by RequestTileUpdate.
            var viewTile = request.Run(this);
            SwapTile(request.Container, viewTile);
        }

        //wrapper for now
        private void SwapTile(TileContainerView container, BaseTileView tile)
        {
            InsertIntoPool(container.SwapTile(tile));
        }

        private void AbortAllActionsForContainer(TileContainerView container)
        {
            // Rebuilds the queue, keeping the order of requests for other containers.
            requests = new Queue<ITileLoadRequest>(requests.Where(x => x.Container != container));
        }

        private void InsertIntoPool(BaseTileView tile)
        {
            // SwapTile returns null when the slot was empty, and there is nothing to pool.
            if (tile == null)
            {
                return;
            }

            var typeName = tile.GetType().Name;
            if (!typePool.TryGetValue(typeName, out var tiles))
            {
                tiles = new LinkedList<BaseTileView>();
                typePool.Add(typeName, tiles);
            }

            // The tile stays active with its behaviours enabled, so it is ready as soon as it is
            // taken out. The inactive parent hides it, the fixed position moves it out of the way,
            // and clearing the background keeps an old image from showing on reuse.
            tile.Parent = poolTransform;
            tiles.AddLast(tile);
            tile.Active = true;
            tile.GetComponents<Behaviour>().ForEach(x => x.enabled = true);
            tile.Position = new Vector2(10001, 10001);
            tile.ClearBackgroundImage();
        }

        private bool TryGetTileFromPool<TTileView>(ITileContainer data, out BaseTileView tile)
            where TTileView : BaseTileView
        {
            // Looking up by the short name matches the key InsertIntoPool takes from
            // GetType().Name, so a tile is reused only for the same class name.
            typePool.TryGetValue(typeof(TTileView).Name, out var links);
            if (links == null || links.Count == 0)
            {
                tile = null;
                return false;
            }

            // Takes the oldest pooled tile, since InsertIntoPool appends at the end.
            tile = links.First.Value;
            links.RemoveFirst();
            return true;
        }

        private BaseTileView GetTile<TTileView>(ITileContainer data)
            where TTileView : BaseTileView
        {
            if (TryGetTileFromPool<TTileView>(data, out var tile))
            {
                return tile;
            }

            // When the pool is empty, a new tile is created under the hidden pool parent and named
            // after its class; it reaches the screen only when a container swaps it in.
            return UIRect.Create<TTileView>(poolTransform, typeof(TTileView).Name);
        }

        private BaseTileView UpdateTileInternal<TContainer, TTileView>(TileContainerView container, ITileContainer data)
            where TContainer : ITileContainer where TTileView : BaseTileView
        {
            var tile = GetTile<TTileView>(data);
            // Tiles that do not implement ISettableTile for this data type come back unfilled. The
            // unit system falls back to its default when there is no profile manager or user.
            if (tile is ISettableTile<TContainer> settable)
            {
                settable.Set((TContainer) data, IoC.Get<IUserProfileManager>()?.GetUser()?.UnitSystem ?? default);
            }

            return tile;
        }

        public void RequestTileUpdate(TileContainerView container, ITileContainer data)
        {
            // Order matters: old requests for this container are dropped before the placeholder
            // goes in, so a request still queued cannot replace the placeholder with stale data.
            AbortAllActionsForContainer(container);
            SwapForPlaceholder(container);

            // Null data leaves the container with the placeholder and queues nothing.
            if (data == null)
            {
                return;
            }

            ITileLoadRequest request;

            // Cases are tested top to bottom, so a data object that matches more than one case
            // gets the earlier case's view.
            switch (data)
            {
                case ShowMoreTileContainer _:
                    request =
                        new TileLoadRequest<ShowMoreTileContainer, MoreTileView>(container, data);
                    
                    break;
                case RouteTileContainer _:
                    request =
                        new TileLoadRequest<RouteTileContainer, RouteTileView>(container, data);
                    
                    break;
                case RouteCollectionTileContainer _:
                    request =
                        new TileLoadRequest<RouteCollectionTileContainer, RouteCollectionTileView>(container, data);
                    
                    break;
                case WorkoutTileContainer _:
                    request = new TileLoadRequest<WorkoutTileContainer, WorkoutTileView>(container, data);
                    
                    break;
                case WorkoutCollectionTileContainer _:
                    request = new TileLoadRequest<WorkoutCollectionTileContainer, WorkoutCollectionTileView>(container,
                        data);
                    
                    break;
                case TrainingPlanTileContainer _:
                    request =
                        new TileLoadRequest<TrainingPlanTileContainer, TrainingPlanTileView>(container, data);
                    
                    break;
                case PromoTileContainer _:
                    request = new TileLoadRequest<PromoTileContainer, PromoTileView>(container, data);
                    
                    break;
                case CustomTileContainer customContainer:
                    request = new TileLoadRequest<CustomTileContainer, CustomTileView>(container, data);
                    
                    break;
                case ChallengeTileContainer _:
                    request =
                        new TileLoadRequest<ChallengeTileContainer, ChallengeTileView>(container, data);
                    
                    break;
                case TrialChallengeTileContainer _:
                    request = new TileLoadRequest<TrialChallengeTileContainer, TrialChallengeTileView>(container, data);
                    
                    break;
                case TrialChallengeTaskTileContainer _:
                    request = new TileLoadRequest<TrialChallengeTaskTileContainer, TrialChallengeTaskTileView>(
                        container,
                        data);
                    break;
                case TrialChallengeRewardTileContainer _:
                    request =
                        new TileLoadRequest<TrialChallengeRewardTileContainer, TrialChallengeRewardTileView>(container,
                            data);
                    
                    break;
                case GlobalChallengeTileContainer _:
                    request =
                        new TileLoadRequest<GlobalChallengeTileContainer, GlobalChallengeTileView>(container, data);
                    
                    break;
                case GlobalChallengeStageTileContainer _:
                    request = new TileLoadRequest<GlobalChallengeStageTileContainer, GlobalChallengeStageTileView>(
                        container, data);
                    
                    break;
                case EventInvitationTileContainer _:
                    request =
                        new TileLoadRequest<EventInvitationTileContainer, EventInvitationTileView>(container, data);
                    
                    break;
                case EventTileContainer _:
                    request = new TileLoadRequest<EventTileContainer, EventTileView>(container, data);
                    
                    break;
                case QuestLogTileContainer _:
                    request = new TileLoadRequest<QuestLogTileContainer, QuestLogTileView>(container, data);
                    
                    break;
                // One container type maps to two views, picked by the flag when the request is
                // made; the two views pool separately by class name.
                case WeeklyGoalsTileContainer goalsTileContainer:
                    if (goalsTileContainer.UseDetailTileView)
                    {
                        request = new TileLoadRequest<WeeklyGoalsTileContainer, WeeklyGoalsDetailTileView>(container, data);
                    }
                    else
                    {
                        request = new TileLoadRequest<WeeklyGoalsTileContainer, WeeklyGoalsTileView>(container, data);
                    }
                    
                    break;
                case FriendTileContainer friendTileContainer:
                    if (friendTileContainer.Online)
                    {
                        request = new TileLoadRequest<FriendTileContainer, OnlineFriendTileView>(container, data);
                    }
                    else
                    {
                        request = new TileLoadRequest<FriendTileContainer, OfflineFriendTileView>(container, data);
                    }

                    break;
                case AchievementTileContainer _:
                    request = new TileLoadRequest<AchievementTileContainer, AchievementTileView>(container, data);
                    break;

                case AchievementRewardTileContainer _:
                    request =
                        new TileLoadRequest<AchievementRewardTileContainer, AchievementRewardTileView>(container, data);
                    
                    break;
                case NewContentGarageItemTileContainer _:
                    request =
                        new TileLoadRequest<NewContentGarageItemTileContainer, GarageItemTileView>(container, data);
                    
                    break;
                case LongTermChallengeTileContainer _:
                    request =
                        new TileLoadRequest<LongTermChallengeTileContainer, LongTermChallengeTileView>(container, data);
                    
                    break;
                default:
                    request = null;
                    break;
            }

            // Unknown data types throw after the old requests are dropped and the placeholder is
            // in place, so the container keeps showing it.
            if (request == null)
            {
                throw new ArgumentOutOfRangeException(nameof(data), "Tile factory wasn't able to provide tile");
            }

            requests.Enqueue(request);
        }
        
        public void RequestInitWithPlaceholder(TileContainerView container)
        {
            // The placeholder goes in at once rather than through the queue; the tile it replaces,
            // if any, goes to the pool.
            SwapTile(container, GetTile<PlaceholderTileView>(null));
        }

        public void OnContainerDestroy(TileContainerView container, BaseTileView tileToRecycle)
        {
            AbortAllActionsForContainer(container);
            InsertIntoPool(tileToRecycle);
        }

        public void OnContainerDisable(TileContainerView container, BaseTileView tileToRecycle)
        {
            AbortAllActionsForContainer(container);
            // Recycling waits for the end of the frame because the container may be enabled again
            // within the same frame.
            StartCoroutine(TryToRecycle(container, tileToRecycle));
        }

        private IEnumerator TryToRecycle(TileContainerView container, BaseTileView tileToRecycle)
        {
            yield return new WaitForEndOfFrame();

            // For a destroyed container, the tile is not pooled here.
            if (container.IsDestroyed())
            {
                yield break;
            }

            // A container that is active again keeps its tile.
            if (container.ActiveInHierarchy)
            {
                yield break;
            }

            OnContainerDestroy(container, tileToRecycle);
        }

        private void SwapForPlaceholder(TileContainerView container)
        {
            // Only a non-null tile that is not already a placeholder is swapped. An empty slot
            // gets no placeholder here, and a placeholder is never swapped for another one.
            if (container.GetCurrentTile() != null &&
                container.GetCurrentTile().GetType().Name != typeof(PlaceholderTileView).Name)
            {
                InsertIntoPool(container.SwapTile(GetTile<PlaceholderTileView>(null)));
            }
        }

        /// <summary>
        /// Captures the data and view types when the request is queued, so Run can later call the
        /// generic UpdateTileInternal with them.
        /// </summary>
        private class TileLoadRequest<TContainer, TTileView> : ITileLoadRequest
            where TContainer : ITileContainer where TTileView : BaseTileView
        {
            public TileLoadRequest(TileContainerView container, ITileContainer data)
            {
                Container = container;
                Data = data;
            }

            public TileContainerView Container { get; set; }
            public ITileContainer Data { get; set; }

            public BaseTileView Run(TileRecyclingFactory factory)
            {
                return factory.UpdateTileInternal<TContainer, TTileView>(Container, Data);
            }
        }

        private interface ITileLoadRequest
        {
            TileContainerView Container { get; }
            BaseTileView Run(TileRecyclingFactory factory);
        }
    }
}
