using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI.PageView
{
    /// <summary>
    /// Pages side by side, each as large as the view; one is shown at a time.
    /// </summary>
    public class UIPageView : UIView
    {
        private readonly List<UIRect> pages = new List<UIRect>();
        private UIView content;

        public int PageCount => pages.Count;

        public int CurrentPage { get; private set; }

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
            ShowPage(Mathf.Min(CurrentPage, Mathf.Max(0, pages.Count - 1)));
        }

        public void RemoveAllPages(bool destroy)
        {
            for (var i = pages.Count - 1; i >= 0; i--)
            {
                RemovePage(i, destroy);
            }
        }

        public void ShowNextPage() => ShowPage(CurrentPage + 1);

        public void ShowPreviousPage() => ShowPage(CurrentPage - 1);

        public void ShowPage(int index)
        {
            CurrentPage = Mathf.Clamp(index, 0, Mathf.Max(0, pages.Count - 1));
            NeedsLayoutChildren = true;
        }

        protected override void Initialize()
        {
            base.Initialize();
            MaskChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Content.Position = new Vector2(-CurrentPage * Width, 0);
            Content.Size = new Vector2(Width * pages.Count, Height);
            for (var i = 0; i < pages.Count; i++)
            {
                pages[i].Position = new Vector2(i * Width, 0);
                pages[i].Size = Size;
            }
        }
    }
}
