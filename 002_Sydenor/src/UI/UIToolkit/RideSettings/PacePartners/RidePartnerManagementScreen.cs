/*
 * Shows the pace partners and virtual partners for a route as an overlay, and lets the user add,
 * edit, remove and group-adjust them. Init passes the route, ride state and optional manager to
 * the controller built in CreateController. The public Reload methods rebuild a list from a row
 * template, switch that section between its loading, unavailable and content panels, and call
 * ReScan. LoadViews caches the elements, takes each row template from the list's first child, and
 * starts both sections in the loading state. Button clicks go straight to controller methods, and
 * SetUpNavigation links the visible buttons for directional focus.
 */
using System;
using System.Collections.Generic;
using NLog;
using System.Linq;
using PeldaRia.Utils.Formatters;
using Sydenor.Backend.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Training.PacePartnerRiders;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;

namespace Sydenor.UI.UIToolkit.RideSettings.PacePartners
{
    public class RidePartnerManagementScreen : UitkScreen, IScaling<DashboardScaling>
    {
        /// <summary>
        /// Invoked after base.Close, so closing by escape, backdrop or back button all reach the
        /// same callback.
        /// </summary>
        public System.Action OnCloseAction { get; set; }

        #region UI Elements
        private VisualElement backdrop;

        private Button backButton;
        
        private VisualElement pacePartnersContent;
        private VisualElement pacePartnersUnavailable;
        private VisualElement pacePartnersLoading;
        
        private VisualElement pacePartnerList;
        private VisualTreeAsset pacePartnerAsset;
        
        private Button addPacePartnerButton;

        private VisualElement pacePartnersGroupManagement;
        
        private VisualElement virtualPartnersSection;
        private VisualElement virtualPartnersContent;
        private VisualElement virtualPartnersLoading;
        
        private VisualElement virtualPartnerList;
        private VisualTreeAsset virtualPartnerAsset;

        private Button addUserPassButton;
        #endregion

        public override string AnalyticName => "ride-partner-management";
        protected override bool ApplySafeRightOffset => true;
        
        private RidePartnerManagementScreenController controller;
        /// <summary>
        /// Set in Init and read by ReloadPacePartners to decide whether the group power buttons
        /// appear.
        /// </summary>
        private bool inRide;

        protected override UitkScreenController CreateController()
        {
            // The controller is kept in a field as well as returned, because Init,
            // ReloadVirtualPartners and every click handler call through this field.
            return controller = gameObject.AddComponent<RidePartnerManagementScreenController>();
        }

        protected override void Awake()
        {
            base.Awake();
            IsOverlayScreen = true;
        }

        public override void OnEscape()
        {
            Close();
        }

        public override void Close()
        {
            base.Close();
            OnCloseAction?.Invoke();
        }

        /// <summary>
        /// The virtual partner section is hidden during a ride. The manager, which may be null,
        /// goes to the controller unchanged.
        /// </summary>
        public void Init(int routeId, bool inRide, PacePartnerManager manager = null)
        {
            this.inRide = inRide;
            
            controller.Init(routeId, inRide, manager);

            virtualPartnersSection.SetDisplay(!inRide);
        }

        /// <summary>
        /// Tuple items are Item1 id, Item2 name, Item3 avatar path, Item4 ETA and Item5 W/kg. They
        /// are reordered in the call to match AddPacePartner's parameter order, so (7, "A", "p", 30
        /// min, 3.2f) becomes AddPacePartner(7, "p", "A", 3.2f, 30 min).
        /// </summary>
        public void ReloadPacePartners(List<(int, string, string, TimeSpan, float)> pps, bool allowAddPacePartner)
        {
            pacePartnerList.Clear();

            foreach (var pp in pps)
            {
                AddPacePartner(pp.Item1, pp.Item3, pp.Item2, pp.Item5, pp.Item4);
            }

            addPacePartnerButton.SetDisplay(allowAddPacePartner);
            
            pacePartnersLoading.SetDisplay(false);
            pacePartnersUnavailable.SetDisplay(false);
            pacePartnersContent.SetDisplay(true);

            // Shown only in a ride with at least two partners. With one partner in a ride, or any
            // number outside a ride, the minus and plus buttons stay hidden.
            pacePartnersGroupManagement.SetDisplay(inRide && pps.Count > 1);
            
            ReScan();
        }

        /// <summary>
        /// Only the list and the three panels change. The add button and the group management keep
        /// whatever visibility they last had.
        /// </summary>
        public void ReloadWithoutPPs()
        {
            pacePartnerList.Clear();
            
            pacePartnersLoading.SetDisplay(false);
            pacePartnersContent.SetDisplay(false);
            pacePartnersUnavailable.SetDisplay(true);
            
            ReScan();
        }
        
        /// <summary>
        /// The personal record row, when enabled, is always first, followed by the chosen partners
        /// in the controller's order.
        /// </summary>
        public void ReloadVirtualPartners()
        {
            virtualPartnerList.Clear();

            if (controller.ShowPersonalRecord)
            {
                AddVirtualPartner(controller.PersonalRecordVirtualPartner);
            }
            
            foreach (var vp in controller.ChosenVirtualPartners)
            {
                AddVirtualPartner(vp);
            }
            
            virtualPartnersLoading.SetDisplay(false);
            virtualPartnersContent.SetDisplay(true);

            ReScan();
        }

        public void OpenedFromRideMenu()
        {
            controller.SetFlagOpenedFromRideMenu();
        }

        /// <summary>
        /// The avatar string is loaded with Resources.Load, so it must be a Resources path to a
        /// Texture2D and not a web address. The ETA is formatted from its total seconds.
        /// </summary>
        private void AddPacePartner(int id, string avatarUrl, string name, float wkg, TimeSpan eta)
        {
            var el = pacePartnerAsset.Instantiate();

            el.AssertQ("AvatarImage").style.backgroundImage = Resources.Load<Texture2D>(avatarUrl);
            el.AssertQ<Label>("NameLabel").text = name;
            el.AssertQ("Eta").AssertQ<Label>("Value").text =  TimeFormatter.Format(eta.TotalSeconds, TimeFormat.Style2);
            el.AssertQ("Power").AssertQ<Label>("Value").text = Units.FormatWkg(wkg);

            var edit = el.AssertQ<Button>("EditButton");

            // Each closure captures its own id, so every row's edit and delete buttons act on that
            // row's partner only.
            edit.Clicked(() =>
            {
                controller.EditPacePartner(id);
            });
            
            var delete = el.AssertQ<Button>("DeleteButton");

            delete.Clicked(() =>
            {
                controller.RemovePacePartner(id);
            });
            
            pacePartnerList.Add(el);
        }
        
        /// <summary>
        /// Every row is marked with the rider-item and selected classes. Unlike pace partners, the
        /// avatar is set through RemoteImage.Url from the partner's avatar URL.
        /// </summary>
        private void AddVirtualPartner(VirtualPartnerData vp)
        {
            var el = virtualPartnerAsset.Instantiate();
            el.AddToClassList("rider-item");
            el.AddToClassList("selected");

            el.AssertQ<RemoteImage>("AvatarImage").Url = vp.UserAvatarUrl;
            el.AssertQ<Label>("NameLabel").text = vp.UserName;
            el.AssertQ("Time").AssertQ<Label>("Value").text =  TimeFormatter.Format(vp.Duration.TotalSeconds, TimeFormat.Style2);
            el.AssertQ("Power").AssertQ<Label>("Value").text = Units.FormatWkg(vp.AveragePowerPerKg);

            var delete = el.AssertQ<Button>("DeleteButton");
            
            delete.Clicked(() =>
            {
                // The whole data object is passed to the controller, not an id.
                controller.RemoveVirtualPartner(vp);
            });

            // A null IsFriend is treated as false, which hides the icon.
            el.AssertQ("FriendsIcon").SetDisplay(vp.IsFriend ?? false);

            virtualPartnerList.Add(el);
        }

        protected override void LoadViews()
        {
            base.LoadViews();
            
            backdrop = root.AssertQ("Backdrop");
            backButton = root.AssertQ<Button>("BackButton");
            
            var ppSection = root.AssertQ("PacePartnerSection");
            
            pacePartnersLoading = ppSection.AssertQ("Loading");
            pacePartnersUnavailable = ppSection.AssertQ("PacePartnersUnavailable");
            pacePartnersContent = ppSection.AssertQ("PacePartnersContent");
            
            pacePartnerList = pacePartnersContent.AssertQ("List");
            // The list's first child in the layout serves as the row template and is cleared right
            // after. Each list must therefore hold at least one child when the view loads, or
            // indexing [0] fails.
            pacePartnerAsset = pacePartnerList[0].GetTemplate();
            pacePartnerList.Clear();
            
            addPacePartnerButton = pacePartnersContent.AssertQ<Button>("AddButton");

            pacePartnersGroupManagement = pacePartnersContent.AssertQ("GroupManagement");

            var minusButton = pacePartnersGroupManagement.AssertQ<Button>("MinusButton");
            minusButton.Clicked(() =>
            {
                // false lowers and true raises the group's rider power.
                controller.GroupAdjustRiderPower(false);
            });
            
            var plusButton = pacePartnersGroupManagement.AssertQ<Button>("PlusButton");
            plusButton.Clicked(() =>
            {
                controller.GroupAdjustRiderPower(true);
            });

            virtualPartnersSection = root.AssertQ("VirtualPartnersSection");
            
            virtualPartnersLoading = virtualPartnersSection.AssertQ("Loading");
            virtualPartnersContent = virtualPartnersSection.AssertQ("VirtualPartnersContent");
            
            virtualPartnerList = virtualPartnersContent.AssertQ("List");
            virtualPartnerAsset = virtualPartnerList[0].GetTemplate();
            virtualPartnerList.Clear();

            addUserPassButton = virtualPartnersContent.AssertQ<Button>("AddButton");
            
            // The backdrop and back button both go through OnEscape, then Close, so OnCloseAction
            // fires on either.
            backdrop.Clicked(OnEscape);
            backButton.Clicked(OnEscape);
            addPacePartnerButton.Clicked(controller.AddPacePartner);
            addUserPassButton.Clicked(controller.ShowVirtualPartnerSelectionScreen);
            
            // Both sections start in the loading state until a Reload method swaps in content or
            // the unavailable panel.
            pacePartnersLoading.SetDisplay(true);
            pacePartnersContent.SetDisplay(false);
            pacePartnersUnavailable.SetDisplay(false);
            
            virtualPartnersLoading.SetDisplay(true);
            virtualPartnersContent.SetDisplay(false);
        }
    
        protected override void SetUpNavigation(Common.UitkNavigation navigationToSet)
        {
            base.SetUpNavigation(navigationToSet);

            // The back button receives focus by default.
            navigation.Default = backButton;

            var partnerPowerSelectors = pacePartnerList.Children().ToList();
            
            VisualElement minus = null;
            VisualElement plus = null;
            // When group management is hidden, minus and plus stay null, and every Up or Down list
            // below that names them gets null in that slot.
            if (pacePartnersGroupManagement.GetDisplay())
            {
                minus = pacePartnersGroupManagement.AssertQ<Button>("MinusButton");
                plus = pacePartnersGroupManagement.AssertQ<Button>("PlusButton");
                minus.Navigation(navigationToSet)
                    .Right(plus)
                    .Up(addPacePartnerButton, backButton)
                    .Down(partnerPowerSelectors.FirstOrDefault(), addUserPassButton);
                plus.Navigation(navigationToSet)
                    .Left(minus)
                    .Up(addPacePartnerButton, backButton)
                    .Down(partnerPowerSelectors.FirstOrDefault(), addUserPassButton);
            }

            // Candidates run in order: add pace partner, then minus, then add virtual partner,
            // covering the case where earlier targets are hidden or absent.
            backButton.Navigation(navigationToSet)
                .Down(addPacePartnerButton, minus, addUserPassButton);

            // Going down from the add button lists the group minus button before the first partner
            // row, matching the order on screen.
            addPacePartnerButton.Navigation(navigationToSet)
                .Up(backButton)
                .Down(minus, partnerPowerSelectors.FirstOrDefault(),addUserPassButton);
            
            // Power adjust buttons
            for (var i = 0; i < partnerPowerSelectors.Count; i++)
            {
                // Within a row, edit goes right to delete. Up goes to the previous row. For row 0,
                // ElementAtOrDefault(-1) is null, so the list continues with minus for edit or
                // plus for delete, then the add button. Down goes to the next row, or, for the
                // last row, to the virtual partner add button.
                var p = partnerPowerSelectors[i];

                var edit = p.AssertQ<Button>("EditButton");
                var delete = p.AssertQ<Button>("DeleteButton");

                edit.Navigation(navigationToSet)
                    .Right(delete)
                    .Up(partnerPowerSelectors.ElementAtOrDefault(i - 1), minus, addPacePartnerButton)
                    .Down(partnerPowerSelectors.ElementAtOrDefault(i + 1), addUserPassButton);
                
                delete.Navigation(navigationToSet)
                    .Left(edit)
                    .Up(partnerPowerSelectors.ElementAtOrDefault(i - 1), plus, addPacePartnerButton)
                    .Down(partnerPowerSelectors.ElementAtOrDefault(i + 1), addUserPassButton);
            }
            
            // User Partner Buttons
            
            var userPartners = virtualPartnerList.Children().ToList();
            
            // With no pace partner rows, LastOrDefault is null and the list continues with the add
            // pace partner button, then the back button.
            addUserPassButton.Navigation(navigationToSet)
                .Up(partnerPowerSelectors.LastOrDefault(),addPacePartnerButton, backButton)
                .Down(userPartners.FirstOrDefault());
            
            for (var i = 0; i < userPartners.Count; i++)
            {
                var p = userPartners[i];
                
                // Only each virtual row's delete button is linked. Up from the first row goes to
                // the add button, and the last row has no candidate for down.
                p.AssertQ<Button>("DeleteButton").Navigation(navigationToSet)
                    .Up(userPartners.ElementAtOrDefault(i - 1), addUserPassButton)
                    .Down(userPartners.ElementAtOrDefault(i + 1));
            }
        }
    }
}
