/*
 * Overlay list for picking a rider to follow. Riders come from a delegate given in Init, are
 * narrowed to network, virtual and test riders, optionally filtered by the search text, and shown
 * as at most 20 pooled items. Choosing an item passes that rider's uid to the follow callback.
 * Init's first UpdateRiders reads the search field and the list, so the views must already be
 * loaded. After that the list rebuilds on every text change and, while search text is present,
 * every 3 seconds, with focus put back on the same rider by uid.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Model;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Career;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;
using UnityEngine.Pool;
using PeldaRia.UI.Util;
using Button = UnityEngine.UIElements.Button;

namespace Sydenor.UI.UIToolkit.Training.FindRider
{
    public class FindRiderScreen : UitkScreen, IScaling<DashboardScaling>
    {
        private const int MaxRidersToShow = 30;
        private const int RefreshIntervalMs = 3000;
        private const string RiderItemUssClass = "menu-item";

        private Button closeButton;
        private Button clearSearch;
        private TextFieldContainer searchInput;
        
        private ScrollView scrollView;
        /// <summary>
        /// Holds the full filtered list, of which only the first 20 riders get items; each new
        /// fetch is compared against it to skip unchanged refreshes.
        /// </summary>
        private readonly List<IRouteRider> riders = new ();

        private VisualTreeAsset riderElementTemplate;
        /// <summary>
        /// Reuses rider item trees: Get shows an item, Release hides it, and up to 100 released
        /// items are kept.
        /// </summary>
        private ObjectPool<VisualElement> riderElementPool;

        private System.Action<string> onFollowAction;
        private System.Func<IList<IRouteRider>> fetchRidersList;
        private CareerManager careerManager;
        private System.Action closeMenuAction;
        /// <summary>
        /// Uid of the last rider item that received focus, used to return focus to the same rider
        /// after the list is rebuilt.
        /// </summary>
        private string lastFocusedRiderUid;

        protected override bool ApplySafeRightOffset => true;

        public void Init(System.Func<IList<IRouteRider>> newFetchRidersList, System.Action<string> newOnFollowAction, System.Action closeMenu)
        {
            fetchRidersList = newFetchRidersList;
            onFollowAction = newOnFollowAction;
            closeMenuAction = closeMenu;
            careerManager = Caliburn.Micro.IoC.Get<CareerManager>();

            UpdateRiders();
        }

        public override void OnEscape() => ForceClose();

        protected override void LoadViews()
        {
            base.LoadViews();

            closeButton = root.AssertQ<Button>("CloseButton");
            clearSearch = root.AssertQ<Button>("SearchClear");
            searchInput = new TextFieldContainer(root.AssertQ("SearchContainer"));
            scrollView = root.AssertQ<ScrollView>("List");
            // The first child authored in the list serves as the template for every rider item;
            // the list is then emptied so only pooled items remain.
            riderElementTemplate = scrollView.Children().First().GetTemplate();
            scrollView.Clear();

            riderElementPool = new ObjectPool<VisualElement>(
                CreateItem,
                actionOnGet: e => e.SetDisplay(true),
                actionOnRelease: e => e.SetDisplay(false),
                defaultCapacity: MaxRidersToShow,
                maxSize: 100
            );

            root.AssertQ("ClickBackground").Clicked(ForceClose);
            
            searchInput.RegisterValueChangedCallback(OnTextChanged);
            clearSearch.Clicked(ClearSearchInput);
            closeButton.Clicked(GoBack);
            
            // Ticks every 3000 ms, but PeriodicUpdateRiders only refreshes while a search is
            // active.
            root.schedule.Execute(PeriodicUpdateRiders).Every(RefreshIntervalMs);
            
            UpdateClearButton();
        }

        /// <summary>
        /// Returns the whole cloned tree, while the callbacks go on the inner menu-item element.
        /// Both callbacks read userData when the event fires, so a pooled item always reports the
        /// rider it currently shows.
        /// </summary>
        private VisualElement CreateItem()
        {
            TemplateContainer container = riderElementTemplate.CloneTree();
            VisualElement element = container.AssertQ(className: RiderItemUssClass);
            element.RegisterCallback<FocusEvent>(_ => lastFocusedRiderUid = element.userData as string);
            element.Clicked(() => onFollowAction?.Invoke(element.userData as string));
            return container;
        }
        
        private void SetItemData(IRouteRider rider, VisualElement item)
        {
            item.AssertQ<Label>("UserName").text = rider.Username;
            item.AssertQ<RemoteImage>("ProfileImage").Url = rider.AvatarUrl;
            item.AssertQ(className: RiderItemUssClass).userData = rider.FirebaseUid;
            
            CareerLevelViewModel levelView = careerManager.GetLeveViewModelByIndex(rider.CareerLevelIndex);
            var levelBadge = item.AssertQ<LevelBadge>();
            // The badge is hidden when the career level index has no view model.
            levelBadge.SetDisplay(levelView != null);
            if (levelView != null)
                levelBadge.SetLevel(levelView);
        }

        protected override void Awake()
        {
            base.Awake();
            IsOverlayScreen = true;
        }

        /// <summary>
        /// riderFocused tells whether a rider item held focus before the rebuild. If so, focus goes
        /// back to that rider by uid, or to the search field when the rider is gone or no uid was
        /// recorded; otherwise focus is left where it was.
        /// </summary>
        private void RefreshNavigation(bool riderFocused)
        {
            ReScan();
            if (riderFocused)
            {
                if (string.IsNullOrEmpty(lastFocusedRiderUid))
                {
                    Focus(searchInput.Root);
                }
                else
                {
                    VisualElement focusedRider = scrollView.contentContainer.Query(className: RiderItemUssClass)
                        .ToList()
                        .FirstOrDefault(x => x.userData is string s && s == lastFocusedRiderUid);
                    
                    if (focusedRider is not null)
                        Focus(focusedRider);
                    else
                        Focus(searchInput.Root);
                }
            }

            if (Platform.IsTvOs)
            {
                navigation.RefreshOrFocusDefault();
            }
        }

        private void OnTextChanged(ChangeEvent<string> evt)
        {
            UpdateClearButton();
            UpdateRiders();
        }

        private void UpdateClearButton()
        {
            bool inputEmpty = string.IsNullOrEmpty(searchInput.Text); 
            // StyleKeyword.Null drops the inline value so the stylesheet's visibility applies
            // again.
            clearSearch.style.visibility = inputEmpty ? Visibility.Hidden : StyleKeyword.Null;
            clearSearch.SetSoftEnabled(!inputEmpty);
        }

        private void PeriodicUpdateRiders()
		{
            // Without search text the tick leaves the list as it is, so it changes only on text
            // edits.
            if (!string.IsNullOrEmpty(searchInput.Text))
            {
                UpdateRiders();
            }
		}

        private void UpdateRiders()
        {
            string searchText = searchInput.Text;
            
            IList<IRouteRider> newRiders = fetchRidersList?.Invoke() ?? new List<IRouteRider>();
            
            // Other rider types returned by the fetch are dropped.
            newRiders = newRiders.Where(x => x is NetRider or VirtualRider or TestRider).ToList();
            
            // Filtering starts at three characters, spaces included, so "jo" still lists everyone.
            if (!string.IsNullOrWhiteSpace(searchText) && searchText.Length >= 3)
            {
                newRiders = newRiders.Where(x => FilterRider(x, searchText)).ToList();
            }
            
            // Unchanged results leave the items and focus untouched, so the 3-second poll does not
            // disturb navigation.
            if (riders.SequenceEqual(newRiders))
                return;

            riders.Clear();
            riders.AddRange(newRiders);

            // Checked before any item changes, so it reflects focus as the user left it.
            bool itemFocused = root.focusController.focusedElement is VisualElement ve && ve.ClassListContains(RiderItemUssClass);
            
            // Only the first 20 riders get items, e.g. 35 matches show 20.
            var maxRiders = riders.Take(20).ToList();

            // Adds pooled items until there is one per shown rider.
            while (scrollView.childCount < maxRiders.Count)
            {
                scrollView.contentContainer.Add(riderElementPool.Get());
            }
            
            // Surplus items are removed from the end and returned to the pool, which hides them.
            while (scrollView.childCount > maxRiders.Count)
            {
                int index = scrollView.childCount - 1;
                var item = scrollView.contentContainer[index];
                scrollView.contentContainer.RemoveAt(index);
                riderElementPool.Release(item);
            }

            // Items are reused in place, so each position gets the rider now at that index.
            for (int i = 0; i < maxRiders.Count; i++)
            {
                SetItemData(maxRiders[i], scrollView.contentContainer[i]);
            }
            
            RefreshNavigation(itemFocused);
        }

        /// <summary>
        /// Every space-separated part must appear somewhere in the username, ignoring case: "jo sm"
        /// matches "John Smith" but not "Joanna".
        /// </summary>
        private bool FilterRider(IRouteRider rider, string searchText)
        {
            string[] parts = searchText.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                if (!rider.Username.Contains(part, System.StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        private void GoBack() => Close();
        
        /// <summary>
        /// Used by Escape and background clicks; unlike the close button, it also closes the menu
        /// this screen was opened from.
        /// </summary>
        private void ForceClose()
        {
            Close();
            closeMenuAction?.Invoke();
        }
        
        /// <summary>
        /// Focus returns to the search field after clearing.
        /// </summary>
        private void ClearSearchInput()
        {
            searchInput.Text = string.Empty;
            Focus(searchInput.Root);
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            // The search field is the default focus target; rider items are gathered so each one
            // gets its own navigation links.
            navigationToSet.Default = searchInput;

            var riderButtons = scrollView.contentContainer.Query(className: RiderItemUssClass).ToList();
            VisualElement searchInputRoot = searchInput.Root;

            closeButton.Navigation(navigationToSet)
                .Down(searchInputRoot);

            searchInputRoot.Navigation(navigationToSet)
                .Up(closeButton)
                .Down(scrollView.contentContainer)
                .Right(clearSearch);

            clearSearch.Navigation(navigationToSet)
                .Up(closeButton)
                .Left(searchInputRoot)
                .Down(scrollView.contentContainer);

            for (int i = 0; i < riderButtons.Count; i++)
            {
                riderButtons[i].Navigation(navigationToSet)
                    .Up(scrollView.contentContainer, searchInputRoot)
                    .Down(scrollView.contentContainer);
            }
        }
    }
}
