/*
 * Builds the "what's new" screen shown after an app update: a scrollable sidebar of feature
 * buttons next to a content pane with the selected feature's image, title, description and a
 * call-to-action button. Initialize creates the widgets. Set then adds one sidebar button per
 * entry and shows the first entry, and each button click reselects and swaps the pane through
 * SetFeature. The featureButtons list is shared by selection, layout and subclasses, and its order
 * is the sidebar order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PeldaRia.Utils;

using PeldaRia.Utils.Threading;

using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;

using PeldaRia.UI;

using TMPro;

using Sydenor.Backend.Translation;
using Sydenor.Backend.Updater;

using UnityEngine;
using UnityEngine.UI;

using static Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.Update.New
{
    public class AppUpdatedScreenBase : BaseUpdateScreen
    {
        /// <summary>
        /// Holds the sidebar buttons in creation order, which is also their top-to-bottom order in
        /// LayoutChildren; it is protected so subclasses can walk them.
        /// </summary>
        protected readonly List<FeatureButton> featureButtons = new List<FeatureButton>();

        private UICachedRawImageView featureImage;
        private UILabel featureTitleLabel;
        private UILabel featureDescriptionLabel;
        private UIScrollView sideBarScroll;

        protected SimpleButton tryButton;

        /// <summary>
        /// The image size at full width; LayoutChildren shrinks it proportionally when the content
        /// area is narrower.
        /// </summary>
        private static readonly Vector2 MaxImageSize = new Vector2(864f, 460f);

        public AppUpdatedScreenController Controller { get; private set; }

        public override string DisplayName => I18n.General.Get("whatsNew", true).ToUpper();

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<AppUpdatedScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            sideBarScroll = ScrollViewFactory.Create(sideBarBackground.transform);
            sideBarScroll.name = "sideBarScroll";
            sideBarScroll.Horizontal = false;
            Destroy(sideBarScroll.VerticalScrollBar.gameObject);

            featureImage = UIRect.Create<UICachedRawImageView>(Content.transform);
            featureImage.name = "featureImage";
            featureTitleLabel = UIRect.Create<UILabel>(Content.transform);
            featureTitleLabel.name = "featureTitleLabel";
            LabelFactory.Design3.Style(featureTitleLabel, LabelStyles.Text28Bold, Design3.Text.Default);
            featureDescriptionLabel = UIRect.Create<UILabel>(Content.transform);
            featureDescriptionLabel.name = "featureDescriptionLabel";
            LabelFactory.Design3.Style(featureDescriptionLabel, LabelStyles.Text24, Design3.Text.Muted);
            featureDescriptionLabel.Alignment = TextAnchor.UpperLeft;

            tryButton = ButtonFactory.Design3.Create(Content.transform, "tryButton", ButtonStyles.Accent.XLarge, I18n.General.Get("tryNowButton", true).ToUpper());
            tryButton.GetAnalytics().Init("AppUpdated_TryFeature", "AppUpdatedScreen_TryFeatureButton");
        }

        public virtual void Set(List<WhatsNewEntry> features)
        {
            // With no entries, no buttons are made and nothing is selected, which also keeps
            // First() below from running on an empty list.
            if (features.IsNullOrEmpty())
            {
                return;
            }

            foreach (var feature in features)
            {
                var featureButton = CreateFeatureButton(feature.Name);
                // The lambda captures both this button and its own entry, so each click selects
                // that button and shows that entry's content.
                featureButton.ClickAction = () =>
                {
                    FeatureButtonSelected(featureButton);
                    SetFeature(feature);
                };
            }

            FeatureButtonSelected(featureButtons.First()); // Needed to force selection of the only feature button if there is only one feature to display.
            SetFeature(features.First());
        }

        protected virtual void SetFeature(WhatsNewEntry feature)
        {
            featureTitleLabel.Text = feature.Name;
            featureDescriptionLabel.Text = feature.Description;
            featureImage.Url = feature.ImageUrl;

            // The previous feature's action is cleared first, so a feature without a
            // call-to-action never keeps the old one; its button is then hidden.
            tryButton.Action = null;
            if (feature.Cta == null)
            {
                tryButton.Active = false;
            }
            else
            {
                // An empty or missing action title falls back to the localized try-now text.
                tryButton.Text = !string.IsNullOrEmpty(feature.Cta.ActionTitle) ? feature.Cta.ActionTitle : I18n.General.Get("tryNowButton");
                tryButton.Action = () => feature.Cta.Process().AsyncCall();
                tryButton.Active = true;
            }

            // The title and description lengths change the label heights and so the try button's
            // position, hence the immediate relayout.
            NeedsLayoutChildren = true;
            LayoutChildrenIfNeeded();
        }

        private void FeatureButtonSelected(FeatureButton selectedButton)
        {
            featureButtons.ForEach(fb => fb.Selected = false);
            featureButtons.First(fb => fb.name == selectedButton.name).Selected = true;
        }

        private FeatureButton CreateFeatureButton(string featureName)
        {
            var button = UIRect.Create<FeatureButton>(sideBarScroll.Content.transform);
            button.name = "button" + featureName;
            button.Label.Text = featureName;
            button.NeedsLayoutChildren = true;

            featureButtons.Add(button);
            return button;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The sidebar scroll starts 64 units below the what's-new title and fills the rest of
            // the sidebar height.
            var offset = whatsNewTitle.Bottom + 64f;

            sideBarScroll.Width = sideBarBackground.Width;
            sideBarScroll.Height = sideBarBackground.Height - offset;
            sideBarScroll.Top = offset;

            offset = 0f;
            // Buttons are stacked with no gap and are each 88 high; with three buttons they sit at
            // 0, 88 and 176, and the scroll content becomes 264 high.
            foreach (var button in featureButtons)
            {
                button.Width = sideBarBackground.Width;
                button.Height = 88f;
                button.Top = offset;
                button.Left = 0f;
                offset = button.Bottom;
            }

            // w is the usable content width after a 48-unit margin on each side.
            var w = contentBackground.Width - 96f;

            sideBarScroll.Content.Height = offset;

            featureImage.Size = MaxImageSize;
            // Both axes are divided by the same factor to keep the aspect ratio: with a 700-wide
            // background, w is 604, the factor is 864/604 ≈ 1.43, and the image becomes about 604
            // by 322.
            if (MaxImageSize.x > w)
            {
                featureImage.Size /= MaxImageSize.x / w;
            }

            featureImage.CenterX = contentBackground.Width / 2;
            featureImage.Top = 48f;

            featureTitleLabel.Left = featureImage.Left;
            featureTitleLabel.Top = featureImage.Bottom + 48f;
            featureTitleLabel.TrimSize(w);

            featureDescriptionLabel.Left = featureTitleLabel.Left;
            featureDescriptionLabel.Top = featureTitleLabel.Bottom + 8f;
            featureDescriptionLabel.TrimSize(w);

            tryButton.SetPreferredSize();
            tryButton.Top = featureDescriptionLabel.Bottom + 48f;
            tryButton.Left = featureDescriptionLabel.Left;

            Content.Height = tryButton.Bottom + 48f;
            Content.Width = contentBackground.Width;
        }

        /// <summary>
        /// A sidebar row: a label plus a Button component whose click runs ClickAction, with a
        /// background color while it is selected.
        /// </summary>
        protected class FeatureButton : UIView
        {
            private bool selected = false;
            public UILabel Label { get; private set; }
            public Button ButtonComponent { get; private set; }

            public Action ClickAction { get; set; }

            public bool Selected
            {
                get => selected;
                set
                {
                    if (selected == value)
                    {
                        return;
                    }

                    selected = value;
                    BackgroundColor = selected ? Design3.Background.Subtle : Colors.Clear;
                }
            }

            protected override void Initialize()
            {
                base.Initialize();

                Label = UIRect.Create<UILabel>(transform);
                Label.name = "Label";
                // The label is single-line, so long feature names end in an ellipsis rather than
                // wrapping.
                Label.EnableWordWrapping = false;
                Label.OverflowMode = TextOverflowModes.Ellipsis;
                LabelFactory.Design3.Style(Label, LabelStyles.Text24Bold, Design3.Text.Default);

                AddComponent<MouseOverPointer>();
                ButtonComponent = AddComponent<Button>();
                // The listener reads ClickAction at click time, so it can be assigned after
                // Initialize; an unset action is ignored.
                ButtonComponent.onClick.AddListener(() => ClickAction?.Invoke());
            }

            protected override void LayoutChildren()
            {
                base.LayoutChildren();

                Label.TrimSize();
                // The label width is the trimmed text width but no more than 470; the label sits
                // 40 from the left and is centered vertically.
                Label.Width = Mathf.Min(470f, Label.Width);
                Label.CenterY = Height / 2f;
                Label.Left = 40f;
            }
        }
    }
}
