/*
 * Full-screen overlay shown while devices are being auto-connected: a pulsing circle animation
 * behind a trainer icon, an "auto connecting" caption, a close button and a skip button. Awake
 * attaches the AutoscanScreenController that drives the scan; Initialize builds the views and
 * keyboard or controller navigation; LayoutChildren centers everything on the screen. Close, skip
 * and Escape all do the same thing: they invoke CloseAction, which the controller subscribes to.
 * None of them closes the screen directly.
 */
using System;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;
using UnityEngine;
using PeldaRia.Utils;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Styles;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Device {
    public class AutoscanScreen : BaseScreen, IScaling<DashboardScaling> {
        private const string AnimationController = "Images/Design3/PulsingAnimation/AnimationController";
        private const float AnimationSize = 900;

        private const float ImageSize = 120;

        private const float SkipButtonBottomInset = 80;
        private const float ConnectingLabelImageMargin = 40f;

        UINavigation navigation;

        SimpleButton closeButton;
        SimpleButton skipSearchButton;
        UIRawImage circleAnimation;
        UILabel autoConnectingLabel;
        UIRawImage image;

        private AutoscanScreenController Controller { get; set; }
        public Action CloseAction { get; set; }

        protected override void Awake() {
            base.Awake();

            // The controller looks up this screen with GetComponent in its Start, so it must be
            // attached here, before Initialize creates the buttons it hooks.
            this.Controller = AddComponent<AutoscanScreenController>();
        }

        protected override void Initialize() {
            base.Initialize();
            CreateBackgroundImage();

            CloseOnEscape = true;

            circleAnimation = UIRect.Create<UIRawImage>(transform, nameof(circleAnimation));
            // The animation is driven by an Animator loaded from Resources, so the pulsing runs
            // without any code here.
            circleAnimation.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(AnimationController);
            image = UIRect.Create<UIRawImage>(transform, nameof(image));
            image.Texture = Resources.Load<Texture>("Images/Design3/ConnectScreen/icon-ride-trainer");

            autoConnectingLabel = LabelFactory.Design3.Create(
                parent: transform,
                name: nameof(autoConnectingLabel),
                style: LabelStyles.Uppercase24,
                color: Colors.Design3.Text.Default,
                text: I18n.Get("AutoConnectScreenAutoConnecting")
            );

            closeButton = ButtonFactory.Design3.Create(
                parent: transform,
                name: nameof(closeButton),
                style: ButtonStyles.Close.LargeDark,
                icon: Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-close"),
                onClick: () => CloseAction?.Invoke()
            );

            skipSearchButton = ButtonFactory.Design3.Create(
                parent: transform,
                name: nameof(skipSearchButton),
                style: ButtonStyles.Tertiary.Large,
                text: I18n.Get("AutoConnectScreenSkip"),
                onClick: () => CloseAction?.Invoke()
            );

            InitializeNavigation();
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            image.Size = new Vector2(ImageSize,ImageSize);
            // The icon sits at the exact screen center, and the caption is placed relative to its
            // bottom edge, so the icon must be laid out first.
            image.Center = Size / 2;

            // Sizes the label to its text so centering uses the real text width.
            autoConnectingLabel.TrimSize();
            autoConnectingLabel.CenterX = Width / 2;
            autoConnectingLabel.Top = image.Bottom + ConnectingLabelImageMargin;

            closeButton.Top = 24;
            closeButton.Right = Width - 24;

            // Sizes the button to fit its text before centering it 80 units above the bottom edge.
            skipSearchButton.SetPreferredWidth();
            skipSearchButton.CenterX = Width / 2;
            skipSearchButton.Bottom = Height - SkipButtonBottomInset;

            circleAnimation.Height = AnimationSize;
            circleAnimation.Width = AnimationSize;
            // The 900×900 animation is centered on the same point as the icon, so the pulse
            // surrounds it.
            circleAnimation.Center = Size / 2;
        }

        public override void OnEscape() {
            base.OnEscape();

            // Escape also routes through CloseAction, so keyboard exit cancels the scan like the
            // buttons do.
            CloseAction?.Invoke();
        }

        void InitializeNavigation()
        {
            navigation = AddComponent<UINavigation>();
            // When navigation is disabled, no nodes are registered and the buttons work only by
            // pointer.
            if (!navigation.enabled)
                return;

            Node skipSearch = navigation.Add(skipSearchButton.ButtonComponent);
            Node close = navigation.Add(closeButton.ButtonComponent);

            // Focus starts on skip, so confirming right away skips the search.
            navigation.Default = skipSearch;

            // From skip, both Up and Right move to close; from close, Down and Left move back.
            // This gives a two-node loop.
            skipSearch.Up(close).Right(close);

            close.Down(skipSearch).Left(skipSearch);

            navigation.UpdateTopology();
        }
    }
}
