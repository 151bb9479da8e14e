/*
 * Builds the ride settings side panel for a route: a ride-mode toggle bar, a separator, and a
 * vertically laid-out group of setting rows (AI buddy, virtual partners, ghost riders, reality
 * level, personal-record comparison), followed by the panel's ride and reset buttons. Every row
 * and button hands its input to the RideSettingsPanelViewController added in Awake, which owns the
 * RideSettings state and calls Refresh after changes. Refresh copies that state into the rows and
 * flags a relayout and a navigation rebuild. LayoutChildren then recomputes positions and scroll
 * height, and UpdateNavigation rewires controller focus around rows that are currently inactive.
 */
using Sydenor.Backend.Translation;
using System;
using System.Collections.Generic;
using global::PeldaRia.Analytics;
using global::PeldaRia.UI;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;
using global::PeldaRia.UI.ToggleBar;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Views;
using global::PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Component = UnityEngine.Component;

namespace Sydenor.UI.Route.Dialogs.RideSettings
{
    public class RideSettingsPanelView : SidePanelView, IAddressableAnalyticView
    {
        public const string RideSettingsPanelViewAddressComponentName = "RideSettingsPanelView";

        public RideSettingsPanelViewController Controller;
        
        /// <summary>
        /// Every child of rideSettingsRect in creation order, with the title label first.
        /// CreateItem uses its count to name new rows, and SetScrollViewHeight passes it to
        /// GetGroupHeight to size the scroll content.
        /// </summary>
        private readonly List<UIRect> rideSettingsContent = new List<UIRect>();
        private RideSettingsPlusMinusItem ghostRidersItem;
        private UILabel modeLabel;

        private UIToggleBar modeToggleBar;
        private PanelSwitchItem aIBuddyItem;
        private PanelSwitchItem personalRecordItem;
        private RideSettingsPlusMinusItem realityLevelItem;
        /// <summary>
        /// The layout group on rideSettingsRect, kept so SetScrollViewHeight can reuse its spacing.
        /// </summary>
        private VerticalLayoutGroup layout;

        private const string AddPartnerButton = "addPartner";
        private const string GhostRiderPlusButtonName = "ghostRiderPlus";
        private const string GhostRiderMinusButtonName = "ghostRiderMinus";
        private const string RealityLevelPlusButtonName = "realityLevelPlus";
        private const string RealityLevelMinusButtonName = "realityLevelMinus";
        private const string JustRideIconPath = "Images/Design3/RouteDetail/icon-just_ride";
        private const string TimeTrialIconPath = "Images/Design3/RouteDetail/icon-time_trial";

        private UILabel rideSettingsLabel;
        private UIRect rideSettingsRect;
        private RideSettingsButtonItem virtualPartnersItem;
        private UIView toggleSeparator;

        protected override void Awake()
        {
            base.Awake();
            // The controller's own Awake finds this view with GetComponent, so both components
            // live on the same GameObject and reference each other.
            Controller = this.AddComponent<RideSettingsPanelViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            modeLabel = LabelFactory.Design3.Create(ContentTransform, "modeLabel", LabelStyles.Uppercase20, Colors.Design3.Text.Default, I18n.Get("RideSettingsPanelModeLabel"));
            // Entry order fixes the indices: 0 is Just Ride and 1 is Time Trial, matching the
            // mapping in ToggleRideMode and the index chosen in Refresh.
            modeToggleBar = ToggleBarFactory.Design3.Create(ContentTransform, "modeToggleBar", Controller.ToggleRideMode,
                (JustRideIconPath, I18n.Dashboard.Get("trainingTypeJustRide")),
                (TimeTrialIconPath, I18n.Dashboard.Get("trainingTypeTimeTrial")));

            toggleSeparator = CreateSeparator(ContentTransform, SeparatorAnchor.None);

            // Rows created below are parented to this rect, and its vertical layout stacks them in
            // creation order; UpdateNavigation links them in that same top-to-bottom order.
            rideSettingsRect = UIRect.Create<UIRect>(ContentTransform, "rideSettingsRect");
            SetVerticalLayout(rideSettingsRect);
            rideSettingsLabel = LabelFactory.Design3.Create(rideSettingsRect.transform, "rideSettingsLabel", LabelStyles.Uppercase20, Colors.Design3.Text.Default, I18n.Get("RideSettingsPanelTitleLabel"));
            rideSettingsLabel.Alignment = TextAnchor.MiddleLeft;
            rideSettingsContent.Add(rideSettingsLabel);

            aIBuddyItem = CreateSwitchItem("dashboardAIBuddy", isOn => Controller.ToggleAIBuddy(isOn));

            // The partner count shown here only changes when the controller handles the selection
            // screen's update message and refreshes.
            virtualPartnersItem = CreateButtonItem("quickSettingsVirtualPartnersTitle", Controller.ShowVirtualPartnersScreen);
            virtualPartnersItem.SetAnalyticsButtonName(AddPartnerButton);

            ghostRidersItem = CreatePlusMinusItem("quickSettingsGhostRidersTitle", Controller.IncreaseGhostRidersCount, Controller.DecreaseGhostRidersCount);
            // These setters rename the button GameObjects, giving each plus and minus button a
            // distinct name.
            ghostRidersItem.SetPlusButtonAnalytics(GhostRiderPlusButtonName);
            ghostRidersItem.SetMinusButtonAnalytics(GhostRiderMinusButtonName);

            realityLevelItem = CreatePlusMinusItem("quickSettingsRealityLevelTitle", Controller.IncreaseRealityLevel, Controller.DecreaseRealityLevel);
            realityLevelItem.SetPlusButtonAnalytics(RealityLevelPlusButtonName);
            realityLevelItem.SetMinusButtonAnalytics(RealityLevelMinusButtonName);

            personalRecordItem = CreateSwitchItem("quickSettingsCompareWithPRTitle", isOn => Controller.TogglePersonalRecordComparison(isOn));
           
            SetButtonTexts(I18n.Get("RideSettingsPanelRideButton"), I18n.Get("RideSettingsPanelResetButton"));
        }
        
        protected override void OnResetButton()
        {
            Controller.ResetView();
        }

        protected override void OnActionButton()
        {
            Controller.StartRide();
        }

        public void Refresh()
        {
            // Maps RideMode back to a toggle index: TimeTrial selects 1 and any other mode selects
            // 0.
            modeToggleBar.SelectedIndex = Controller.RideSettings.RideMode == RideMode.TimeTrial ? 1 : 0;

            virtualPartnersItem.UpdateView(Controller.RideSettings.VirtualPartnersCount);
            
            // The ghost riders row is active only when RouteOverview.IsAr is true;
            // UpdateNavigation also skips it while it is inactive.
            ghostRidersItem.Active = Controller.RideSettings.RouteOverview.IsAr;
            ghostRidersItem.Value = Controller.RideSettings.GhostRidersCount.ToString();
            
            aIBuddyItem.Active = Controller.IsAIBuddyAvailable();
            // IsOn is written only while the row is active, and any AIBuddyMode other than Off
            // shows as on.
            if(aIBuddyItem.Active) aIBuddyItem.IsOn = Controller.RideSettings.AIBuddyMode != EtaRidersDifficulty.Off;

            // Reality level is hidden in time-trial mode. The stored fraction is scaled to a
            // percentage before formatting, e.g. 0.75 is formatted from 75.
            realityLevelItem.Hidden = Controller.RideSettings.RideMode == RideMode.TimeTrial;
            realityLevelItem.Value = Backend.Utils.Units.PercentFormatter.Format(Controller.RideSettings.RealityLevel * 100, UnitFormat.Style1);

            // A zero duration, which Set stores when no personal best was loaded, deactivates the
            // row; its value and switch state are then left as they were.
            var hasPr = Controller.RideSettings.PersonalRecord.TotalSeconds > 0;
            personalRecordItem.Active = hasPr;
            if (hasPr)
            {
                personalRecordItem.Value = TimeFormatter.Format(Controller.RideSettings.PersonalRecord.TotalSeconds, TimeFormat.Style1);
                personalRecordItem.IsOn = Controller.RideSettings.PersonalRecordComparisonEnabled;
            }
            
            // Row visibility may have changed, so positions, scroll height and the navigation
            // graph are all rebuilt.
            NeedsLayoutChildren = true;
            NeedsUpdateNavigation?.Invoke();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            modeLabel.Left = 80;
            modeLabel.Top = 40;

            modeLabel.Left = 80;
            modeLabel.Top = 40;

            // Blocks span the panel width minus an 80-unit margin on each side. Each block is
            // placed below the previous block's Bottom, so these assignments must stay in this
            // order.
            modeToggleBar.Width = Width - 160;
            modeToggleBar.Left = 80;
            modeToggleBar.Top = modeLabel.Bottom + 32;
            
            toggleSeparator.Top = modeToggleBar.Bottom + 40;

            rideSettingsRect.Top = toggleSeparator.Bottom + 40;
            rideSettingsRect.Width = Width - 160;
            rideSettingsRect.Left = 80;

            // This must come last because it reads toggleSeparator.Bottom, which the lines above
            // have just set.
            SetScrollViewHeight();
        }

        private void SetVerticalLayout(UIRect rect)
        {
            layout = rect.AddComponent<VerticalLayoutGroup>();
            // The group sets row widths but leaves each row's height alone. The same 32 spacing is
            // passed to GetGroupHeight when sizing the scroll view.
            layout.childControlWidth = true;
            layout.childControlHeight = false;
            layout.spacing = 32;
        }

        private PanelSwitchItem CreateSwitchItem(string localazyKey, UnityAction<bool> onValueChanged)
        {
            var item = CreateItem<PanelSwitchItem>(localazyKey);
            item.OnValueChanged.AddListener(onValueChanged);
            return item;
        }

        private RideSettingsButtonItem CreateButtonItem(string localazyKey, Action onClick)
        {
            var item = CreateItem<RideSettingsButtonItem>(localazyKey);
            item.OnClick(onClick);
            return item;
        }

        private RideSettingsPlusMinusItem CreatePlusMinusItem(string localazyKey, Action plus, Action minus)
        {
            var item = CreateItem<RideSettingsPlusMinusItem>(localazyKey);
            item.SetActions(plus, minus);
            return item;
        }

        private T CreateItem<T>(string localazyKey) where T : PanelSettingsItem
        {
            // Names come from the content count, so the first row is item1, because the title
            // label already occupies index 0.
            var item = UIRect.Create<T>(rideSettingsRect.transform, "item" + rideSettingsContent.Count);
            item.Title = I18n.Dashboard.Get(localazyKey);
            rideSettingsContent.Add(item);
            return item;
        }

        private void SetScrollViewHeight()
        {
            // Example: modeLabel.Top 40 and toggleSeparator.Bottom 200 give 40 + 200 − 40 = 200.
            // The next line adds 80, which includes the 40 gap above rideSettingsRect, plus the
            // group height.
            float height = 40f + toggleSeparator.Bottom - modeLabel.Top;
            height += 80f + GetGroupHeight(rideSettingsContent, layout.spacing);
            ScrollViewContentHeight = height;
        }

        public override void UpdateNavigation(UINavigation navigation)
        {
            // Builds one vertical focus chain: close, mode toggle, each active row from top to
            // bottom, then the control buttons. Inactive rows get null border nodes, and each ??
            // chain skips to the next node that is present. The virtual partners row has no Active
            // check and serves as the fixed fallback. Example: with the AI buddy flag off, IsAr
            // false, no personal best and reality level active, Down from virtual partners leads
            // to reality level, and Down from reality level leads to closeToAction.
            var closeNode = GetCloseNode(navigation);
            var modeNode = navigation.Add(modeToggleBar.SelectableComponent);

            var aiBuddyBorderNodes = aIBuddyItem.Active ? aIBuddyItem.GetBorderNodes(navigation) : null;
            var virtualPartnersBorderNodes = virtualPartnersItem.GetBorderNodes(navigation);
            var ghostRidersNodes = ghostRidersItem.Active ?  ghostRidersItem.GetBorderNodes(navigation) : null;
            var realityLevelBorderNodes = realityLevelItem.Active ? realityLevelItem.GetBorderNodes(navigation) : null;
            var personalRecordBorderNodes = personalRecordItem.Active ? personalRecordItem.GetBorderNodes(navigation) : null;
            // closeToAction is the node reached going down past the last row; it and startRideNode
            // are both pointed back up at the lowest active row at the end.
            var (closeToAction, startRideNode) = ControlButtonsNavigation(navigation);
            
            // modeToggleBar
            closeNode.Down(modeNode);
            aIBuddyItem.Navigation(navigation, new Node.NavBox(modeNode, null, virtualPartnersBorderNodes.Top), RectTransform, false);
            modeNode.Up(closeNode).Down(aiBuddyBorderNodes?.Top ?? virtualPartnersBorderNodes.Top);
            
            // virtualPartners
            virtualPartnersItem.Navigation(navigation, new Node.NavBox(aiBuddyBorderNodes?.Top ?? modeNode, null,
                ghostRidersNodes?.Top ?? realityLevelBorderNodes?.Top ?? personalRecordBorderNodes?.Top ?? closeToAction));
            ghostRidersItem.Navigation(navigation,
                new Node.NavBox(virtualPartnersBorderNodes.Bottom, null,
                    realityLevelBorderNodes?.Top ?? personalRecordBorderNodes?.Top ?? closeToAction));
            realityLevelItem.Navigation(navigation, new Node.NavBox(ghostRidersNodes?.Bottom ?? virtualPartnersBorderNodes.Bottom, null, personalRecordBorderNodes?.Top ?? closeToAction));
            personalRecordItem.Navigation(navigation, new Node.NavBox(realityLevelBorderNodes?.Bottom ?? ghostRidersNodes?.Bottom ?? virtualPartnersBorderNodes.Bottom, null, closeToAction), RectTransform, true);
            
            // Up from the control buttons returns to the bottom of the lowest active row, falling
            // back to virtual partners.
            startRideNode.Up(personalRecordBorderNodes?.Bottom ?? realityLevelBorderNodes?.Bottom ?? ghostRidersNodes?.Bottom ?? virtualPartnersBorderNodes.Bottom);
            closeToAction.Up((personalRecordBorderNodes?.Bottom ?? realityLevelBorderNodes?.Bottom ?? ghostRidersNodes?.Bottom ?? virtualPartnersBorderNodes.Bottom));
        }

        #region IAddressableAnalyticView
        public IAddressableViewAnalyticsData AnalyticPath { get; set; }
        #endregion
    }
}
