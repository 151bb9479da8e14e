/*
 * Shows one notification entry: a round image with an optional sub-image badge, a rich-text
 * message, an unseen dot, and optional teaser and actions child views. Set fills these from the
 * notification-center content and passes the Controller down to the children. It also asks the
 * Controller to mark unseen notifications as seen, then lays the view out at once. LayoutChildren
 * stacks the title, teaser and actions in a column to the right of the image and sets the view's
 * Height from the lowest one, while MaxItemHeight estimates a height without a view. For
 * directional navigation, GetNodes gathers the teaser button, up to three action nodes, and a
 * dummy Selectable for items with nothing actionable, and Navigation links them to neighbouring
 * sections.
 */
using System;
using System.Linq;
using Sydenor.Backend.Notification.Model;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Search.FilterPanel;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Notification
{
    public class NotificationView : UIView, IFilterSection, IPointerEnterHandler, IPointerExitHandler
    {
        const string TeaserAnalyticPath = "notification/teaser";
        const string ActionsAnalyticPath = "notification/actionsview";

        /// <summary>
        /// Static, so all instances share one texture; it is reloaded on every Initialize.
        /// </summary>
        static Texture2D placeholderTexture;

        const float MinHeight = 160f;
        const float VerticalSpacing = 16f;
        const float VerticalMargin = 32f;
        const float HorizontalSpacing = 32f;
        const float HorizontalMargin = 80f;

        const float UnseenDotSize = 24f;
        const float UnseenDotMargin = 40f;

        const float ImageSize = 96f;
        const float SubImageSize = 48f;

        const int TitleMaxLines = 3;
        /// <summary>
        /// The same cap is used when clamping the title in LayoutChildren and in MaxItemHeight, so
        /// the estimate stays consistent with the real layout.
        /// </summary>
        const float TitleLabelMaxHeight = 86.43f;

        UICachedRawImageView imageView;
        UICachedRawImageView subImageView;
        UILabel titleLabel;

        NotificationTeaserView notificationTeaserView;
        NotificationActionsView actionsView;

        UIView unseenDot;
        Selectable navigationDummy;
        
        Backend.Notification.Model.Notification data;

        public Action NeedsNavigationUpdate { get; set; }
        public NotificationController Controller { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            LayoutChildrenMode = LayoutChildrenModeType.Width;
            BackgroundColor = Colors.Clear;
            placeholderTexture = Resources.Load<Texture2D>("Images/Design3/Notification/notification-placeholder");
            CreateTitleLabel();
            CreateImageView();
            CreateSubImageView();
            CreateUnseenDot();
            notificationTeaserView = Create<NotificationTeaserView>(transform, "notificationTeaserView");
            notificationTeaserView.Active = false;
            actionsView = Create<NotificationActionsView>(transform, "actionsView");
            actionsView.Active = false;
            // Runs when the actions view changes; the view may already be destroyed by then. Dummy
            // state is recomputed from the actions view's current impression rather than the
            // stored data, and the parent is then asked to rebuild navigation.
            actionsView.NeedsUpdateNavigation = () =>
            {
                if (IsDestroyed()) return;
                ActiveNavigationDummy(actionsView.Impression);
                NeedsNavigationUpdate?.Invoke();
            };
        }

        public void Set(Backend.Notification.Model.Notification notification)
        {
            // A null notification or one without notification-center content returns early, so the
            // view keeps whatever it showed before.
            if (notification == null || !notification.HasContentToNotificationCenter)
            {
                return;
            }
            
            data = notification;

            var notificationCenterContent = notification.Content.NotificationCenter;
            
            titleLabel.Text = notificationCenterContent.Message;
            
            // Without an image URL, imageView is not touched here.
            if (notificationCenterContent.HasImage)
            {
                SetImage(notificationCenterContent.ImageUrl);
            }

            subImageView.Active = notificationCenterContent.HasSubImage;
            if (notificationCenterContent.HasSubImage)
            {
                SetSubImage(notificationCenterContent.SubImageUrl);
            }

            notificationTeaserView.Active = notificationCenterContent.HasTeaser;
            if (notificationCenterContent.HasTeaser)
            {
                notificationTeaserView.Controller = Controller;
                notificationTeaserView.Set(notification);
                
                notificationTeaserView.AnalyticPath = 
                    new ViewAddressableViewAnalyticsData(TeaserAnalyticPath);
            }

            // The actions view also appears for user-stats notifications that have no actions.
            actionsView.Active = notificationCenterContent.HasActions  ||  notification.HasUserStatsPayload;
            if (notificationCenterContent.HasActions || notification.HasUserStatsPayload)
            {
               
                actionsView.Controller = Controller;
                actionsView.Set(notification);
                actionsView.AnalyticPath = new ViewAddressableViewAnalyticsData(ActionsAnalyticPath);
            }

            // The dot stays visible for this display of an unseen notification while the
            // Controller is told to mark it as seen.
            unseenDot.Hidden = notification.Status == NotificationStatus.Seen;
            if (notification.Status != NotificationStatus.Seen)
            {
                Controller.SetItemAsSeen(notification.Id);
            }
            
            // The initial dummy state comes from the stored impression; later changes arrive
            // through the actions view callback.
            ActiveNavigationDummy(data.UserImpression);
            
            NeedsLayoutChildren = true;
            // Lays out immediately so that Height is correct for the caller right after Set
            // returns.
            LayoutChildrenIfNeeded();
        }

        /// <summary>
        /// Static height estimate without a view. For example, a teaser plus actions with no
        /// impression gives 64 + 86.43 + 136 + 88 = 374.43, while a bare notification gives 150.43,
        /// which is raised to MinHeight 160.
        /// </summary>
        public static float MaxItemHeight(Backend.Notification.Model.Notification notification)
        {

            float height;
            height = 64;
            height += TitleLabelMaxHeight;
            height += notification.Content.NotificationCenter.HasTeaser
                ? 120f + VerticalSpacing
                : 0;

            if (!notification.Content.NotificationCenter.HasActions)
            {
                return Mathf.Max(height, MinHeight);
            }

            height += notification.UserImpression == NotificationImpression.None ? 88 : 52;

            return Mathf.Max(height, MinHeight);
        }
        
        (Node, Node, Node, Node, Node) GetNodes(UINavigation navigation)
        {
            // The dummy counts only while its component exists and is enabled, that is, while the
            // item has nothing actionable.
            Node dummy = navigationDummy != null && navigationDummy.enabled
                ? navigation.Add(navigationDummy)
                : null;
            Node teaser = notificationTeaserView != null && notificationTeaserView.Active
                ? notificationTeaserView.GetNode(navigation)
                : null;
            var (first, second, third) = !actionsView.Active ? (null, null, null) : actionsView.GetNodes(navigation);
            return (dummy, teaser, first, second, third);
        }

        public Node.NavBox GetBorderNodes(UINavigation navigation)
        {
            var (dummy, teaser, first, second, third) = GetNodes(navigation);
            
            // With the dummy active, the whole item is a single navigation box.
            if (dummy)
            {
                return new Node.NavBox(navigation.Add(navigationDummy));
            }

            // Entering from above or the right lands on the teaser first, entering from below on
            // the second action, and entering from the left on the first action, each falling back
            // in order to whatever exists.
            var top = teaser ?? first ?? second ?? third;
            var bottom = second ?? third ?? teaser ?? first;
            var left = first ?? second ?? third ?? teaser;
            var right = teaser ?? first ?? second ?? third;

            return new Node.NavBox(top, bottom, left, right);
        }

        public void Navigation(UINavigation navigation, Node.NavBox neighbours, RectTransform panel, bool last)
        {
            var (dummy, teaser, first, second, third) = GetNodes(navigation);
            
            // Disabled nodes don't make any other changes
            if (dummy)
            {
                dummy.Up(neighbours.Top)
                    .Down(neighbours.Bottom);
                return;
            }

            // Down from the teaser goes to the first existing action, or leaves the item if there
            // are none.
            teaser?.Up(neighbours.Top)
                .Down(first ?? second ?? third ?? neighbours.Bottom);
            // Only the first and second actions are linked horizontally; the third has up and down
            // links only.
            first?.Up(teaser ?? neighbours.Top)
                .Down(neighbours.Bottom)
                .Right(second);
            second?.Up(teaser ?? neighbours.Top)
                .Down(neighbours.Bottom)
                .Left(first);
            third?.Up(teaser ?? neighbours.Top)
                .Down(neighbours.Bottom);
        }

        void SetImage(string url)
        {
            // Clearing the URL and showing the placeholder first replaces the previous image
            // before the new URL is assigned.
            imageView.Url = null;
            imageView.Texture = placeholderTexture;
            imageView.Url = url;
        }

        void SetSubImage(string url)
        {
            subImageView.Active = true;
            subImageView.Url = url;
            // An unloaded sub-image stays hidden until its Loaded callback; no relayout is
            // requested because it does not move other elements.
            if (!subImageView.IsLoaded)
            {
                subImageView.Active = false;
                subImageView.Loaded = () => { subImageView.Active = true; };
            }
        }

        void CreateTitleLabel()
        {
            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Text24, Colors.Design3.Text.Muted);
            titleLabel.OverflowMode = TextOverflowModes.Ellipsis;
            titleLabel.EnableWordWrapping = true;
            
            titleLabel.RichText = true;
        }        
        
        void CreateImageView()
        {
            imageView = Create<UICachedRawImageView>(transform, "imageView");
            imageView.Url = null;
            imageView.Texture = placeholderTexture;
            imageView.Size = new Vector2(ImageSize, ImageSize);
            imageView.MaskChildren = true;
            // A radius of 48 is half of the 96-wide image, which makes the image a circle.
            imageView.SetCornerRadius(SubImageSize);
        }

        void CreateSubImageView()
        {
            subImageView = Create<UICachedRawImageView>(transform, "subImageView");
            subImageView.Url = null;
            subImageView.Size = new Vector2(SubImageSize, SubImageSize);
            subImageView.Active = false;
        }

        void CreateUnseenDot()
        {
            unseenDot = Create<UIView>(transform, "unseenDot");
            unseenDot.BackgroundColor = Colors.Design3.NonContextual.CrimsonRed.Default;
            unseenDot.Size = new Vector2(UnseenDotSize, UnseenDotSize);
            // Half the size as radius turns the square into a circle.
            unseenDot.SetCornerRadius(UnseenDotSize / 2);
        }

        void ActiveNavigationDummy(
            NotificationImpression impression)
        {
            // Despite its name, activeDummy is true when the item has navigable content, meaning
            // unanswered actions or teaser actions, and the dummy is then disabled. The dummy is
            // added lazily and only toggled afterwards, and data must already be set by Set.
            var activeDummy = data.Content.NotificationCenter.HasActions && impression == NotificationImpression.None
                || data.Content.NotificationCenter.HasTeaser && data.Content.NotificationCenter.Teaser.HasActions;
            if (!activeDummy && navigationDummy == null)
            {
                navigationDummy = this.AddComponent<Selectable>();
            }

            if (navigationDummy != null)
            {
                navigationDummy.enabled = !activeDummy;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Width is 0 before the parent assigns one; laying out then would give negative
            // available widths.
            if (Width == 0)
            {
                return;
            }

            imageView.Position = new Vector2(HorizontalMargin, VerticalMargin);
            subImageView.Bottom = imageView.Bottom;
            // The badge overlaps the image's lower-right area: it is bottom-aligned with the image
            // and starts 12 to the right of its centre.
            subImageView.Left = imageView.CenterX + 12;
            unseenDot.Right = Width - UnseenDotMargin;
            unseenDot.Top = UnseenDotMargin;

            var left = imageView.Right + HorizontalSpacing;
            // With Width 800: left = 80 + 96 + 32 = 208 and widthAvailable = 800 − 288 = 512.
            var widthAvailable = Width - (left + HorizontalMargin);

            titleLabel.Width = widthAvailable;
            titleLabel.TrimSize(widthAvailable);
            // Sometimes TMProd assigns a point less `preferredHeight` than same
            // value on 2 lines. Even when we trim the size! Assure that if we know
            // it can't  be 2 lines it won't give us 2-line label.
            titleLabel.Height = Mathf.Min(titleLabel.Height, TitleLabelMaxHeight);
            var bottom = titleLabel.Bottom;

            // With neither child shown, the title is centred against the image; otherwise it is
            // top-aligned to make room below it.
            if (notificationTeaserView.Hidden && actionsView.Hidden)
            {
                titleLabel.Left = left;
                titleLabel.CenterY = imageView.CenterY;
            }
            else
            {
                titleLabel.Position = new Vector2(left, VerticalMargin);
            }

            var y = titleLabel.Bottom + VerticalSpacing;

            if (notificationTeaserView.Active)
            {
                notificationTeaserView.Width = widthAvailable;
                notificationTeaserView.Position = new Vector2(left, y);
                y = notificationTeaserView.Bottom + VerticalSpacing;
                
                bottom = notificationTeaserView.Bottom;
            }

            if (actionsView.Active)
            {
                // The actions view lays out its own content before being sized and positioned, so
                // its Bottom is current when read below.
                actionsView.LayoutChildrenIfNeeded();
                actionsView.Width = widthAvailable;
                actionsView.Position = new Vector2(left, y);
                bottom = actionsView.Bottom;
            }
            // For a title ending at 92 with no children, 92 + 32 = 124 is raised to MinHeight 160.
            Height = Mathf.Max(bottom + VerticalMargin, MinHeight);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hover highlighting happens only on desktop; exit always resets to clear, which has
            // no visible effect elsewhere.
            if (!Platform.IsDesktop) return;
            BackgroundColor = Colors.Design3.Button.Tertiary.Background.Hover;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            BackgroundColor = Colors.Clear;
        }
    }
}
