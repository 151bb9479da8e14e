/*
 * Shows a dialog that lists countries in a scrollable grid, with a check icon and positive color
 * for the ones the user has visited. The attached VisitedCountriesInfoDialogController loads the
 * data and drives the dialog through ToggleLoadingView, ToggleErrorView and SetData; the error
 * overlay's retry calls back into it. SetData rebuilds the item views. LayoutChildren places them
 * in a grid whose column count follows the scroll view's width. UpdateNavigation rebuilds focus
 * navigation over the close button plus either the error overlay or the country grid.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using MPCommon.Messages;
using Sydenor.Backend.Achievement.Model;
using Sydenor.Backend.Career;
using AchievementCountry = Sydenor.Backend.Career.Model.AchievementCountry;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Views;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using UnityEngine;
using Input = UnityEngine.Input;

namespace Sydenor.UI.Achievement.Dialog
{
    public class VisitedCountriesInfoDialog : Design3Dialog
    {
        private static readonly Vector2 MaxSize = new Vector2(1172, 872);
        
        private SimpleButton closeButton;
        private LoadingView loadingView;
        private UIScrollView scrollView;
        private ErrorScreenOverlayView errorView;
        
        private UINavigation dialogNavigation;
        
        /// <summary>
        /// These are the owned item views; SetData and ClearCountryViews keep this list in step
        /// with the GameObjects under the scroll content.
        /// </summary>
        private readonly List<CountryItemView> countryItemViews = new List<CountryItemView>();
        
        private VisitedCountriesInfoDialogController controller;

        protected override void Awake()
        {
            base.Awake();
            
            // The controller lives on the same GameObject and finds this dialog with GetComponent.
            controller = AddComponent<VisitedCountriesInfoDialogController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            SetTitle(I18n.Get("VisitedCountriesInfoDialogTitle"));
            
            closeButton = AddCancelButton(I18n.Get("VisitedCountriesCloseButton"));
            ButtonFactory.Design3.Style(closeButton, ButtonStyles.Accent.Large);
            
            scrollView = ListViewFactory.Create(transform);
            scrollView.name = "scrollView";
            // Destroying the vertical scroll bar's GameObject leaves the list scrolling without a
            // visible bar.
            Destroy(scrollView.VerticalScrollBar.gameObject);

            loadingView = UIRect.Create<LoadingView>(scrollView.transform, "loadingView");
            loadingView.BackgroundColor =  Common.Consts.Colors.Red;

            errorView = UIRect.Create<ErrorScreenOverlayView>(scrollView.transform, "errorView");
            // Retry reloads through the controller, which hides this overlay and shows the loading
            // view again.
            errorView.Retry = () => controller.LoadCountries();
        }

        public void ToggleLoadingView(bool show)
        {
            loadingView.Active = show;
        }

        public void ToggleErrorView(bool show)
        {
            errorView.Active = show;
            // Navigation is rebuilt on every toggle because the overlay decides whether the retry
            // button or the country grid is focusable. Until a navigation has been passed in,
            // dialogNavigation is null and UpdateNavigation returns at once.
            UpdateNavigation(dialogNavigation);
        }

        public void SetData(List<AchievementCountry> countries)
        {
            ToggleLoadingView(false);

            // A null or empty result shows the error overlay and returns before ClearCountryViews,
            // so any earlier country views remain.
            if (countries.IsNullOrEmpty())
            {
                ToggleErrorView(true);
                return;
            }

            if (!countryItemViews.IsNullOrEmpty())
            {
                ClearCountryViews();
            }

            var countryNames = new List<(string name, bool visitedByTheUser)>();
            
            // Codes are matched to CountryIso3166 by two-letter code, and codes with no match are
            // dropped, so there can be fewer views than countries. Names are translated before
            // sorting, so the order follows the displayed text.
            foreach (var country in countries)
            {
                CountryIso3166 countryIso = CountryIso3166.Countries.FirstOrDefault(c => c.TwoLetterCode == country.Code);
                if (countryIso != null)
                {
                    countryNames.Add((countryIso.Translate(), country.VisitedByTheUser));
                }
            }
            
            foreach (var item in countryNames.OrderBy(c => c.name))
            {
                CreateCountryView(item.name, item.visitedByTheUser);
            }
            
            // This runs after the views exist, so the navigation it rebuilds includes them.
            ToggleErrorView(false);
            NeedsLayoutChildren = true;
        }

        private void CreateCountryView(string name, bool visitedByTheUser)
        {
            CountryItemView countryItemView = UIRect.Create<CountryItemView>(scrollView.Content.transform);
            countryItemView.name = $"CountryItemView_{name}";
            countryItemView.Set(name, visitedByTheUser);
            
            countryItemViews.Add(countryItemView);
        }
        
        private void ClearCountryViews()
        {
            foreach (CountryItemView countryItemView in countryItemViews)
            {
                Destroy(countryItemView.gameObject);
            }
            
            countryItemViews.Clear();
        }

        public override void SetPreferredSize()
        {
            var parentSize = ParentSize;
            // For example, a parent 1000 wide with Insets.leftRight 40 gives min(1172, 920) = 920;
            // a large parent is capped at 1172 by 872.
            Width = Mathf.Min(MaxSize.x, parentSize.x - 2f * Insets.leftRight);
            Height = Mathf.Min(MaxSize.y, parentSize.y - 2f * Insets.topBottom);

            NeedsLayoutChildren = true;
        }

        private int GetGridColumns()
        {
            // Columns = floor(scroll width / 332), at least 1: a width of 1100 gives 3, and a
            // width of 200 gives 1. The same count feeds both GridLayout and the grid navigation.
            return Mathf.Max(1, Mathf.FloorToInt(scrollView.Width / CountryItemView.ViewWidth));
        }

        public override void UpdateNavigation(UINavigation navigation)
        {
            if (navigation == null)
                return;

            dialogNavigation = navigation;
            dialogNavigation.Deselect();
            dialogNavigation.Clear();

            // The close button node is always added, whichever other nodes follow.
            Node closeButtonNode = dialogNavigation.Add(closeButton.ButtonComponent);

            if (errorView.Active)
            {
                // While the error overlay is up, only retry and close are navigable: retry sits
                // above close and gets the default focus.
                Node errorViewNode = dialogNavigation.Add(errorView.ButtonComponent);
                errorViewNode.Down(closeButtonNode);
                closeButtonNode.Up(errorViewNode);

                dialogNavigation.Default = errorViewNode;
                dialogNavigation.UpdateTopology();
                return;
            }

            if (countryItemViews.IsNullOrEmpty())
                return;

            var nodes = new List<Node>();
            // One node per country view, in the same sorted order that LayoutChildren hands to
            // GridLayout.
            countryItemViews.ForEach(cv => { nodes.Add(dialogNavigation.Add(cv.SelectableComponent)); });

            NavigationNodesFactory.CreateGridNavigation(nodes, GetGridColumns(),
                null, null, closeButtonNode);

            // Up from close leads to the first country, but close stays the default focus.
            closeButtonNode.Up(nodes.FirstOrDefault());

            dialogNavigation.Default = closeButtonNode;
            dialogNavigation.UpdateTopology();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The scroll area starts 40 below the title and gets the height left after the close
            // button and the top and bottom insets.
            float labelsSpace = titleLabel.Bottom + 40;

            scrollView.Width = Width - Insets.leftRight;
            scrollView.Height = Height - labelsSpace - closeButton.Height - Insets.top - Insets.bottom;
            scrollView.Top = labelsSpace;
            scrollView.CenterX = Width / 2;
            
            // The loading view sits at the scroll area's center, while the error overlay fills the
            // whole area.
            loadingView.Position = scrollView.Size / 2;

            errorView.Size = scrollView.Size;
            errorView.Center = scrollView.Size / 2;

            if (countryItemViews.IsNullOrEmpty())
                return;

            countryItemViews.ForEach(cv => { cv.SetPrefferredSize(); });
            // Items are sized before GridLayout runs, which receives the values 4 and 48 and the
            // same column count used for navigation.
            GridLayout.LayoutGroup(countryItemViews, Vector2.zero, 4, 48, GetGridColumns());
            
            // Content height ends 4 below the last item, and the content is then moved back to the
            // viewport's position on every layout pass.
            scrollView.Content.Height = countryItemViews.Last().Bottom + 4;
            scrollView.Content.Position = scrollView.Viewport.Position;
        }

        /// <summary>
        /// One 332 by 32 grid cell: a 24-unit check icon at the left and the name label starting 32
        /// in, cut with an ellipsis. Its Selectable is what navigation focuses.
        /// </summary>
        private class CountryItemView : UIRect
        {
            public const float ViewWidth = 332;
            public const float ViewHeight = 32;
            
            private const float IconSize = 24;
            
            private UIImage visitedIcon;
            private UILabel titleLabel;
            
            public UnityEngine.UI.Selectable SelectableComponent { get; private set; }

            protected override void Initialize()
            {
                base.Initialize();
                
                visitedIcon = UIRect.Create<UIImage>(transform, "visitedIcon");
                visitedIcon.Sprite = Resources.Load<Sprite>("Images/Design3/Achievements/icon-yes-bold");
                visitedIcon.Size = new Vector2(IconSize, IconSize);

                titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Text24, Common.Consts.Colors.Design3.Text.Default);
                titleLabel.OverflowMode = TMPro.TextOverflowModes.Ellipsis;
                
                SelectableComponent = AddComponent<UnityEngine.UI.Selectable>();
            }

            public void Set(string title, bool visited)
            {
                titleLabel.Text = title;
                visitedIcon.Active = visited;

                // Visited countries show the icon and tint both icon and label with the positive
                // color; others hide the icon and use the default text color.
                Color color = visited ? Common.Consts.Colors.Design3.Text.Positive : Common.Consts.Colors.Design3.Text.Default;
                titleLabel.Color = color;
                visitedIcon .Color = color;
            }

            public void SetPrefferredSize()
            {
                Size = new Vector2(ViewWidth, ViewHeight);
                NeedsLayoutChildren = true;
            }

            protected override void LayoutChildren()
            {
                base.LayoutChildren();

                titleLabel.TrimSize();

                visitedIcon.Left = 0;
                visitedIcon.CenterY = Height / 2;

                // ViewHeight (32) is reused as the label's left offset, leaving room for the
                // 24-wide icon plus a gap of 8.
                float space = ViewHeight;
                titleLabel.Size = new Vector2(Width - space, Height);
                titleLabel.Left = space;
                titleLabel.CenterY = Height / 2;
            }
        }
    }
}
