using System;
using ArApp.Bff.Model.Response;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Common.Elements.WorkoutListing;
using UnityEngine;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;

namespace Sydenor.UI.UIToolkit.Search.RouteSearch
{
    /// <summary>
    /// Overlay side panel listing the tags of one category; the chosen slug is handed back through
    /// the callback given to Init.
    /// </summary>
    public class TrainingPlansFilterScreen : UitkScreen, IScaling<DashboardScaling>
    {
        private Button closeButton;
        private Button applyButton;
        private Button resetButton;
        private Label title;
        private VisualElement list;

        public override string AnalyticName => "training-plans-filters";

        protected override bool ApplySafeRightOffset => true;


        private Action<string> onApply;
        private string selectedSlug;

        public override void OnEscape() => Close();

        protected override void Awake()
        {
            base.Awake();
            // Set after base.Awake so the flag is in place before the screen system handles this
            // screen as an overlay.
            IsOverlayScreen = true;
        }

        protected override void LoadViews()
        {
            base.LoadViews();
            var header = root.AssertQ("Header");
            closeButton = header.AssertQ<Button>("CloseButton");
            title = header.AssertQ<Label>("Label");
            list = root.AssertQ("ItemList");
            applyButton = root.AssertQ<Button>("ApplyButton");
            resetButton = root.AssertQ<Button>("ResetButton");
            var leftPanel = root.AssertQ("LeftPanel");

            closeButton.Clicked(Close);
            // Tapping the area beside the panel dismisses it without applying anything.
            leftPanel.Clicked(Close);
            applyButton.Clicked(() =>
            {
                // Passes the current highlight, which may be a slug that matched no button if Init
                // was given one.
                onApply?.Invoke(selectedSlug);
                Close();
            });
            resetButton.Clicked(() =>
            {
                // Null means no tag is selected for this category; the panel closes without
                // clearing the highlight locally.
                onApply?.Invoke(null);
                Close();
            });

            list.Clear();
        }


        /// <summary>
        /// Must run after LoadViews, since it writes into title and list; calling it again rebuilds
        /// the list from scratch.
        /// </summary>
        public void Init(TagsContractData tagCategory, string selectedFilterSlug, Action<string> apply)
        {
            onApply = apply;
            title.text = tagCategory.Name.ToUpper();
            list.Clear();
            foreach (var tag in tagCategory.Tags)
            {
                var item = new Button();
                item.AddToClassList("menu-item");
                item.style.flexShrink = 0;
                item.text = tag.Name;
                item.userData = tag.Slug;
                // Each lambda captures its own loop variable, so every button reports its own
                // slug.
                item.Clicked(() => { SelectButton(tag.Slug); });
                list.Add(item);
            }

            // A null or unknown slug leaves every button unselected and keeps that value as the
            // pending choice.
            SelectButton(selectedFilterSlug);

            // Buttons were just created, so navigation has to be rebuilt to include them.
            ReScan();
        }

        private void SelectButton(string slug)
        {
            selectedSlug = slug;
            // Only one button ends up with the selected class, compared by slug held in userData.
            list.Query<Button>().ForEach(b => { b.EnableInClassList("selected", b.userData as string == slug); });
        }


        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            // Apply gets focus first so a gamepad user can confirm with one press.
            navigationToSet.Default = applyButton;
            closeButton.Navigation(navigationToSet).Down(list);

            // Tag buttons move among themselves first and fall back to close at the top and apply
            // at the bottom.
            list.Query<Button>().ForEach(
                b => b.Navigation(navigationToSet).Up(list, closeButton).Down(list, applyButton)
            );

            applyButton.Navigation(navigationToSet).Up(list, closeButton).Right(resetButton);
            resetButton.Navigation(navigationToSet).Left(applyButton).Up(list, closeButton);
        }
    }
}
