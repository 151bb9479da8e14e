/*
 * Shows a list of nearby riders as rows between a black header and a half-transparent footer, and
 * sizes and places the rows from each row's animated Order. Callers push each rider through
 * AddOrUpdateRider and drop it with RemoveRider. Rows live in activeItems, keyed by rider id, and
 * a removed row is either parked on a recycle stack, which is capped at Controller.DisplayLimit,
 * or destroyed. Every update marks the layout dirty, and LayoutChildren then sets the panel height
 * and moves, squashes or skips each row. The NearbyRidersController added in Awake supplies the
 * modes, units, display limit and callbacks.
 */
using Sydenor.Backend.User;
using Sydenor.Backend.Translation;
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.Backend.Career;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.NearbyRiders
{
    public abstract class NearbyRidersViewBase : UIView
    {
        /// <summary>
        /// The frame is looked up by this name with GameObject.Find across the whole scene, so at
        /// most one highlight frame is reused for whichever row is followed.
        /// </summary>
        private const string HighlightFrameSprite = @"Images/Backgrounds/frame";
        private const string HighlightFrameName = "highlight";
        
        /// <summary>
        /// The row height of 44 is written directly in LayoutChildren, and these values only give
        /// the panel width and the fixed strips added above and below the rows.
        /// </summary>
        private const int DefaultWidth = 200;
        private const int HeaderHeight = 36;
        private const int FooterHeight = 18;

        private UILabel headerLabel;
        private UIView headerView;
        private UIView footerView;

        /// <summary>
        /// A rider id appears here at most once, because AddOrUpdateRider looks it up before
        /// adding.
        /// </summary>
        private Dictionary<int, RiderView> activeItems = new Dictionary<int, RiderView>();
        /// <summary>
        /// RemoveRider pushes only while the stack holds fewer than Controller.DisplayLimit rows,
        /// so the pool never grows past that limit.
        /// </summary>
        private Stack<RiderView> recycledItems = new Stack<RiderView>();

        protected abstract int DefaultItemDisplayLimit { get; }
        public abstract int GetItemDisplayLimit(float globalScale);
        public NearbyRidersController Controller { get; protected set; }

        /// <summary>
        /// In spectator mode each new row gets a Button whose handler reads RiderFirebaseUid when
        /// clicked, so a recycled row reports the rider it shows now; the button stays on the row
        /// across reuse.
        /// </summary>
        public RiderView CreateRiderView()
        {
            var view = UIRect.Create<RiderView>(transform, null);

            if (Controller.SpectatorMode)
            {
                var button = view.AddComponent<Button>();
                button.onClick.AddListener(() =>
                {
                    Controller.RiderViewClickedAction?.Invoke(view.RiderFirebaseUid);
                });
            }

            return view;
        }

        protected override void Awake()
        {
            base.Awake();
            // Controller is read without null checks in CreateRiderView, Start, RemoveRider and
            // LayoutChildren, so it has to exist from here on.
            Controller = AddComponent<NearbyRidersController>();
        }

        protected override void Start()
        {
            base.Start();
            // force language refresh
            headerLabel.Text = Controller.SpectatorMode ? I18n.Training.Get("nearby") : I18n.Training.Get("nearbyYou");
        }

        protected override void Initialize()
        {
            base.Initialize();

            Width = DefaultWidth;

            headerView = UIRect.Create<UIView>(transform, "headerView");
            headerView.Size = new Vector2(DefaultWidth, HeaderHeight);
            headerView.BackgroundColor = Colors.Black;
            headerView.CornerRadius = new Vector4(16, 16, 0, 0);

            // The text is filled in Start, once the controller's SpectatorMode is known.
            headerLabel = LabelFactory.Create(headerView.transform, string.Empty, 16);
            headerLabel.Color = Colors.White;

            footerView = UIRect.Create<UIView>(transform, "footerView");
            footerView.Size = new Vector2(DefaultWidth, FooterHeight);
            footerView.BackgroundColor = Colors.Black50;
            footerView.CornerRadius = new Vector4(0, 0, 16, 16);
        }

        /// <summary>
        /// A new rider takes a pooled row if one exists, else a new one. SetRiderItems runs only on
        /// that first assignment, while order, values and badge are refreshed on every call.
        /// </summary>
        public void AddOrUpdateRider(IRouteRider rider, int order, double distanceDifference, double value, SydenorAttribute valueAttribute, bool followedRider, bool groupRideLeader, CareerBadgeData careerBadge)
        {
            if (!activeItems.TryGetValue(rider.Id, out var riderView))
            {
                if (recycledItems.Count > 0)
                {
                    riderView = recycledItems.Pop();
                    riderView.Active = true;
                }
                else
                {
                    riderView = CreateRiderView();
                }

                riderView.SetRiderItems(rider, groupRideLeader);
                activeItems.Add(rider.Id, riderView);
            }

            if (followedRider)
            {
                // As the last sibling, the followed row is drawn on top of rows that overlap it
                // while orders animate.
                riderView.SetAsLastSibling();
            }

            riderView.UpdateOrder(order);
            riderView.UpdateValues(rider, distanceDifference, value, valueAttribute, Controller.UnitSystem, Controller.PowerUnit, followedRider, groupRideLeader);
            riderView.SetLevelBadge(careerBadge);

            // This runs after UpdateValues, which repaints BackgroundColor from Order parity on
            // every call, so the followed row's highlight and the Strava color are applied last
            // and stay visible.
            if (followedRider)
            {
                HighlightFollowedRider(riderView);

                if (Controller.OnlineRaceMode)
                {
                    SetFollowedRiderRank(rider.Id, riderView);
                }
            }
            else if (rider is StravaRider)
            {
                riderView.BackgroundColor = Colors.Strava;
                riderView.AvatarView.Active = true;
                riderView.RiderRankLabel.Active = false;
            }
            else
            {
                // Restores the avatar and hides the rank label, undoing UpdateRank if this row was
                // shown as the followed one before.
                riderView.AvatarView.Active = true;
                riderView.RiderRankLabel.Active = false;
            }

            NeedsLayoutChildren = true;
        }

        public void RemoveRider(int id)
        {
            RiderView riderView;
            if (activeItems.TryGetValue(id, out riderView))
            {
                activeItems.Remove(id);
                if (recycledItems.Count < Controller.DisplayLimit)
                {
                    // The shared frame is removed before pooling so that a reused row does not
                    // carry it.
                    RemoveViewHighlight(riderView);
                    riderView.Active = false;
                    recycledItems.Push(riderView);
                }
                else
                {
                    Destroy(riderView.gameObject);
                }
            }
        }
        
        private void SetFollowedRiderRank(int riderId, RiderView view)
        {
            // If the callback is unset or returns null, the row keeps whatever avatar or rank it
            // showed.
            var rank = Controller.GetOnlineRaceRiderRankFunc?.Invoke(riderId, string.Empty, GenderFilter.All);
            if (rank != null)
            {
                view.UpdateRank((int) rank);
            }
        }

        private void HighlightFollowedRider(RiderView view)
        {
            if (Controller.SpectatorMode)
            {
                // The first call creates the frame under the followed row; later calls find it by
                // name, recolor it and move it under the current followed row.
                var existingHighlight = GetHighlightFrameGameObject();

                var highlightFrame = existingHighlight == null
                    ? UIRect.Create<UIImage>(view.transform, HighlightFrameName)
                    : existingHighlight.GetComponent<UIImage>();
                
                if (existingHighlight == null)
                {
                    highlightFrame.Size = view.Size;
                    highlightFrame.Sprite = Resources.Load<Sprite>(HighlightFrameSprite);
                    highlightFrame.Layout(0.5f, 0.5f, 0.5f, 0.5f);
                }

                highlightFrame.Color = view.AvatarView.BackgroundColor;
                highlightFrame.Parent = view.transform;
            }
            else
            {
                view.BackgroundColor = Colors.Blue;
            }
        }

        private void RemoveViewHighlight(RiderView riderView)
        {
            if (!Controller.SpectatorMode)
            {
                return;
            }
            
            var highlightGameObject = GetHighlightFrameGameObject();
            if (highlightGameObject == null)
            {
                return;
            }
            
            // The frame is destroyed only when this row is its parent, so a frame already moved to
            // another followed row is left alone.
            if (riderView.transform.Equals(highlightGameObject.transform.parent.transform))
            {
                Destroy(highlightGameObject);
            }
        }
        
        public GameObject GetHighlightFrameGameObject()
        {
            return GameObject.Find(HighlightFrameName);
        }

        public void Hide()
        {
            Active = false;
        }

        public void Show()
        {
            Active = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var displayLimit = Controller.DisplayLimit;

            // Example: with a limit of 5 and 7 rows, listHeight = 5 * 44 = 220 and Height = 36 +
            // 220 + 18 = 274.
            var listHeight = Mathf.Min(displayLimit, activeItems.Count) * 44;

            Height = HeaderHeight + listHeight + FooterHeight;

            headerLabel.Size = headerView.Size;
            headerLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f);

            var contentOffset = new Vector2(headerView.Position.x, headerView.Position.y + HeaderHeight);

            foreach (var pair in activeItems)
            {
                var view = pair.Value;
                var order = view.Order;

                // A row more than one slot outside the visible range is skipped, so it keeps its
                // last position and scale.
                if (order < -1 || order > displayLimit + 1)
                {
                    continue;
                }

                // A row at or past the last slot shrinks vertically as it slides out. With a limit
                // of 5, order 4.5 sits at y 198 with scale 1 - 0.5 = 0.5, and order 5 has scale 0.
                if (order > displayLimit - 1)
                {
                    view.Position = contentOffset + new Vector2(0, 44f * order);
                    view.Scale = new Vector3(1, Mathf.Max(1 - (order - displayLimit + 1), 0), 1);
                }
                else if (order >= 0)
                {
                    view.Position = contentOffset + new Vector2(0, 44f * order);
                    view.Scale = Vector3.one;
                }
                else
                {
                    // A row with order between -1 and 0 stays pinned at the top and grows from
                    // scale 0 at -1 to full height at 0; -0.5 gives 0.5.
                    view.Position = contentOffset + new Vector2(0, 0);
                    view.Scale = new Vector3(1, Mathf.Max(order + 1, 0), 1);
                }
            }

            // The footer follows the rows actually counted in listHeight, not the rows that are
            // animating in or out.
            footerView.Position = new Vector2(0, contentOffset.y + listHeight);
        }
    }
}
