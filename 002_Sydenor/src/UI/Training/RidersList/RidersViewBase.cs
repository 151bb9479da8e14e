/*
 * Panel for finding riders. A search field with an icon, a gender dropdown and an optional
 * follow-leader switch sit in one row above the column header and the riders list. AllRiders holds
 * the unfiltered list; every reload or visible update filters it by the dropdown's gender choice
 * and hands the result to the list's data source. Subclasses only give the panel height, which
 * LayoutChildren uses to size the list. ScreenScale reports the user's UI scale only when the
 * enclosing screen allows legacy scaling.
 */
using System.Linq;
using System.Collections.Generic;


using Caliburn.Micro;

using PeldaRia.UI;
using PeldaRia.UI.Dropdown;

using UnityEngine;

using UnityEngine.Events;

using Sydenor.UI.Common;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Sys.RemoteAnalytics;

using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Training.RidersList
{
    public abstract class RidersViewBase: UIView
    {
        private const string SearchIconPath = "Images/Icons/search";

        /// <summary>
        /// Read in OnEnable to show or hide the switch and its label, so set it before the view is
        /// enabled.
        /// </summary>
        public bool FollowLeaderSwitchEnabled = false;

        private UIImage searchIcon;
        private UILabel followLeaderLabel;
        private RidersListHeaderView listHeaderView;
        private GenderFilter genderFilter;

        private RidersViewController controller;

        public List<RiderWrapper> AllRiders = new List<RiderWrapper>();

        public abstract float GetViewHeight();

        public RidersListView RidersListView { get; private set; }

        public UIInputField SearchInputField { get; private set; }

        public UIDropdown GenderFilterSelectionDropdown { get; private set; }

        public UISwitch FollowLeaderSwitch { get; private set; }

        /// <summary>
        /// Falls back to 1 when legacy scaling is off or no settings or scale are available.
        /// </summary>
        public float ScreenScale => GetComponentInParent<BaseScreen>().AllowLegacyScaling ? IoC.Get<IUserSettingsManager>()?.GetLocalSettings()?.UIScale ?? 1 : 1;

        protected override void Awake()
        {
            controller = AddComponent<RidersViewController>();
            // The analytics send is started through AsyncCall and not awaited here.
            this.GetAnalytics().GetViewTypeAnalyticEvent("RidersView").SendAsync().AsyncCall();
        }

        protected override void Initialize()
        {
            base.Initialize();

            RaycastTarget = false;

            SearchInputField = InputFieldFactory.Create(transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            SearchInputField.name = "SearchInputField";
            SearchInputField.BackgroundColor = Sydenor.UI.Common.Consts.Colors.Black;
            SearchInputField.Placeholder.Color = Sydenor.UI.Common.Consts.Colors.White;
            SearchInputField.Label.Color = Sydenor.UI.Common.Consts.Colors.White;
            SearchInputField.AlwaysShowPlaceholder = false;
            SearchInputField.LeftInset = 45;

            searchIcon = UIRect.Create<UIImage>(SearchInputField.transform);
            searchIcon.Sprite = Resources.Load<Sprite>(SearchIconPath);
            searchIcon.Size = new Vector2(21, 23); 

            GenderFilterSelectionDropdown = DropdownFactory.Create(
                transform,
                name: "GenderFilterSelectionDropdown",
                size: ButtonSize.Plain);

            // Items 0, 1 and 2 are cast straight to GenderFilter when the selection changes, so
            // this order must match that enum.
            GenderFilterSelectionDropdown.SetItems(new[]
            {
                I18n.General.Get("allLabel"),
                I18n.General.Get("menLabel"),
                I18n.General.Get("womenLabel"),
            });

            GenderFilterSelectionDropdown.OnValueChanged.AddListener(GenderFilterSelectionChanged);


            FollowLeaderSwitch = ToggleFactory.CreateSwitch(transform,name:"FollowLeaderSwitch");
            FollowLeaderSwitch.Active = false;

            followLeaderLabel = LabelFactory.Create(transform);
            followLeaderLabel.name = "followLeaderLabel";
            followLeaderLabel.Text = I18n.Other.Get("spectatorFollowLeaderLabel");
            followLeaderLabel.Color = Sydenor.UI.Common.Consts.Colors.White;
            followLeaderLabel.TrimSize();
            followLeaderLabel.Active = false;

            listHeaderView = CreateHeader();
            RidersListView = UIRect.Create<RidersListView>(transform, nameof(RidersListView));
            // The lambdas read the fields at call time, so the list always sees the current filter
            // and scale.
            RidersListView.GetGenderFilterFunc = ()=>genderFilter;
            RidersListView.GetScreenScaleFunc = () => ScreenScale;

            CornerRadius = new Vector4(0, 0, 16, 16);
            MaskChildren = true;
            SearchInputField.PlaceholderText = I18n.Training.Get("findRiderSearchInputPlaceholderText");
        }

        private RidersListHeaderView CreateHeader()
        {
            return UIRect.Create<RidersListHeaderView>(transform);
        }

        private void GenderFilterSelectionChanged(int index)
        {
            genderFilter = (GenderFilter) index;
            // Reloading from AllRiders filters the full list again, not the previous filtered
            // result.
            ReloadRidersList(AllRiders);
        }

        

        /// <summary>
        /// Filters AllRiders again, in case callers changed it in place, then redraws only the
        /// visible rows instead of reloading all data.
        /// </summary>
        public void UpdateVisibleRiders()
        {
            SetRidersData(AllRiders);
            RidersListView.UpdateVisibleItems();
        }

        public void ReloadRidersList(List<RiderWrapper> riders)
        {
            // Keeps the caller's list itself, not a copy, so later changes to it appear on
            // UpdateVisibleRiders.
            AllRiders = riders;
            SetRidersData(AllRiders);
            RidersListView.ReloadData();
        }

        private void SetRidersData(List<RiderWrapper> riders)
        {
            // Men and Women build new lists and leave AllRiders untouched; All passes the list
            // through unfiltered.
            switch (genderFilter)
            {
                case GenderFilter.Men:
                    riders = riders.Where(r => r.Gender == UserGender.Male).ToList();
                    break;

                case GenderFilter.Women:
                    riders = riders.Where(r => r.Gender == UserGender.Female).ToList();
                    break;
            }

            // Nothing is set if the data source is not a RidersListDataSource.
            if (RidersListView.DataSource is RidersListDataSource ds) ds.Data = riders;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // These controls are created in Initialize; the checks skip the work until they exist.
            if (FollowLeaderSwitch != null)
            {
                FollowLeaderSwitch.Active = FollowLeaderSwitchEnabled;
                followLeaderLabel.Active = FollowLeaderSwitch.Active;
            }

            if (GenderFilterSelectionDropdown != null)
            {
                // Each enable resets the filter choice to the first item.
                GenderFilterSelectionDropdown.SelectedIndex = 0;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The row is chained left to right: the dropdown starts 20 after the field, the switch
            // 20 after the dropdown, and the label 10 after the switch.
            SearchInputField.Top = 41;

            searchIcon.Layout(0, .5f, 0, .5f, 10, 0, 0, 0);

            GenderFilterSelectionDropdown.CenterY = SearchInputField.CenterY;
            GenderFilterSelectionDropdown.Left = SearchInputField.Right + 20;

            FollowLeaderSwitch.CenterY = SearchInputField.CenterY;
            FollowLeaderSwitch.Left = GenderFilterSelectionDropdown.Right + 20;

            followLeaderLabel.Left = FollowLeaderSwitch.Right + 10;
            
            listHeaderView.Size = new Vector2(Size.x, 45);
            listHeaderView.Top = 95;

            // The list fills the height below the header, which ends at 95 + 45 = 140. A desktop
            // panel at scale 1 is 643, which leaves 503.
            RidersListView.Size = new Vector2(Size.x, GetViewHeight() - 140);
            RidersListView.Top = listHeaderView.Bottom;
            followLeaderLabel.CenterY = FollowLeaderSwitch.CenterY;
        }

    }
}
