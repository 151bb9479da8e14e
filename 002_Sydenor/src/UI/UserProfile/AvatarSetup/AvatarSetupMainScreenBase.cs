/*
 * Builds the avatar customization screen. Set turns category types into headed button groups
 * inside a vertical scroll view, and turns categories into buttons placed in their type's group,
 * each wired to an open-selector action from the controller added in Awake. SetContent then fills
 * each button with the currently chosen part, color and lock state. LayoutChildren stacks the
 * groups top to bottom and sizes the scroll content. An error view replaces the content when data
 * is missing, and content and avatar are also hidden while a loading indicator is shown.
 */
using Sydenor.Backend.Translation;
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public class AvatarSetupMainScreenBase : BaseAvatarSetupScreen
    {
        /// <summary>
        /// Vertical offset of the first group inside the scroll content; GroupSpacing is the gap
        /// below every group, including the last.
        /// </summary>
        private const float GroupTop = 192;
        private const float GroupSpacing = 80;

        /// <summary>
        /// Groups keyed by category type Id, used to find the group that a category's button
        /// belongs to.
        /// </summary>
        private Dictionary<string, AvatarSetupMainScreenButtonGroupView> buttonGroups;
        /// <summary>
        /// The same groups in creation order, which is the order LayoutChildren stacks them in.
        /// </summary>
        protected List<AvatarSetupMainScreenButtonGroupView> sortedButtonGroups;
        /// <summary>
        /// Buttons keyed by category Id; SetCurrentSetup matches part categories against these keys
        /// and expects one named "preset".
        /// </summary>
        private Dictionary<string, AvatarSetupMainScreenButton> buttons;
        private AvatarSetupMainScreenController controller;

        protected ErrorView ErrorView;

        public override string DisplayName => I18n.Other.Get("avatarCustomizationTitle").ToUpper();

        protected override void Awake()
        {
            base.Awake();

            buttonGroups = new Dictionary<string, AvatarSetupMainScreenButtonGroupView>();
            sortedButtonGroups = new List<AvatarSetupMainScreenButtonGroupView>();
            buttons = new Dictionary<string, AvatarSetupMainScreenButton>();

            controller = gameObject.AddComponent<AvatarSetupMainScreenController>();
        }

        protected override UIScrollView CreateContentView()
        {
            var scrollView = ScrollViewFactory.Create(transform);
            scrollView.name = "scrollView";
            scrollView.Horizontal = false;
            Object.Destroy(scrollView.VerticalScrollBar.gameObject);

            return scrollView;
        }

        public virtual void Set(IEnumerable<AvatarCategoryTypeData> categoryTypes, IEnumerable<AvatarCategoryData> categories)
        {
            // Null or empty data of either kind shows the retryable error view instead of building
            // any groups.
            if (categoryTypes.IsNullOrEmpty() || categories.IsNullOrEmpty())
            {
                ShowErrorView();
                return;
            }

            HideErrorView();

            // Types must be created first, because SetCategories looks up each category's group by
            // CategoryType; a category whose type is missing from categoryTypes throws
            // KeyNotFoundException.
            SetCategoryTypes(categoryTypes);
            SetCategories(categories);
        }

        public async void SetAvatar(UserAvatarSetup avatarSetup)
        {
            await avatarView.SetupModel(avatarSetup);
        }

        public void SetContent(IEnumerable<UserAvatarPartItem> avatarParts, IEnumerable<string> colorableCategories, string currentPresetName)
        {
            SetCurrentSetup(avatarParts, colorableCategories, currentPresetName);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            foreach (var button in buttons.Values)
                button.Left = Left;

            // bottom sums group heights plus gaps to size the scroll content; with groups 300 and
            // 200 high it ends at 192 + 380 + 280 = 852, one trailing gap included.
            var bottom = GroupTop;
            var buttonGroupTop = GroupTop;
            foreach (var buttonGroup in sortedButtonGroups)
            {
                // Size is computed before Top is set, so that Bottom below reflects this group's
                // new height.
                buttonGroup.SetPreferredSize(contentScrollView.Width);
                buttonGroup.Left = Left;
                buttonGroup.Top = buttonGroupTop;
                bottom += buttonGroup.Height + GroupSpacing;
                buttonGroupTop = buttonGroup.Bottom + GroupSpacing;
            }

            if (ErrorView != null)
                ErrorView.Center = Size / 2;

            contentScrollView.Content.Height = bottom;
        }

        private void SetCategoryTypes(IEnumerable<AvatarCategoryTypeData> categoryTypes)
        {
            foreach (var typeData in categoryTypes)
            {
                var buttonGroup = UIRect.Create<AvatarSetupMainScreenButtonGroupView>(contentScrollView.Content.transform, $"AvatarCategoryTypeData_{typeData.Title}");
                buttonGroup.SetHeadline(typeData.Title.ToUpper());

                buttonGroups[typeData.Id] = buttonGroup;
                sortedButtonGroups.Add(buttonGroup);
            }
        }

        private void SetCategories(IEnumerable<AvatarCategoryData> categories)
        {
            foreach (var category in categories)
            {
                var action = controller.GetOpenSelectorAction(category);
                var button = buttonGroups[category.CategoryType].CreateButton(action, category.Id, category.Title);

                buttons[category.Id] = button;
                buttons[category.Id].GetAnalytics().Init("AvatarSetup_ShowSetup", "AvatarSetupMainScreen_OpenSelectorScreen");
            }

            LayoutChildren();
        }

        protected virtual void SetCurrentSetup(IEnumerable<UserAvatarPartItem> parts, IEnumerable<string> colorableCategories, string currentPresetName)
        {
            // There is nothing to fill before Set has built the buttons, for instance while the
            // error view is shown.
            if (buttons.IsNullOrEmpty())
                return;

            foreach (var part in parts)
            {
                // Parts whose category has no button are skipped; an empty Color yields a clear
                // swatch.
                if(buttons.ContainsKey(part.Category))
                    buttons[part.Category].SetContent(
                        part.Title,
                        colorableCategories.Contains(part.Category),
                        string.IsNullOrEmpty(part.Color) ? Colors.Clear : part.Color.ToUnityColor(),
                        part.Locked);
            }

            // The preset row shows only the preset name, never a swatch or a lock.
            buttons["preset"].SetContent(
                currentPresetName, 
                false,
                Colors.Clear,
                false);
        }

        public void ShowErrorView()
        {
            if (ErrorView != null)
                return;

            ErrorView = UIRect.Create<ErrorView>(transform);
            // Retry removes the error view, then asks the controller to reload the categories.
            ErrorView.SetButtonAction(() =>
            {
                HideErrorView();
                controller.LoadAvatarSetupCategories();
            });
            ErrorView.TrimSize();

            UpdateContentVisibility();
            // Layout is requested so that LayoutChildren centers the new error view.
            NeedsLayoutChildren = true;
        }

        public void HideErrorView()
        {
            if (ErrorView != null)
            {
                Destroy(ErrorView.gameObject);
                ErrorView = null;
            }

            UpdateContentVisibility();
            NeedsLayoutChildren = true;
        }

        public override void ShowLoadingIndicator(string message = null, Action cancelAction = null)
        {
            base.ShowLoadingIndicator(message, cancelAction);
            UpdateContentVisibility();
        }

        public override void HideLoadingIndicator()
        {
            base.HideLoadingIndicator();
            UpdateContentVisibility();
        }

        private void UpdateContentVisibility()
        {
            // Content and avatar show only while neither the error view nor a loading indicator
            // exists, which is why both loading overrides call this after the base method has
            // changed loadingIndicatorView.
            var showContent = ErrorView == null && loadingIndicatorView == null;
            contentScrollView.Hidden = !showContent;
            avatarView.Hidden = !showContent;
        }
    }
}
