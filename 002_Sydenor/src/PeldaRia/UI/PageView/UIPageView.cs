/*
 * Lays out a row of pages inside a masked view and scrolls between them by moving one shared
 * content view. AddPage reparents each page under that lazily created content view, and every
 * change to the page list or to CurrentPage only raises NeedsLayoutChildren. LayoutChildren then
 * sizes and places the pages and slides the content so that the first visible page sits at the
 * left edge. CurrentPage is always clamped into the page range, so removing pages cannot leave it
 * pointing past the end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI.PageView
{
    /// <summary>
    /// Pages side by side; VisiblePageCount of them share the view's width, each inset by PageInsets.
    /// </summary>
    public class UIPageView : UIView
    {
        /// <summary>
        /// Page order here is the left-to-right order on screen; a page's index is its slot in the
        /// content view.
        /// </summary>
        private readonly List<UIRect> pages = new List<UIRect>();
        private UIView content;

        public int PageCount => pages.Count;

        public int CurrentPage { get; private set; }

        public int VisiblePageCount { get; set; } = 1;

        public Insets PageInsets { get; set; } = Insets.zero;

        /// <summary>
        /// Paging snaps at once; kept for callers that turn a swipe's damping off.
        /// </summary>
        public bool IsDampingDisabled { get; set; }

        /// <summary>
        /// Each page gets an equal share of the view's width, for example a Width of 300 with three
        /// visible pages gives 100; values below one count as one, so the division never runs by
        /// zero.
        /// </summary>
        private float PageWidth => Width / Mathf.Max(1, VisiblePageCount);

        private UIView Content => content != null ? content : content = Create<UIView>(transform, "content");

        public void AddPage(UIRect page)
        {
            page.Parent = Content.transform;
            pages.Add(page);
            NeedsLayoutChildren = true;
        }

        public UIRect GetPage(int index) => pages[index];

        /// <summary>
        /// Takes the page out; with destroy, its game object goes too.
        /// </summary>
        public void RemovePage(int index, bool destroy)
        {
            var page = pages[index];
            pages.RemoveAt(index);
            if (destroy && page != null)
            {
                Destroy(page.gameObject);
            }
            // Pulls CurrentPage back into range after the removal, for example from 4 to 3 when
            // the last of five pages goes; with no pages left it becomes 0.
            ShowPage(Mathf.Min(CurrentPage, Mathf.Max(0, pages.Count - 1)));
        }

        public void RemoveAllPages(bool destroy)
        {
            // Runs from the end because each RemovePage shifts the later indices down, so counting
            // upward would skip pages.
            for (var i = pages.Count - 1; i >= 0; i--)
            {
                RemovePage(i, destroy);
            }
        }

        public void ShowNextPage() => ShowPage(CurrentPage + 1);

        public void ShowPreviousPage() => ShowPage(CurrentPage - 1);

        public void ShowPage(int index)
        {
            // Out-of-range requests stop at the ends instead of failing, for example ShowPage(5)
            // with three pages shows page 2, and ShowPreviousPage on page 0 stays on 0.
            CurrentPage = Mathf.Clamp(index, 0, Mathf.Max(0, pages.Count - 1));
            NeedsLayoutChildren = true;
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Clips the content view, which is as wide as all pages together, to the visible
            // window.
            MaskChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Stops the window at the last full set of pages, for example with five pages, two
            // visible and CurrentPage 4, the first visible page is 3, so no empty slot shows on
            // the right.
            var first = Mathf.Clamp(CurrentPage, 0, Mathf.Max(0, pages.Count - Mathf.Max(1, VisiblePageCount)));
            // Shifts the whole strip left by whole page widths; the pages themselves keep fixed
            // positions inside it.
            Content.Position = new Vector2(-first * PageWidth, 0);
            Content.Size = new Vector2(PageWidth * pages.Count, Height);
            for (var i = 0; i < pages.Count; i++)
            {
                // Every page keeps its own slot and shrinks inward by PageInsets on all four
                // sides.
                pages[i].Position = new Vector2(i * PageWidth + PageInsets.left, PageInsets.top);
                pages[i].Size = new Vector2(PageWidth - PageInsets.leftRight, Height - PageInsets.topBottom);
            }
        }
    }
}
