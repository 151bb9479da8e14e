/*
 * Abstract base for avatar setup screens with two layouts: a normal one, with the title, back
 * button and avatar preview in a left column and subclass content in a right scroll column, and a
 * full-screen avatar preview. Initialize builds every control and asks the subclass for the scroll
 * content through CreateContentView. SetFullScreenAvatarView switches visibility, insets and draw
 * order, then flags a relayout. LayoutChildren positions controls according to
 * isFullScreenAvatarView. Close is routed through that same flag, so leaving full-screen comes
 * before the screen itself closes.
 */
using Sydenor.Backend.Translation;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.UserProfile.Career;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public abstract class BaseAvatarSetupScreen : BaseWorkoutScreen, IScaling<DashboardScaling>
    {
        public const string CloseButtonPath = "Images/Workouts/Icons/icon-close";
        protected const int AvatarTopInset = 208;
        private const int LeftColumnReferenceWidth = 544;
        private const int RightColumnReferenceWidth = 976;

        protected UILabel titleLabel;

        private UILabel titleFullScreenLabel;

        protected UIScrollView contentScrollView;
        protected UIIconButton backButton;
        protected UIIconButton closeFullScreenButton;
        protected AvatarView avatarView;
        protected bool isFullScreenAvatarView;
        protected bool forceCloseScreen;

        /// <summary>
        /// The minimum reference resolution is fixed at 1500 by 800.
        /// </summary>
        Vector2Int? IScaling.MinimumReferenceResolution { get; } = new Vector2Int(1500, 800);
        public override float VerticallScrollOffsetTop { get; } = 340;

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            // CreateContentView runs before avatarView, the labels and the buttons are created, so
            // an override cannot use them yet.
            contentScrollView = CreateContentView();

            avatarView = UIRect.Create<AvatarView>(transform);
            avatarView.name = nameof(avatarView);
            avatarView.MaskChildren = true;
            avatarView.ShowAvatarCustomizationButton(false);
            avatarView.KeepCustomizationButtonOffset = true;
            avatarView.ShowFullScreenButton(true);
            // Clicking the avatar's full-screen button enters full-screen mode; the close button
            // handles the way back.
            avatarView.FullScreenButtonClicked = () => SetFullScreenAvatarView(true);

            titleLabel = LabelFactory.Design3.Create(transform, nameof(titleLabel), LabelStyles.Display84, Colors.Design3.Text.Default);
            titleLabel.Text = DisplayName;
            titleLabel.EnableAutoSizing = true;
            titleLabel.FontSizeMin = 64;
            // The maximum is the style's own size, so auto-sizing can only shrink the title, down
            // to 64.
            titleLabel.FontSizeMax = titleLabel.FontSize;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            backButton = ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(BackButtonPath));
            backButton.name = nameof(backButton);
            backButton.OnClick.AddListener(Close);

            titleFullScreenLabel = LabelFactory.Design3.Create(transform, nameof(titleFullScreenLabel), LabelStyles.Display84, Colors.Design3.Text.Default);
            titleFullScreenLabel.Alignment = TextAnchor.MiddleLeft;
            titleFullScreenLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            titleFullScreenLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            titleFullScreenLabel.Text = I18n.Other.Get("avatarPreview").ToUpper();
            titleFullScreenLabel.Hidden = true;

            closeFullScreenButton = ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(CloseButtonPath));
            closeFullScreenButton.name = nameof(closeFullScreenButton);
            // This is wired to Close, which leaves full-screen mode rather than closing the screen
            // while the flag is set.
            closeFullScreenButton.OnClick.AddListener(Close);
            closeFullScreenButton.Hidden = true;
        }

        public override UIScrollView GetMainScrollView()
        {
            return contentScrollView;
        }
        protected abstract UIScrollView CreateContentView();

        public override void Close()
        {
            // forceCloseScreen lets a subclass close the whole screen even from full-screen mode.
            if (isFullScreenAvatarView && !forceCloseScreen)
            {
                SetFullScreenAvatarView(false);
            }
            else
            {
                base.Close();
            }
        }

        public virtual void SetFullScreenAvatarView(bool fullScreen)
        {
            isFullScreenAvatarView = fullScreen;

            if (fullScreen)
            {
                // The model is pushed 100 units below the top bar. Without a top bar, it starts at
                // 0, so the inset is 100.
                var topBarHeight = topBar != null ? topBar.Bottom : 0;
                avatarView.ModelViewInsets = new Insets(left: 0, top: topBarHeight + 100, right: 0, bottom: 0);
                // Moving to last sibling draws the avatar over the hidden content. The title,
                // close button and top bar then follow in that order, so the top bar stays on top.
                avatarView.SetAsLastSibling();
                titleFullScreenLabel.SetAsLastSibling();
                closeFullScreenButton.SetAsLastSibling();
                if (topBar != null)
                {
                    topBar.SetAsLastSibling();
                }
            }
            else
            {
                avatarView.ModelViewInsets = Insets.zero;
            }

            avatarView.ShowFullScreenButton(!fullScreen);
            avatarView.KeepCustomizationButtonOffset = !fullScreen;
            avatarView.ShowFullScreenBackground(fullScreen);
            contentScrollView.Hidden = fullScreen;
            backButton.Hidden = fullScreen;
            titleLabel.Hidden = fullScreen;
            closeFullScreenButton.Hidden = !fullScreen;
            titleFullScreenLabel.Hidden = !fullScreen;
            // Positions depend on the new mode, so layout must run again.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            var topBarHeight = topBar != null ? topBar.Bottom : 0;
            if (isFullScreenAvatarView)
            {
                closeFullScreenButton.CenterX = 80;
                closeFullScreenButton.CenterY = topBarHeight + 120;
                titleFullScreenLabel.TrimSize();
                titleFullScreenLabel.Width = Width - 320;
                titleFullScreenLabel.Left = 160;
                titleFullScreenLabel.CenterY = closeFullScreenButton.CenterY;
                avatarView.Width = Width;
                avatarView.Height = Height;
                avatarView.Left = 0;
                avatarView.Top = 0;
            }
            else
            {
                // The column widths are derived by FromReferenceWidth from the 544 and 976
                // reference widths.
                var columnWidth = FromReferenceWidth(LeftColumnReferenceWidth);
                var rightColumnWidth = FromReferenceWidth(RightColumnReferenceWidth);

                backButton.CenterX = 80;
                backButton.CenterY = topBarHeight + 120;
                titleLabel.TrimSize();
                titleLabel.Width = columnWidth;
                titleLabel.Left = 160;
                titleLabel.CenterY = backButton.CenterY;

                avatarView.Width = columnWidth;
                // Height follows a fixed width-to-height ratio. For example, a width of 544 gives
                // a height of 544 / 0.7816092 ≈ 696.
                avatarView.Height = avatarView.Width / 0.7816092f;
                avatarView.Left = 160;
                avatarView.Top = topBarHeight + AvatarTopInset;
                // This keeps a 24-unit bottom margin. For example, with Height 900, no top bar and
                // a top of 208, the bottom of 904 exceeds 876, so the height becomes 900 - 208 -
                // 24 = 668.
                if (Height < avatarView.Bottom + 24)
                {
                    avatarView.Height = Height - avatarView.Top - 24;
                }

                contentScrollView.Width = rightColumnWidth;
                contentScrollView.Height = Height - topBarHeight;
                contentScrollView.Top = topBarHeight;
                // The right margin of 160 mirrors the 160 left inset of the left column.
                contentScrollView.Right = Width - 160;
            }
        }
    }
}
