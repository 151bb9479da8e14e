/*
 * Shows a dialog listing countries in a scrollable grid, each marked as visited or not. The
 * attached controller loads the data and drives the dialog through ToggleLoadingView,
 * ToggleErrorView and SetData. SetData replaces the rows, sorted by translated name, and shows an
 * error overlay with a retry action for a null or empty result. Focus navigation is rebuilt
 * whenever the error view toggles, wiring the close button to either the retry button or the grid
 * of rows. Layout sizes the dialog up to a fixed maximum and fills the area between title and
 * close button with as many columns as fit.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Views;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using PeldaRia.Utils.Exceptions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.UserProfile.Career.Achievement.Dialog
{
    public class VisitedCountriesInfoDialog : Design3Dialog
    {
        /// <summary>
        /// Upper bound on the dialog size; smaller parents shrink it in SetPreferredSize.
        /// </summary>
        private static readonly Vector2 MaxSize = new(1172f, 872f);

        private readonly List<CountryItemView> countryItemViews = new();
        private SimpleButton closeButton;
        private LoadingView loadingView;
        private global::PeldaRia.UI.UIScrollView scrollView;
        private ErrorScreenOverlayView errorView;
        /// <summary>
        /// Holds the navigation last passed to UpdateNavigation so ToggleErrorView can rebuild it.
        /// Until one is supplied it stays null and UpdateNavigation returns early.
        /// </summary>
        private UINavigation dialogNavigation;
        
        private VisitedCountriesInfoDialogController controller;

        protected override void Awake()
        {
            base.Awake();
            // The retry callback wired in Initialize reads this field only when invoked, so it
            // must be set before any retry happens.
            controller = this.AddComponent<VisitedCountriesInfoDialogController>();
        }
        
        protected override void Initialize()
        {
            base.Initialize();
            SetTitle(I18n.Get("VisitedCountriesInfoDialogTitle"));

            closeButton = AddCancelButton(I18n.Get("VisitedCountriesCloseButton"));
            ButtonFactory.Design3.Style(closeButton, ButtonStyles.Accent.Large);

            scrollView = ListViewFactory.Create(transform);
            scrollView.name = "scrollView";
            // The vertical scrollbar is destroyed, so the list scrolls with no visible bar.
            Destroy(scrollView.VerticalScrollBar.gameObject);

            loadingView = UIRect.Create<LoadingView>(scrollView.transform, name: "loadingView");
            loadingView.BackgroundColor = Colors.Red;
            
            errorView = UIRect.Create<ErrorScreenOverlayView>(scrollView.transform, name: "errorView");
            // Retry reruns the controller's load, which hides the error and shows the loading view
            // again.
            errorView.Retry = () => controller.LoadCountries();
        }

        public void ToggleLoadingView(bool show)
        {
            loadingView.Active = show;
        }

        public void ToggleErrorView(bool show)
        {
            errorView.Active = show;
            // The focusable set switches between the retry button and the country rows, so
            // navigation is rebuilt on every toggle.
            UpdateNavigation(dialogNavigation);
        }

        public void SetData(List<AchievementCountry> countries)
        {
            ToggleLoadingView(false);

            // A null or empty list shows the error overlay instead of an empty grid; rows from an
            // earlier load are not removed on this path.
            if (countries.IsNullOrEmpty())
            {
                ToggleErrorView(true);
                return;
            }

            if (!countryItemViews.IsNullOrEmpty())
                ClearCountryViews();

            var localizedCountries = new List<(string title, bool visited)>();
            foreach (var country in countries)
            {
                // Countries are matched by two-letter code. Codes missing from the country table
                // are dropped, so the grid can have fewer rows than the input.
                var countryIso3166 = MPCommon.Messages.CountryIso3166.Countries.FirstOrDefault(c => c.TwoLetterCode == country.Code);
                if (countryIso3166 != null)
                {
                    localizedCountries.Add((countryIso3166.Translate(), country.VisitedByTheUser));
                }
            }
            
            // Rows are sorted by the translated title, so the order follows the names in the
            // current language. OrderBy is stable, so equal titles keep their input order.
            foreach (var (title, visited) in localizedCountries.OrderBy(c => c.title))
            {
                CreateCountryView(title, visited);
            }

            // This comes after the rows are created because ToggleErrorView also rebuilds
            // navigation, which must now include the new rows.
            ToggleErrorView(false);
            NeedsLayoutChildren = true;
        }
        
        private void CreateCountryView(string name, bool visitedByTheUser)
        {
            var cv = UIRect.Create<CountryItemView>(scrollView.Content.transform);
            cv.name = $"{nameof(CountryItemView)}_{name}";
            cv.Set(name, visitedByTheUser);
            
            countryItemViews.Add(cv);
        }

        private void ClearCountryViews()
        {
            foreach (var cv in countryItemViews)
            {
                Destroy(cv.gameObject);
            }

            countryItemViews.Clear();
        }
        
        public override void SetPreferredSize()
        {
            var parentSize = ParentSize;
            // Example: with a 1000-wide parent and Insets.leftRight of 40, the width is min(1172,
            // 920) = 920.
            Width = Mathf.Min(MaxSize.x, parentSize.x - 2 * Insets.leftRight);
            Height = Mathf.Min(MaxSize.y, parentSize.y - 2 * Insets.topBottom);
            NeedsLayoutChildren = true;
        }

        private int GetGridColumns()
        {
            // The column count is the number of whole row widths that fit, at least one. A
            // 1100-wide scroll view gives floor(1100/332) = 3; a 300-wide one gives 1 from the Max
            // guard.
            return Mathf.Max(1, Mathf.FloorToInt(scrollView.Width / CountryItemView.ViewWidth));
        }

        public override void UpdateNavigation(UINavigation navigation)
        {
            if (navigation == null)
                return;

            dialogNavigation = navigation;
            dialogNavigation.Deselect();
            dialogNavigation.Clear();
            // The close button is always registered. In the error case, the retry button sits
            // above it and becomes the default focus.
            var closeButtonNode = dialogNavigation.Add(closeButton.ButtonComponent);

            if (errorView.Active)
            {
                var node = dialogNavigation.Add(errorView.ButtonComponent);
                node.Down(closeButtonNode);
                closeButtonNode.Up(node);
                dialogNavigation.Default = node;

                dialogNavigation.UpdateTopology();
                return;
            }
            
            // With no rows, only the close button node is added.
            if (countryItemViews.IsNullOrEmpty())
                return;

            var nodes = new List<Node>();
            countryItemViews.ForEach(cv => nodes.Add(dialogNavigation.Add(cv.SelectableComponent)));
            // The grid navigation uses the same column count as the layout, so directional moves
            // follow the visual grid. Up from the close button goes to the first row, and the
            // close button is the default focus.
            NavigationNodesFactory.CreateGridNavigation(nodes, GetGridColumns(), returnNode: closeButtonNode);
            closeButtonNode.Up(nodes.FirstOrDefault());
            dialogNavigation.Default = closeButtonNode;
            dialogNavigation.UpdateTopology();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            var topMargins = titleLabel.Bottom + 40;

            scrollView.Width = Width - Insets.leftRight;
            // The scroll area takes the height left after the title plus 40, the close button and
            // the top and bottom insets.
            scrollView.Height = Height - topMargins - closeButton.Height - Insets.top - Insets.bottom;
            scrollView.Top = topMargins;
            scrollView.CenterX = Width / 2;
            loadingView.Position = scrollView.Size / 2;
            errorView.Size = scrollView.Size;
            errorView.Center = scrollView.Size / 2;

            if (countryItemViews.IsNullOrEmpty())
                return;

            countryItemViews.ForEach(cv => cv.SetPrefferredSize());
            GridLayout.LayoutGroup(countryItemViews, Vector2.zero, 4f, 48f, GetGridColumns());
            // The content height is the last row's bottom plus 4, so the final grid row can be
            // scrolled into view. All rows share one height, so the last row is also the lowest.
            scrollView.Content.Height = countryItemViews.Last().Bottom + 4;

            // Returns the list to its starting scroll position on every layout.
            scrollView.Content.Position = scrollView.Viewport.Position;
        }


        private class CountryItemView : UIRect
        {
            /// <summary>
            /// ViewWidth sets each row's size and also the number of grid columns in
            /// GetGridColumns.
            /// </summary>
            public const float ViewWidth = 332f;
            public const float ViewHeight = 32f;

            private const float IconSize = 24f;
            
            private UIImage visitedIcon;
            private UILabel titleLabel;

            public Selectable SelectableComponent { get; private set; }

            protected override void Initialize()
            {
                base.Initialize();

                visitedIcon = UIRect.Create<UIImage>(transform, "visitedIcon");
                visitedIcon.Sprite = Resources.Load<Sprite>("Images/Design3/Achievements/icon-yes-bold");
                visitedIcon.Size = new Vector2(IconSize, IconSize);

                titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Text24, Design3.Text.Default);
                titleLabel.OverflowMode = TextOverflowModes.Ellipsis;

                SelectableComponent = this.AddComponent<Selectable>();
            }

            public void Set(string title, bool visited)
            {
                titleLabel.Text = title;
                // Unvisited rows hide the icon; visited rows tint both icon and title with the
                // positive colour.
                visitedIcon.Active = visited;

                var color = visited ? Design3.Text.Positive : Design3.Text.Default;
                
                titleLabel.Color = color;
                visitedIcon.Color = color;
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

                // The title starts at ViewHeight (32), leaving room for the 24-wide icon plus a
                // gap. The space is reserved even when the icon is hidden, so all titles line up.
                var iconSpace = ViewHeight;

                titleLabel.Size = new Vector2(Width - iconSpace, Height);
                titleLabel.Left = iconSpace;
                titleLabel.CenterY = Height / 2;
            }
        }
    }
}
