/*
 * Shows one friend's detail panel as an overlay pinned to the right edge of the screen. Awake
 * attaches the overlay controller and resolves the analytics factory, Initialize builds the panel
 * view and forwards its navigation-refresh requests, and Start wires the panel's close action to
 * the overlay. SetAddress then feeds the screen: it accepts only a FriendDetailScreenAddress,
 * rebuilds analytics data for it, notifies the controller and hands the friend's uid to the
 * panel's controller. Layout gives the panel a fixed width and the full height.
 */
using System;
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Challenge.Content;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Messages;
using Sydenor.Backend.Event.Content;
using Sydenor.Backend.Friend.Content;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.Workout.Content;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using PeldaRia.Analytics;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Friend.Dialogs
{
    /**
     * Overlay screen for Friend Detail panel
     */
    public class FriendDetailOverlayScreen : OverlayScreenWithNavigation, IAddressableScreen, IScaling<DashboardScaling>
    {
        private const int DetailPanelWidth = 1280;

        private FriendDetailPanelView friendDetailPanelView;

        private IViewAnalyticDataFactory viewAnalyticDataFactory;
        private IAddressableViewAnalyticsData analyticsData;
        private OverlayScreenController controller;

        public IScreenAddress Address { get; private set; }

        public override IAddressableViewAnalyticsData AnalyticPath => analyticsData;

        protected override void Awake()
        {
            base.Awake();

            controller = this.AddComponent<OverlayScreenController>();
            viewAnalyticDataFactory = Caliburn.Micro.IoC.Get<IViewAnalyticDataFactory>();
        }

        protected override void Start()
        {
            base.Start();

            // Needs the panel view that Initialize creates to exist by now; Close is assigned so
            // the panel can dismiss this overlay itself.
            friendDetailPanelView.OnClose = Close;
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Design3.Background.Overlay;
            CloseOnEscape = true;

            friendDetailPanelView = friendDetailPanelView.Create(transform, "friendDetailPanelView");
            // Lets the panel ask this screen to refresh navigation when its own content changes.
            friendDetailPanelView.NeedsUpdateNavigation = () => NeedsUpdateNavigation = true;
        }

        public void SetAddress(IScreenAddress address)
        {
            var targetAddress = address as FriendDetailScreenAddress;

            if (targetAddress == null)
            {
                throw new ArgumentOutOfRangeException(nameof(address),
                    "For " + GetType().Name + " expected " + nameof(FriendDetailScreenAddress) +
                    " but got " + address.GetType().Name);
            }

            Address = targetAddress;

            // Uses the factory and controller set in Awake, so SetAddress must not be called
            // before Awake has run; analytics are rebuilt for each new address.
            analyticsData = viewAnalyticDataFactory.ScreenAnalyticsData(Address);

            controller.OnAddressChanged();

            friendDetailPanelView.Controller.Set(targetAddress.FriendFirebaseUid);

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The panel takes the full overlay height and is right-aligned: with a Width of 1920
            // its Right is 1920, so its left edge sits at 640.
            friendDetailPanelView.Size = new Vector2(DetailPanelWidth, Height);
            friendDetailPanelView.Right = Width;
        }

        protected override void InnerNavigation(UINavigation navigation)
        {
            friendDetailPanelView.UpdateNavigation(navigation);
        }
    }
}
