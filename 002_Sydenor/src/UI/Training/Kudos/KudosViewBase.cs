/*
 * Shows three send buttons (kudos, take pull, follow me) stacked in a column near the right edge,
 * and animates kudos received from others. Incoming kudos use two fixed pools of fifteen views
 * each, created in Initialize: floating cards that drift upward and fade, and small icons pinned
 * to riders in the 3D scene. The Show methods move a view from its reuse queue into an active
 * list, and LateUpdate ages every active entry each frame and returns expired ones to the queue.
 * The paired KudosViewController, added in Awake, handles sending and supplies rider screen
 * positions, while subclasses supply the button size, spacing and vertical offset.
 */
#nullable enable
using MPCommon.Messages;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Training.Kudos
{
    public abstract class KudosViewBase : UIView
    {
        private const string KudosIconPath = "Images/Kudos/kudos";
        private const string TakePullIconPath = "Images/Kudos/take_pull";
        private const string FollowMeIconPath = "Images/Kudos/follow_me";

        private const string KudosDisabledIconPath = "Images/Kudos/kudos_disabled";
        private const string TakePullDisabledIconPath = "Images/Kudos/take_pull_disabled";
        private const string FollowMeDisabledIconPath = "Images/Kudos/follow_me_disabled";

        /// <summary>
        /// Size of each of the two pools; once a pool is empty, further incoming kudos of that kind
        /// are dropped rather than queued.
        /// </summary>
        private const int MaxActiveKudos = 15;
        /// <summary>
        /// Seconds an incoming kudos stays up; the last of those seconds is a linear fade, because
        /// alpha is set to the remaining lifetime.
        /// </summary>
        private const float KudosLifetime = 3.0f;

        /// <summary>
        /// Idle cards; views are only created in Initialize and then move between this queue and
        /// activeInfoKudos, so together the two always hold all fifteen cards.
        /// </summary>
        private readonly Queue<KudosInfoView> reusableInfoViews = new();
        private readonly List<KudosInfoData> activeInfoKudos = new();

        /// <summary>
        /// Same pooling scheme as the cards, for the small icons drawn at rider positions.
        /// </summary>
        private readonly Queue<UIImage> reusableRiderImages = new();
        private readonly List<KudosRiderData> activeRiderKudos = new();

        private UIView buttonBackground = default!;

        private Sprite kudosIcon = default!;
        private Sprite takePullIcon = default!;
        private Sprite followMeIcon = default!;

        private Sprite kudosDisabledIcon = default!;
        private Sprite takePullDisabledIcon = default!;
        private Sprite followMeDisabledIcon = default!;

        private UILabel kudosLabel = default!;
        private UILabel takePullLabel = default!;
        private UILabel followMeLabel = default!;

        public KudosViewController Controller { get; private set; } = default!;

        public UIButton KudosButton { get; private set; } = default!;
        public UIButton TakePullButton { get; private set; } = default!;
        public UIButton FollowMeButton { get; private set; } = default!;

        /// <summary>
        /// Per-platform metrics, read during Initialize for label widths and again in every layout
        /// pass.
        /// </summary>
        protected abstract Vector2 ButtonSize { get; }
        protected abstract float LabelSpacing { get; }
        protected abstract float TopOffset { get; }

        protected override void Awake()
        {
            base.Awake();
            // The controller sits on the same game object; its Start finds this view again with
            // GetComponent.
            Controller = this.AddComponent<KudosViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Enabled and disabled icon sets are loaded once here, and ToggleKudosAvailabilty
            // swaps between them.
            kudosIcon = Resources.Load<Sprite>(KudosIconPath);
            takePullIcon = Resources.Load<Sprite>(TakePullIconPath);
            followMeIcon = Resources.Load<Sprite>(FollowMeIconPath);

            kudosDisabledIcon = Resources.Load<Sprite>(KudosDisabledIconPath);
            takePullDisabledIcon = Resources.Load<Sprite>(TakePullDisabledIconPath);
            followMeDisabledIcon = Resources.Load<Sprite>(FollowMeDisabledIconPath);

            // Buttons must be created after the icons are loaded, since each takes its starting
            // icon from GetSpriteForKudos.
            KudosButton = CreateKudosButton(KudosType.Kudos);
            kudosLabel = CreateKudosLabel("kudosLabel", "KudosButtonKudos");

            TakePullButton = CreateKudosButton(KudosType.TakePull);
            takePullLabel = CreateKudosLabel("takePullLabel", "KudosButtonTakePull");

            FollowMeButton = CreateKudosButton(KudosType.FollowMe);
            followMeLabel = CreateKudosLabel("followMeLabel", "KudosButtonFollowMe");

            buttonBackground = UIRect.Create<UIView>(transform, "buttonBackground");
            buttonBackground.BackgroundColor = Colors.Black40;
            buttonBackground.SetCornerRadius(12.0f);
            // Created after the buttons but moved to first sibling, so it renders behind them.
            buttonBackground.SetAsFirstSibling();

            // Views for showing info about incoming kudos.
            for (var i = 0; i < MaxActiveKudos; i++)
            {
                CreateKudosInfoView();
                CreateKudosRiderView();
            }

            // Applies to this container only; the buttons and labels are separate child views.
            RaycastTarget = false;
        }

        private UIButton CreateKudosButton(KudosType type)
        {
            var button = ButtonFactory.CreateIconButton(transform, GetSpriteForKudos(type), ButtonSize);
            button.name = "kudosButton";
            // The lambda reads Controller at click time and passes the type this button was built
            // for.
            button.OnClick.AddListener(() => Controller.SendKudos(type));
            button.ImageComponent.enabled = false;

            // Add analytics.
            button.GetAnalytics().Init($"Training_SendKudos_{type}", $"TrainingScreen_{type}KudosButton");

            return button;
        }

        private UILabel CreateKudosLabel(string buttonName, string translationKey)
        {
            var label = UIRect.Create<UILabel>(transform, buttonName);
            label.Text = I18n.Get(translationKey);
            label.Font = Fonts.WorkSansBold;
            label.Color = Colors.Gray;
            label.FontSize = 12.0f;
            label.EnableWordWrapping = true;
            label.Width = ButtonSize.x + 20;
            // With the width fixed to the button width plus 20 and word wrap on, TrimHeight grows
            // the label to as many lines as the translated text needs; GetControlsHeight relies on
            // that height.
            label.TrimHeight();

            return label;
        }

        private void CreateKudosInfoView()
        {
            var infoView = UIRect.Create<KudosInfoView>(transform, "kudosInfoView");
            // Cards are 150 by 90 and wait inactive in the reuse queue until ShowKudosInfo takes
            // one.
            infoView.Size = new Vector2(150.0f, 90.0f);

            infoView.Active = false;
            reusableInfoViews.Enqueue(infoView);
        }

        private void CreateKudosRiderView()
        {
            var imageView = UIRect.Create<UIImage>(transform, "kudosRiderImage");
            // Rider markers are 44 by 37, slightly smaller than the 50 by 42 icon on a card.
            imageView.Size = new Vector2(44.0f, 37.0f);

            imageView.Active = false;
            reusableRiderImages.Enqueue(imageView);
        }

        public void ShowKudosInfo(string senderName, KudosType type, bool isMainRider)
        {
            // When all fifteen cards are in use, the new kudos is dropped silently.
            if (reusableInfoViews.Count == 0)
            {
                return;
            }

            var view = reusableInfoViews.Dequeue();

            // Integer Random.Range excludes its maximum, so the left edge falls in 10..299 and the
            // bottom sits 40..139 above this view's bottom.
            view.Left = UnityEngine.Random.Range(10, 300);
            view.Bottom = Bottom - 40 - UnityEngine.Random.Range(0, 100);
            // A recycled card ended its last life at alpha 0 or below, so full opacity must be
            // restored before reuse.
            view.Alpha = 1.0f;
            view.Set(senderName, GetSpriteForKudos(type), isMainRider);
            view.Active = true;

            activeInfoKudos.Add(new KudosInfoData
            {
                View = view,
                Lifetime = KudosLifetime
            });
        }

        /// <summary>
        /// Unlike ShowKudosInfo, this leaves the image inactive; UpdateRiderKudos activates and
        /// positions it only while the sender's rider is on screen.
        /// </summary>
        public void ShowKudosImage(string firebaseUid, KudosType type)
        {
            if (reusableRiderImages.Count == 0)
            {
                return;
            }

            var view = reusableRiderImages.Dequeue();
            view.Sprite = GetSpriteForKudos(type);
            view.Alpha = 1.0f;

            activeRiderKudos.Add(new KudosRiderData
            {
                View = view,
                FirebaseUid = firebaseUid,
                Lifetime = KudosLifetime
            });
        }

        /// <summary>
        /// Swaps all three buttons between normal and disabled icons and turns their analytics on
        /// or off. Clicks still reach Controller.SendKudos, which checks CanSendKudos itself.
        /// </summary>
        public void ToggleKudosAvailabilty(bool isAvailable)
        {
            if (isAvailable)
            {
                KudosButton.Image.Sprite = kudosIcon;
                TakePullButton.Image.Sprite = takePullIcon;
                FollowMeButton.Image.Sprite = followMeIcon;
            }
            else
            {
                KudosButton.Image.Sprite = kudosDisabledIcon;
                TakePullButton.Image.Sprite = takePullDisabledIcon;
                FollowMeButton.Image.Sprite = followMeDisabledIcon;
            }

            // Toggle analytics as well.
            KudosButton.GetAnalytics().enabled = isAvailable;
            TakePullButton.GetAnalytics().enabled = isAvailable;
            FollowMeButton.GetAnalytics().enabled = isAvailable;
        }

        /// <summary>
        /// Aging runs in LateUpdate, after every Update of the frame, so rider markers follow
        /// positions set during that frame.
        /// </summary>
        protected override void LateUpdate()
        {
            base.LateUpdate();

            UpdateInfoKudos();
            UpdateRiderKudos();
        }

        private void UpdateInfoKudos()
        {
            // Walks backwards so that RemoveAt(i) does not shift entries not yet visited.
            for (var i = activeInfoKudos.Count - 1; 0 <= i; i--)
            {
                var kudos = activeInfoKudos[i];
                var view = kudos.View;

                // Cards rise 50 units per second, so over a 3-second lifetime a card travels 150
                // units.
                view.Bottom -= Time.deltaTime * 50.0f;
                kudos.Lifetime -= Time.deltaTime;

                // In the final second, alpha equals the remaining lifetime; for example, 0.4 s
                // left gives 40% opacity.
                if (kudos.Lifetime < 1.0f)
                {
                    view.Alpha = kudos.Lifetime;
                }

                if (kudos.Lifetime <= 0.0f)
                {
                    view.Active = false;
                    activeInfoKudos.RemoveAt(i);
                    reusableInfoViews.Enqueue(view);
                }
            }
        }

        private void UpdateRiderKudos()
        {
            for (var i = activeRiderKudos.Count - 1; 0 <= i; i--)
            {
                var data = activeRiderKudos[i];
                var view = data.View;

                // Lifetime counts down even while the rider is off screen, so a marker can expire
                // without ever being seen.
                data.Lifetime -= Time.deltaTime;

                // Returns viewport coordinates with depth in z; the controller's invalid sentinel
                // (-1, -1, -1) fails the test below.
                var point = Controller.GetKudosViewportPoint(data.FirebaseUid);
                // Visible only when inside the 0..1 viewport on both axes and in front of the
                // camera (positive depth).
                if (0.0f <= point.x && point.x <= 1.0f && 0.0f <= point.y && point.y <= 1.0f && 0.0f < point.z)
                {
                    // Scale shrinks with distance, capped at 2: at a depth of 2.5 or closer the
                    // scale is 2, and at a depth of 10 it is 0.5.
                    view.Scale = Vector3.one * Mathf.Min(5.0f / point.z, 2.0f);
                    view.CenterX = point.x * Width;
                    // Viewport y grows upward while this view measures from the top, hence the
                    // flip.
                    view.CenterY = Height - point.y * Height;
                    view.Active = true;
                }
                else
                {
                    view.Active = false;
                }

                if (data.Lifetime < 1.0f)
                {
                    view.Alpha = data.Lifetime;
                }

                if (data.Lifetime <= 0.0f)
                {
                    // An expired marker is hidden and returned to the pool whether or not it was
                    // visible.
                    view.Active = false;
                    activeRiderKudos.RemoveAt(i);
                    reusableRiderImages.Enqueue(view);
                }
            }
        }

        /// <summary>
        /// Any type not listed yields null, which callers assign as the sprite without a check.
        /// </summary>
        private Sprite? GetSpriteForKudos(KudosType type)
        {
            switch (type)
            {
                case KudosType.FollowMe:
                    return followMeIcon;

                case KudosType.Kudos:
                    return kudosIcon;

                case KudosType.TakePull:
                    return takePullIcon;

                default:
                    return null;
            }
        }

        private float GetControlsHeight()
        {
            // Full column height is three buttons, three labels and five gaps (one under each
            // button and one between each label and the next button); on desktop that is 156 plus
            // the labels plus 50.
            return 0
                   + 3 * ButtonSize.y
                   + kudosLabel.Height
                   + takePullLabel.Height
                   + followMeLabel.Height
                   + 5 * LabelSpacing;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            KudosButton.Size = ButtonSize;
            TakePullButton.Size = ButtonSize;
            FollowMeButton.Size = ButtonSize;

            // Centres the column vertically, then shifts it by TopOffset; for example, a height of
            // 600 with 300 of controls on mobile (offset 40) gives a top of 190.
            var top = (Height - GetControlsHeight()) / 2 + TopOffset;
            KudosButton.Top = top;
            // 30 units in from the right edge; every other button and label aligns to this
            // button's centre.
            KudosButton.Right = Width - 30;

            kudosLabel.CenterX = KudosButton.CenterX;
            kudosLabel.Top = KudosButton.Bottom + LabelSpacing;

            TakePullButton.Top = kudosLabel.Bottom + LabelSpacing;
            TakePullButton.CenterX = KudosButton.CenterX;

            takePullLabel.CenterX = TakePullButton.CenterX;
            takePullLabel.Top = TakePullButton.Bottom + LabelSpacing;

            FollowMeButton.Top = takePullLabel.Bottom + LabelSpacing;
            FollowMeButton.CenterX = KudosButton.CenterX;

            followMeLabel.CenterX = FollowMeButton.CenterX;
            followMeLabel.Top = FollowMeButton.Bottom + LabelSpacing;

            // The backing extends 15 beyond the buttons on each side and 10 above and below. Its
            // centre, Height / 2 + TopOffset, equals the column's centre derived from the top
            // computed above.
            buttonBackground.Size = new Vector2(ButtonSize.x + 30, GetControlsHeight() + 20);
            buttonBackground.CenterX = KudosButton.CenterX;
            buttonBackground.CenterY = Height / 2 + TopOffset;
        }
    }
}
