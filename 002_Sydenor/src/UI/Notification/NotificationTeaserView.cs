/*
 * Renders a compact teaser row inside a notification. The row holds an optional square image, a
 * one-line title, and either one action button or a row of icon-labelled stats values. Set fills
 * the title, image and button from the teaser data. For notifications that carry user stats, it
 * then adds up to three value labels and hides the button. LayoutChildren places everything from
 * left to right using a running x offset. The title and values sit at the top while the button is
 * shown and are centred vertically otherwise, and a button press is forwarded to the shared
 * Controller with the notification id and the first action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Notification.Model;
using Sydenor.Backend.Notification.Model.Customizations;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using PeldaRia.Analytics;
using PeldaRia.UI;
using PeldaRia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Notification
{
    public class NotificationTeaserView : UIView, IAddressableAnalyticView
    {
        /// <summary>
        /// Fixed row height that TrimHeight applies on every Set; it equals the image height, so
        /// the image spans the whole row.
        /// </summary>
        const float PreferredHeight = 120;

        const float HorizontalMargin = 32f;
        const float VerticalMargin = 22f;

        /// <summary>
        /// Square target size; LayoutChildren centre-crops non-square textures through UvRect so
        /// they fill it without stretching.
        /// </summary>
        readonly Vector2 imageSize = new Vector2(120, 120);

        UILabel titleLabel;
        Sydenor.UI.Common.UICachedRawImageView imageView;

        SimpleButton teaserActionButton;

        /// <summary>
        /// Stats labels created by the latest Set; ClearValues destroys them at the start of the
        /// next Set so that a reused view does not pile up labels.
        /// </summary>
        readonly List<UIImageLabel> values = new();

        public NotificationController Controller { get; set; }

        // ReSharper disable once InconsistentNaming
        public IAddressableViewAnalyticsData AnalyticPath { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Design3.Background.Default;
            CreateImageView();
            CreateTitleLabel();
            // The button starts inactive with the new-window icon, and SetActions swaps the icon
            // for each action; MinWidth 0 lets the MaxWidth set in LayoutChildren shrink it, with
            // the label ellipsized.
            teaserActionButton = ButtonFactory.Design3.Create(transform, "teaserActionButton", ButtonStyles.Notification.TeaserButton, null, Resources.Load<Sprite>("Images/Design3/Notification/icon-new-window"));
            teaserActionButton.Label.OverflowMode = TextOverflowModes.Ellipsis;
            teaserActionButton.Active = false;
            teaserActionButton.MinWidth = 0;
        }

        /// <summary>
        /// The order matters: SetInternal clears old labels and may show the button, then the stats
        /// payload adds labels and hides the button, so stats take precedence over any teaser
        /// action.
        /// </summary>
        public void Set(Backend.Notification.Model.Notification notification)
        {
            var notificationCenterContent = notification.Content.NotificationCenter;
            SetInternal(notification.Id, notificationCenterContent.Teaser);
            if (notification.HasUserStatsPayload)
            {
                SetUserStatsNotificationTeaser(notificationCenterContent.CustomPayload);
            }
        }

        public void TrimHeight()
        {
            Height = PreferredHeight;
        }

        void SetInternal(string notificationId, NotificationTeaser data)
        {
            // Old stats labels must go before anything else, or labels from a previous
            // notification would stay in the layout.
            ClearValues();

            SetTitle(data.Title);
            SetImage(data.ImageUrl);
            SetActions(notificationId: notificationId, actions: data.Actions);

            TrimHeight();
            NeedsLayoutChildren = true;
        }

        void SetUserStatsNotificationTeaser(object userStatsPayload)
        {
            // A payload of any other type, including null, throws instead of being skipped.
            if (!(userStatsPayload is NotificationUserStatsTeaserPayload userStatsTeaserPayload))
            {
                throw new ArgumentException("Invalid user stats teaser payload");
            }

            // Each stat is optional, so zero to three labels are created, always in the order
            // distance, elevation, duration, which is also their left-to-right order in layout.
            if (!string.IsNullOrEmpty(userStatsTeaserPayload.Distance))
            {
                var distance = LabelFactory.Design3.CreateImageLabel(transform, "distance_label",
                    LabelStyles.Text24Bold, Colors.Design3.Text.Default,
                    userStatsTeaserPayload.Distance, "Images/Design3/ValueIcons/icon-distance");
                values.Add(distance);
            }

            if (!string.IsNullOrEmpty(userStatsTeaserPayload.Elevation))
            {
                var elevation = LabelFactory.Design3.CreateImageLabel(transform, "elevation_label",
                    LabelStyles.Text24Bold, Colors.Design3.Text.Default,
                    userStatsTeaserPayload.Elevation, "Images/Design3/ValueIcons/icon-elevation");
                values.Add(elevation);
            }

            if (!string.IsNullOrEmpty(userStatsTeaserPayload.Duration))
            {
                var durationLabel = LabelFactory.Design3.CreateImageLabel(transform, "duration_label",
                    LabelStyles.Text24Bold, Colors.Design3.Text.Default,
                    userStatsTeaserPayload.Duration, "Images/Design3/ValueIcons/icon-duration");
                values.Add(durationLabel);
            }

            teaserActionButton.Hidden = true;
        }

        void CreateImageView()
        {
            imageView = Create<Sydenor.UI.Common.UICachedRawImageView>(transform, "imageView");
            imageView.Size = imageSize;
            imageView.Active = false;
        }

        void CreateTitleLabel()
        {
            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Text24Bold,
                Colors.Design3.Text.Default);
            titleLabel.Active = false;
            titleLabel.OverflowMode = TextOverflowModes.Ellipsis;
            titleLabel.EnableWordWrapping = false;
        }

        void SetTitle(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                titleLabel.Hidden = true;
                return;
            }

            titleLabel.Active = true;
            titleLabel.Text = title;
            titleLabel.TrimSize();
        }

        void SetImage(string url)
        {
            if (url.IsNullOrEmpty())
            {
                imageView.Hidden = true;
                return;
            }

            imageView.Active = true;
            imageView.Url = url;
            // An image that is not cached yet stays inactive, so layout reserves no space for it;
            // the Loaded callback reactivates it and requests a relayout, which moves the title to
            // the right of the image.
            if (!imageView.IsLoaded)
            {
                imageView.Active = false;
                imageView.Loaded = () =>
                {
                    imageView.Active = true;
                    NeedsLayoutChildren = true;
                };
            }
        }

        void SetActions(string notificationId, ICollection<NotificationAction> actions)
        {
            if (actions.IsNullOrEmpty())
            {
                teaserActionButton.Hidden = true;
                return;
            }

            teaserActionButton.Active = true;
            // Only the first action is shown. Deeplink actions get a chevron icon and all others
            // get the new-window icon.
            var action = actions.First();
            teaserActionButton.Text = action.Text;
            teaserActionButton.Icon = action.IsDeeplink
                ? Resources.Load<Sprite>("Images/Design3/Notification/icon-chevron-right")
                : Resources.Load<Sprite>("Images/Design3/Notification/icon-new-window");
            // The closure captures this call's id and action, so a press always refers to the
            // notification given to this Set, while Controller is read at press time.
            teaserActionButton.Action = () => Controller.ProcessTeaserAction(this, notificationId, action);
        }

        void ClearValues()
        {
            // The null check skips entries whose objects were already destroyed, which Unity's
            // overloaded equality reports as null.
            foreach (var value in values.Where(value => value != null))
            {
                value.Hidden = true;
                Destroy(value.gameObject);
            }

            values.Clear();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Running x position; each element placed shifts it right.
            var left = HorizontalMargin;

            // IMAGE
            if (imageView.Active)
            {
                imageView.Position = new Vector2(0, 0);
                left = imageView.Right + HorizontalMargin;
                if (imageView.LoadRawImage && imageView.Texture != null)
                {
                    // Centre-crop example: a 240×120 texture gives aspect 2 and UvRect (0.25, 0,
                    // 0.5, 1), the middle half horizontally; a 120×240 texture gives aspect 0.5
                    // and UvRect (0, 0.25, 1, 0.5).
                    var aspect = (float) imageView.Texture.width / imageView.Texture.height;
                    if (aspect > 1)
                    {
                        imageView.UvRect = new Rect(0.5f - 0.5f / aspect, 0, 1 / aspect, 1);
                    }
                    else
                    {
                        imageView.UvRect = new Rect(0, 0.5f - 0.5f * aspect, 1, aspect);
                    }
                }
            }

            // With Width 600 and the 120-wide image, left = 152, so 600 − (152 + 32) = 416 is left
            // for the title and button.
            var widthAvailable = Width - (left + HorizontalMargin);

            // TITLE
            if (titleLabel.Active)
            {
                titleLabel.TrimSize(widthAvailable);
                titleLabel.Left = left;
                if (teaserActionButton.Active)
                {
                    titleLabel.Top = VerticalMargin;
                }
                else
                {
                    titleLabel.CenterY = Height * 0.5f;
                }
            }

            // TEASER ACTION BUTTON
            if (teaserActionButton.Active)
            {
                teaserActionButton.MaxWidth = widthAvailable;
                teaserActionButton.SetPreferredSize();
                // The button's size changed, so its own children must be laid out again.
                teaserActionButton.NeedsLayoutChildren = true;

                teaserActionButton.Left = left;
                // Pins the button's bottom VerticalMargin above the row's bottom, below the
                // top-aligned title.
                teaserActionButton.Bottom = Height - VerticalMargin;
            }

            // Values start at the same x as the title rather than after it, separated by 24;
            // widths 80 and 100 from left 152 land at 152 and 256.
            foreach (var value in values)
            {
                if (teaserActionButton.Hidden)
                {
                    value.CenterY = Height / 2;
                }
                else
                {
                    value.Top = VerticalMargin;
                }

                value.Left = left;
                left += value.Width + 24;
            }
        }

        public Node GetNode(UINavigation navigation)
        {
            // Returns null while the button is inactive, so the parent item falls through to its
            // other nodes.
            return !teaserActionButton.Active 
                ? null
                : navigation.Add(teaserActionButton.ButtonComponent);
        }
    }
}
