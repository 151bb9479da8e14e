/*
 * The base start-list screen. The left column holds the filter bar above the racer list; the right
 * column holds the shared 3D rider model and a detail panel. Initialize connects the
 * StartListScreenController added in Awake to the list's controller and the filter callbacks.
 * Selecting a racer fills the detail panel and asks the controller to load that rider's setup, and
 * ShowUserSetup renders a setup behind its own spinner. Subclasses supply the title view and may
 * override BottomMargin.
 */
using Sydenor.Backend.Avatar.Model;
using PeldaRia.UI;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using System.Threading.Tasks;
using UnityEngine;

namespace Sydenor.UI.Event.StartList
{
    public abstract class StartListScreenBase : BaseScreen
    {
        private StartListUserDetailView userDetailView = null!;
        protected TitleViewBase titleView = null!;
        protected RacersListView racersListView = null!;
        protected UIRect rightColumnRect = null!;
        protected UIWaitingIndicatorView waitingIndicator = null!;
        protected UIRect waitingIndicatorAvatarRect = null!;
        protected UIWaitingIndicatorView waitingIndicatorAvatar = null!;
        protected RenderedRiderModelView modelView = null!;

        public RacersFilterView RacersFilterView { get; private set; } = null!;
        public StartListScreenController Controller { get; private set; } = null!;
        /// <summary>
        /// Space kept free below the list; subclasses can change it.
        /// </summary>
        protected virtual int BottomMargin { get; } = 88;

        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<StartListScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            CreateBackgroundImage();
            CloseOnEscape = true;

            titleView = CreateTitleView();
            titleView.SetTitle(I18n.Dashboard.Get("onlineRacesStartList"));
            titleView.CloseButtonAction = Close;

            racersListView = global::PeldaRia.UI.UIRect.Create<RacersListView>(this.transform);
            racersListView.Size = new Vector2(447, 536);
            racersListView.CornerRadius = new Vector4(0, 0, 16, 16);
            racersListView.MaskChildren = true;
            racersListView.BackgroundColor = Colors.White25;
            // The handler indexes the controller's Data by row alone, since the list has a single
            // section.
            racersListView.OnItemSelected.AddListener(OnRacerListItemSelected);
            Controller.RacersListViewController = racersListView.Controller;

            RacersFilterView = global::PeldaRia.UI.UIRect.Create<RacersFilterView>(this.transform);
            RacersFilterView.Size = new Vector2(447, 44);
            RacersFilterView.CornerRadius = new Vector4(16, 16, 0, 0);
            RacersFilterView.OrderAction = Controller.SetOrder;
            RacersFilterView.OrderTypeAction = Controller.SetOrderType;
            RacersFilterView.SearchAction = Controller.Search;

            rightColumnRect = global::PeldaRia.UI.UIRect.Create<UIRect>(this.transform);
            rightColumnRect.name = nameof(rightColumnRect);

            // The model view is a shared instance moved into this screen's right column, and it
            // stays hidden until a setup has loaded.
            modelView = RenderedRiderModelView.SharedInstance;
            modelView.Parent = rightColumnRect.transform;
            modelView.Active = false;
            modelView.RaycastTarget = false;

            userDetailView = global::PeldaRia.UI.UIRect.Create<StartListUserDetailView>(rightColumnRect.transform);
            userDetailView.Size = new Vector2(447, 116);
            userDetailView.name = nameof(userDetailView);

            waitingIndicator = global::PeldaRia.UI.UIRect.Create<UIWaitingIndicatorView>(transform);
            // The main indicator covers the whole screen, while the avatar indicator covers only
            // the model area laid out below.
            waitingIndicator.SetTarget(this);

            waitingIndicatorAvatarRect = global::PeldaRia.UI.UIRect.Create<UIRect>(rightColumnRect.transform);
            waitingIndicatorAvatar = global::PeldaRia.UI.UIRect.Create<UIWaitingIndicatorView>(waitingIndicatorAvatarRect.transform);

            waitingIndicatorAvatar.SetTarget(waitingIndicatorAvatarRect);
            waitingIndicatorAvatar.BackgroundColor = Color.clear;
        }

        protected abstract TitleViewBase CreateTitleView();

        protected override void OnDestroy()
        {
            // The shared model is destroyed only while it is still parented here, so a model since
            // moved elsewhere is left alone.
            if (modelView != null && modelView.Parent == rightColumnRect.transform)
            {
                RenderedRiderModelView.DestroySharedInstanceImmediate();
            }

            base.OnDestroy();
        }

        private void OnRacerListItemSelected(int section, int row)
        {
            var racer = racersListView.Controller.Data[row];
            UpdateRightColumn(racer);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleView.Width = Width;

            // Left-column pieces end 10 units left of centre, and the right column starts 10 units
            // right of it. At width 1280 the filter's right edge is at 630 and the right column's
            // left edge at 650.
            this.RacersFilterView.Right = Width * 0.5f - 10;
            this.RacersFilterView.Top = titleView.Height;
            // The list fills the remaining height. For example, a height of 800 with an 80-high
            // title gives 800 - 80 - 44 - 88 = 588.
            racersListView.Height = Height - titleView.Height - this.RacersFilterView.Height - this.BottomMargin;
            racersListView.Right = Width * 0.5f - 10;
            racersListView.Top = this.RacersFilterView.Bottom;

            // The right column spans the filter and list together, so the model lines up with the
            // whole left column.
            rightColumnRect.Size = new Vector2(racersListView.Width, this.RacersFilterView.Height + racersListView.Height);
            rightColumnRect.Left = Width * 0.5f + 10;
            rightColumnRect.Top = titleView.Height;

            modelView.Resize(racersListView.Width, racersListView.Height + this.RacersFilterView.Height);
            modelView.Position = new Vector2(0, 0);

            waitingIndicatorAvatarRect.Size = modelView.Size;
            waitingIndicatorAvatarRect.Position = modelView.Position;

            userDetailView.Layout(0, 1, 0, 1);
        }

        public virtual void ShowLoading(bool show)
        {
            if(show)
            {
                waitingIndicator.Show(Close);
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        private void UpdateRightColumn(EventRider racer)
        {
            userDetailView.SetUserData(racer);
            Controller.LoadUserSetup(racer.FirebaseUid);
        }

        public async Task ShowUserSetup(UserAvatarSetup userSetup)
        {
            // The model is hidden and the spinner shown while the setup loads.
            waitingIndicatorAvatar.Show();
            modelView.Active = false;

            await modelView.Setup(userSetup, default);

            // The screen can be destroyed during the await; returning early avoids touching
            // destroyed views.
            if (IsDestroyed())
            {
                return;
            }

            modelView.Active = true;
            waitingIndicatorAvatar.Hide();
        }

        public void UpdateOnDataLoad()
        {
            // Group rides get a different title, and layout is requested so the new text is
            // measured.
            if (Controller.EventData.Type == Sydenor.Backend.Event.Model.EventType.GroupRide)
            {
                titleView.SetTitle(I18n.Dashboard.Get("groupRideParticipants"));
                NeedsLayoutChildren = true;
            }
        }
    }
}
