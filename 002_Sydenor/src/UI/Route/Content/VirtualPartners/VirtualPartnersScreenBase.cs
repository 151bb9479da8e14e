/*
 * Shared two-column layout for choosing virtual partners for a route. On the left, a filter bar
 * sits above the list of available partners. On the right, a header sits above the list of chosen
 * ones. Awake attaches a VirtualPartnersScreenController, and Initialize hands it both list
 * controllers. It also routes the filter's order and search actions to it. The controller later
 * drives the empty label and the waiting indicator through SetEmptyLabel and SetWaitingIndicator.
 * SetAddress accepts only a partner-selection address and passes its route id on. Subclasses
 * supply just the title view.
 */
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.Screens;
using UnityEngine;
using PeldaRia.Analytics;
using System;
using Sydenor.Backend.AnalyticsNew.Common;

namespace Sydenor.UI.Route.Content.VirtualPartners
{
    public abstract class VirtualPartnersScreenBase : BaseScreen, IAddressableScreen
    {
        protected TitleViewBase titleView;
        protected VirtualPartnersListView availablePartnersList;
        protected VirtualPartnersFilterView availablePartnersFilter;
        protected VirtualPartnersListView selectedPartnersList;

        private UIView selectedPartnersHeader;
        private UILabel selectedPartnersTitle;
        private UIWaitingIndicatorView waitingIndicator;
        private UILabel emptyLabel;

        private IViewAnalyticDataFactory viewAnalyticDataFactory;
        private IAddressableViewAnalyticsData analyticsData;

        /// <summary>
        /// This is set in Awake and read throughout Initialize, so Awake must run first.
        /// </summary>
        private VirtualPartnersScreenController Controller { get; set; }
        
        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<VirtualPartnersScreenController>();
            viewAnalyticDataFactory = IoC.Get<IViewAnalyticDataFactory>();
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();
            CloseOnEscape = true;

            titleView = CreateTitleView();
            titleView.SetTitle(I18n.Dashboard.Get("virtualPartnersTitle"));
            titleView.CloseButtonAction = Close;

            availablePartnersList = UIRect.Create<VirtualPartnersListView>(transform);
            availablePartnersList.Size = new Vector2(460, 536);
            availablePartnersList.CornerRadius = new Vector4(0, 0, 16, 16);
            availablePartnersList.MaskChildren = true;
            availablePartnersList.BackgroundColor = Colors.White25;
            // Assigning the list controller through this property makes the screen controller wire
            // the list's selection and paging callbacks.
            Controller.AvailableVirtualPartnersController = availablePartnersList.Controller;

            selectedPartnersList = UIRect.Create<VirtualPartnersListView>(transform);
            selectedPartnersList.Size = new Vector2(460, 536);
            selectedPartnersList.CornerRadius = new Vector4(0, 0, 16, 16);
            selectedPartnersList.MaskChildren = true;
            selectedPartnersList.BackgroundColor = Colors.White25;
            Controller.SelectedVirtualPartnersController = selectedPartnersList.Controller;

            availablePartnersFilter = UIRect.Create<VirtualPartnersFilterView>(transform);
            availablePartnersFilter.Size = new Vector2(460, 112);
            availablePartnersFilter.CornerRadius = new Vector4(16, 16, 0, 0);
            availablePartnersFilter.OrderAction = Controller.SetOrder;
            availablePartnersFilter.SearchAction = Controller.Search;

            selectedPartnersHeader = UIRect.Create<UIView>(transform);
            selectedPartnersHeader.BackgroundColor = Colors.VirtualPartnersBackgroundGray;
            selectedPartnersHeader.CornerRadius = new Vector4(16, 16, 0, 0);
            selectedPartnersHeader.Size = new Vector2(460, 64);

            selectedPartnersTitle = LabelFactory.Create(selectedPartnersHeader.transform, 25);
            selectedPartnersTitle.Text = I18n.Dashboard.Get("virtualPartnersSelectedTitle");
            selectedPartnersTitle.Size = new Vector2(selectedPartnersHeader.Width - 32, 32);
            selectedPartnersTitle.Alignment = TextAnchor.MiddleLeft;
            selectedPartnersTitle.Color = Colors.White;

            // emptyLabel shows up when filter is set to a text which isn't present in the profiles names
            emptyLabel = LabelFactory.Create(availablePartnersList.transform, 19);
            emptyLabel.name = "emptyLabel";
            emptyLabel.Text = I18n.Dashboard.Get("virtualPartnersNoResults");
            emptyLabel.Size = selectedPartnersList.Size;
            emptyLabel.Alignment = TextAnchor.MiddleCenter;
            emptyLabel.Color = Colors.White;
            
            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            // The spinner is attached to the available list, the only list filled by page loads.
            waitingIndicator.SetTarget(availablePartnersList);
        }

        public void SetEmptyLabel(bool show)
        {
            emptyLabel.Active = show;
        }

        public void SetWaitingIndicator(bool show)
        {
            if (show)
                waitingIndicator.Show();
            else
                waitingIndicator.Hide();
        }

        protected abstract TitleViewBase CreateTitleView();

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleView.Width = Width;

            // The two columns sit 24 apart around the centre line, e.g. with Width 1280 the left
            // column ends at 628 and the right column starts at 652.
            availablePartnersFilter.Right = Width / 2 - 12;
            availablePartnersFilter.Top = titleView.GetHeight();

            availablePartnersList.Right = availablePartnersFilter.Right;
            // Each list's top edge sits 2 below the bottom of the element above it, so the two
            // overlap slightly where their rounded corners meet.
            availablePartnersList.Top = availablePartnersFilter.Bottom - 2;
            // The list stretches to 50 above the screen bottom, e.g. with a title height of 80 the
            // filter spans 80 to 192, the list starts at 190, and on an 800-high screen it is 560
            // high.
            availablePartnersList.Height = Height - availablePartnersList.Top - 50f; 
            // The empty-results label is resized to the list each pass, so it stays centred over
            // the list as it grows or shrinks.
            emptyLabel.Size = availablePartnersList.Size;

            selectedPartnersHeader.Left = Width / 2 + 12;
            selectedPartnersHeader.Top = titleView.GetHeight();

            selectedPartnersList.Left = selectedPartnersHeader.Left;
            selectedPartnersList.Top = selectedPartnersHeader.Bottom - 2;
            selectedPartnersList.Height = Height - selectedPartnersList.Top - 50f;

            // The title is parented to the header, so half the header size centres it inside the
            // header.
            selectedPartnersTitle.Center = selectedPartnersHeader.Size / 2;
        }

        public IScreenAddress Address { get; private set; }

        public void SetAddress(IScreenAddress address)
        {
            // Any other address type, including null, fails the pattern match and throws
            // ArgumentOutOfRangeException.
            if (!(address is VirtualPartnerSelectionScreenAddress vpSelectionScreenAddress))
            {
                throw new ArgumentOutOfRangeException(
                    paramName: nameof(vpSelectionScreenAddress),
                    message: $"For {GetType().Name} is expected address of type {nameof(VirtualPartnerSelectionScreenAddress)}"
                );
            }

            Address = address;
            // Analytics data must exist before OnAddressChanged, because that call may send a
            // screen view that reads AnalyticPath.
            analyticsData = viewAnalyticDataFactory.ScreenAnalyticsData(Address);
            Controller.OnAddressChanged();
            Controller.SelectedRouteId = vpSelectionScreenAddress.RouteId;
            NeedsLayoutChildren = true;
        }

        public override IAddressableViewAnalyticsData AnalyticPath => analyticsData;
    }
}
