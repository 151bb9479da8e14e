/*
 * Lays out filter tag buttons left to right in wrapping rows with 16 gaps, under an optional
 * title. On the second row and later, the first button whose neighbour would not also fit on that
 * row is replaced by a "+ N" button that counts the hidden buttons. The list expands to show every
 * button when that button is pressed or a hidden button is selected. When disabled, a notice label
 * replaces the buttons. The view stays inactive while it has no buttons. Each layout records the
 * final row and raises NeedsNavigationUpdate so a parent can rebuild navigation from the active
 * buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.User.Model;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Search.FilterPanel
{
    public class TagListView : UIRect, IFilterSection
    {
        /// <summary>
        /// This is the row count from which compact mode may cut the list off.
        /// </summary>
        private const int CompactViewCount = 2;

        /// <summary>
        /// Returns a new list each time, so callers cannot change the internal list, and Count
        /// builds a copy too.
        /// </summary>
        public List<FilterButtonExtraCrossView> Buttons => buttons.ToList();

        public int Count => Buttons.Count;

        public bool ShowTitle
        {
            // Reads false and ignores writes until SetTitle has created the title.
            get => title != null && title.Active;
            set
            {
                if (title == null)
                {
                    return;
                }
                title.Active = value;
                NeedsLayoutChildren = true;
            }
        }

        public bool Disable
        {
            // Reads false and ignores writes until SetDisableLabel has created the label.
            get => disableLabel != null && disable;
            set
            {
                if (disableLabel == null || disable == value)
                {
                    return;
                }
                disable = value;
                NeedsLayoutChildren = true;
            }
        }

        private bool IsAnySelected => buttons.Any(b => b.Selected);

        private readonly List<FilterButtonExtraCrossView> buttons = new List<FilterButtonExtraCrossView>();
        /// <summary>
        /// These are the buttons on the final row found by the latest ComputeVisibleButtons, used
        /// to link downward navigation when this is the last section.
        /// </summary>
        private readonly List<SimpleButton> lastLine = new List<SimpleButton>();
        public Action<FilterButtonExtraCrossView> SelectionChanged;
        private UILabel title;
        private UIImageLabel disableLabel;
        private bool disable;
        private SimpleButton moreButton;
        /// <summary>
        /// Once true, compact mode is off. The more button or a hidden selected button sets it, and
        /// SetTitle resets it to whether any button is selected.
        /// </summary>
        private bool showAll;

        protected override void Initialize()
        {
            base.Initialize();
            LayoutChildrenMode = LayoutChildrenModeType.Width;
            // The view stays hidden until the first button is added.
            Active = false;
        }

        protected void SetTitle(string titleText)
        {
            if (title == null)
            {
                title = LabelFactory.Design3.Create(transform, "title", LabelStyles.Text24Bold, Colors.Design3.Text.Muted);
                title.OverflowMode = TextOverflowModes.Ellipsis;
            }
            title.Text = titleText;
            title.TrimSize();

            showAll = IsAnySelected;
            NeedsLayoutChildren = true;
        }
        public void ClearSelection()
        {
            buttons.ForEach(button => button.Selected = false);
            NeedsLayoutChildren = true;
        }

        public void SetDisableLabel(string text)
        {
            disableLabel = SectionView.CreateNoticeLabel(transform, "disableLabel", text);
            disableLabel.Active = false;
        }

        protected void AddButton(string text, string slug, bool selected = false, Sprite icon = null)
        {
            // The slug names the game object.
            var button = AddButton<FilterButtonExtraCrossView>($"button_{slug}", selected);
            button.Set(text, icon, slug);
            button.SetPreferredSize();
        }
        
        public void AddButton(MPCommon.Messages.CountryIso3166 country, bool selected = false)
        {
            var button = AddButton<CountryFilterButtonExtraCrossView>($"button_{country.TwoLetterCode}", selected);
            button.Set(country);
            button.SetPreferredSize();
        }
        
        public void AddButton(IPublicUserProfile author, bool selected = false)
        {
            var button = AddButton<AuthorFilterButtonExtraCrossView>($"button_{author.Username}", selected);
            button.Set(author);
            button.SetPreferredSize();
        }

        private T AddButton<T>(string goName, bool selected) where T : FilterButtonExtraCrossView
        {
            var button = Create<T>(transform, goName);
            button.AddAddressableFilterButtonAnalytics();
            // The initial selection is applied before AddButton installs the SelectionChanged
            // wrapper below.
            button.Selected = selected;
            AddButton(button);
            return button;
        }
        
        public void AddButton(FilterButtonExtraCrossView button)
        {
            button.Parent = transform;
            // This replaces the button's own handler. The list's listener is called first, and the
            // button is laid out before the view is marked for relayout so that its current width
            // is used.
            button.SelectionChanged = _ =>
            {
                SelectionChanged?.Invoke(button);
                button.LayoutChildrenIfNeeded();
                NeedsLayoutChildren = true;
            };
            buttons.Add(button);
            Active = true;
            NeedsLayoutChildren = true;
        }

        public void RemoveButton(FilterButtonExtraCrossView button, bool destroy = true)
        {
            buttons.Remove(button);
            if (destroy)
            {
                Destroy(button.gameObject);
            }

            // An empty list hides itself and asks for navigation to be rebuilt, since it has no
            // nodes left.
            if (Count == 0)
            {
                Active = false;
                NeedsNavigationUpdate?.Invoke();
            }
            NeedsLayoutChildren = true;
        }

        public void ClearButtons()
        {
            buttons.ForEach(button => Destroy(button.gameObject));
            buttons.Clear();
            if (moreButton != null)
            {
                moreButton.Active = false;
            }
            // Layout runs at once rather than being deferred, so the height collapses to the title
            // bottom, or to 0, before the view is deactivated.
            LayoutChildren();
            Active = false;
        }

        private SimpleButton GetMoreButton(int value)
        {
            // The more button is created once and reused. Pressing it expands the list for good
            // and hides the button.
            if (moreButton == null)
            {
                moreButton = ButtonFactory.Design3.Create(transform, "moreButton", ButtonStyles.Selectable.Off, null, null, 
                    true, () =>
                    {
                        showAll = true;
                        moreButton.Active = false;
                        NeedsLayoutChildren = true;
                    });
            }
            moreButton.Text = $"+ {value}";
            moreButton.SetPreferredSize();
            moreButton.Active = true;
            return moreButton;
        }

        private int ComputeVisibleButtons()
        {
            var lineWidth = 0f;
            int lines = 1;
            lastLine.Clear();
            for (var i = 0; i < buttons.Count; ++i)
            {
                var button = buttons[i];
                // The wrap test counts a 16 gap even for the first button on a row, and the gap is
                // added to lineWidth only between buttons on the same row.
                if (lineWidth + button.Width + 16 > Width)
                {
                    lineWidth = 0;
                    lines++;
                    lastLine.Clear();
                }
                else if (lineWidth > 0)
                {
                    lineWidth += 16;
                }
                lastLine.Add(button);
                // Example with Width 400 and buttons 100 wide: buttons 0 to 2 fill row one at 332,
                // and button 3 wraps. At button 5, lineWidth is 232 and 232+100+100+32 > 400, so 5
                // is returned. Buttons 0 to 4 show, and "+ N" takes button 5's place.
                if (i < buttons.Count - 1 && lines >= CompactViewCount && lineWidth + button.Width + buttons[i + 1].Width + 32 > Width && !showAll)
                {
                    // add plus button that has the count and remove the whole bunch of them
                    return i;
                }
                lineWidth += button.Width;
            }
            return buttons.Count;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            if (title != null)
            {
                title.Width = Width;
            }
            var lineWidth = 0f;
            if (disable && disableLabel == null)
            {
                return;
            }
            // In disabled mode the notice goes 24 below the title and is clamped to the view
            // width, the height ends at the notice, and every button is hidden.
            if (disable)
            {
                disableLabel.Active = true;
                disableLabel.Position = new Vector2(0, title != null ? title.Bottom + 24 : 0);
                disableLabel.Width = Mathf.Min(disableLabel.Width, Width);
                Height = disableLabel.Bottom;
                buttons.ForEach(b => b.Active = false);
                NeedsNavigationUpdate?.Invoke();
                return;
            }
            if (disableLabel != null)
            {
                disableLabel.Active = false;
            }
            var top = title != null ? title.Bottom + 24 : 0;
            var compactCount = ComputeVisibleButtons();
            var otherButtons = buttons.Count - compactCount;
            if (otherButtons > 0)
            {
                // do not allow compact view if an other button is selected
                if (buttons.GetRange(compactCount, otherButtons).Any(b => b.Selected))
                {
                    showAll = true;
                }
            }
            if (showAll)
            {
                compactCount = buttons.Count;
            }
            var visibleButtons = buttons
                .GetRange(0, compactCount)
                .Select(b => (UIRect)b)
                .ToList();
            if (compactCount < buttons.Count)
            {
                // The more button is added as the last visible item, so it wraps like a tag.
                visibleButtons.Add(GetMoreButton(buttons.Count - compactCount));
            }
            else if (moreButton != null)
            {
                moreButton.Active = false;
            }
            for (var i = 0; i < buttons.Count; ++i)
            {
                // Hidden buttons are deactivated so that GetNodes leaves them out of navigation.
                buttons[i].Active = i < compactCount;
            }
            
            UIRect last = null;
            foreach (var item in visibleButtons)
            {
                last = item;
                // This uses the same wrap rule as ComputeVisibleButtons so the rows match. A new
                // row starts below the wrapping item's own height plus 16.
                if (lineWidth + last.Width + 16 > Width)
                {
                    top += last.Height + 16;
                    lineWidth = 0;
                }
                else if (lineWidth > 0)
                {
                    lineWidth += 16;
                }
                last.Top = top;
                last.Left = lineWidth;
                lineWidth += last.Width;
            }
            // The height is the last item's bottom, or the title bottom when there are no items,
            // or 0.
            Height = last != null ? last.Bottom : title != null ? title.Bottom : 0;
            NeedsNavigationUpdate?.Invoke();
        }

        private List<Node> GetNodes(UINavigation navigation)
        {
            // Node order is the active buttons in list order, then the more button, so the first
            // and last nodes bound the box.
            var nodes = buttons.Where(b => b.Active).Select(button => navigation.Add(button.ButtonComponent)).ToList();
            if (moreButton != null && moreButton.Active)
            {
                nodes.Add(navigation.Add(moreButton.ButtonComponent));
            }
            return nodes;
        }

        public NavBox GetBorderNodes(UINavigation navigation)
        {
            var nodes = GetNodes(navigation);
            
            if (nodes.Count != 0)
            {
                // Top, right and left all use the first node, and bottom uses the last node.
                return new NavBox(nodes.FirstOrDefault(), nodes.FirstOrDefault(), nodes.LastOrDefault(), nodes.FirstOrDefault());
            }
            return null;
        }

        public void Navigation(UINavigation navigation, NavBox neighbours, RectTransform panel, bool last)
        {
            var nodes = GetNodes(navigation);
            foreach (var node in nodes)
            {
                node.Left(panel, 1f).Right(panel, 1f);
                node.Up(panel, -1f).Down(panel, -1f);
            }
            // Only in the last section do the final-row buttons link down to the outer bottom. The
            // neighbours may be null, hence the null-conditional calls.
            if (last)
            {
                foreach (var button in lastLine)
                {
                    navigation.Add(button.ButtonComponent)?.Down(neighbours?.Bottom);
                }
            }
        }

        public Action NeedsNavigationUpdate { get; set; }
    }
}
