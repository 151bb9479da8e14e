/*
 * Header bar with a title label, a close button and a horizontal row for caller-supplied content.
 * Height is 75 on mobile platforms and 100 elsewhere; on each layout the bar takes the width of
 * its enclosing screen and narrows an over-wide title. The close button invokes whatever
 * CloseButtonAction holds at click time, so the action can be set or replaced after Initialize.
 */
using System;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Common.Title
{
    public class TitleViewBase : UIRect
    {
        public UIButton CloseButton { get; protected set; }
        public Action CloseButtonAction { get; set; }

        public HorizontalLayoutGroup LeftSideLayout { get; private set; }

        protected UIImageLabel titleLabel;
        private UIRect leftSideContent;

        public virtual int GetHeight()
        {
            return Platform.IsMobile ? 75 : 100;
        }

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = ImageLabelFactory.Create(transform, 36, Consts.FontTypeFace.Proportional);
            titleLabel.name = "titleLabel";
            titleLabel.Label.Color = Colors.White;
            titleLabel.RaycastTarget = false;

            CloseButton = ButtonFactory.Create(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            CloseButton.name = "CloseButton";
            CloseButton.Size = new Vector2(48, 48);
            CloseButton.Image.Size = new Vector2(25, 25);
            CloseButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            CloseButton.BackgroundColor = Colors.Clear;
            CloseButton.OnClick.AddListener(() =>
            {
                CloseButtonAction?.Invoke();
            });

            leftSideContent = Create<UIRect>(transform, "leftSideContent");
            // Children keep their own sizes; the group only lines them up 10 apart.
            LeftSideLayout = leftSideContent.AddComponent<HorizontalLayoutGroup>();
            LeftSideLayout.childControlHeight = false;
            LeftSideLayout.childControlWidth = false;
            LeftSideLayout.childForceExpandHeight = false;
            LeftSideLayout.childForceExpandWidth = false;
            LeftSideLayout.spacing = 10;
            Height = GetHeight();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var screen = GetComponentInParent<BaseScreen>();
            // Outside a BaseScreen the width is left as it was set.
            if(screen)
            {
                Width = screen.Width;
            }

            titleLabel.Width = Width;
            titleLabel.Height = GetHeight();

            // Keeps the label at most Width - 230 wide; e.g. on an 800-wide bar a 650-wide label
            // is cut to 570 and auto-sizing is turned on.
            if (titleLabel.Label.Width > Width - 230)
            {
                titleLabel.Label.Width = Width - 230;
                titleLabel.Label.EnableAutoSizing = true;
            }
            titleLabel.Layout(0.5f, 0, 0.5f, 0);
            CloseButton.Layout(1, 0, 1, 0, 0, 24, 30, 0);
            leftSideContent.Layout(0, 0, 0, 0, 30, 24, 0, 0);
        }

        /// <summary>
        /// Sizes the label to its text and then pads it by 10 in width and 3 in height, e.g. 200x40
        /// becomes 210x43; LayoutChildren may narrow it afterwards.
        /// </summary>
        public void SetTitle(string title)
        {
            titleLabel.Text = title;
            titleLabel.Size = new Vector2(Width, GetHeight());
            titleLabel.Label.TrimSize();

            var titleLabelSize = titleLabel.Label.Size;
            titleLabelSize.x += 10;
            titleLabelSize.y += 3;
            titleLabel.Label.Size = titleLabelSize;
        }

        public void SetTitleIcon(Sprite icon, Vector2 iconSize)
        {
            titleLabel.Image.Sprite = icon;
            titleLabel.Image.Size = iconSize;
        }

        /// <summary>
        /// Reparenting into the layout-group container is all that is needed; the group places the
        /// child in its row.
        /// </summary>
        public void AddLeftSideContent(UIRect content)
        {
            content.Parent = leftSideContent.transform;
        }

    }
}
