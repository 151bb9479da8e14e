/*
 * Renders a spotlight tile as a vertically centered stack: an optional red New tag beside a
 * one-line subtitle, a title and a description with capped heights, and an action button. Set
 * copies the view model's texts into the labels and points both the tile click and the button at
 * ActionButtonClick, which pushes the tile's screen address. LayoutChildren then measures the
 * labels against heights recorded in Initialize and centers the stack. The New tag is built on its
 * first show and only toggled after that.
 */
using Sydenor.Backend.Translation;
using NodaTime;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Spotlight.Content.Container;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using PeldaRia.UI;
using TMPro;
using UnityEngine;

// ReSharper disable AllUnderscoreLocalParameterName

#nullable enable

namespace Sydenor.UI.Spotlight
{
    public class SpotlightTileView : BaseTileView, ISettableTile<SpotlightTileContainer>
    {
        private const float DefaultTextWidth = 552;
        private const float MinRightPadding = 24f;
        private const float MaxDescriptionHeight = 110;

        private UILabel newLabel = null!;
        private UIView newLabelView = null!;
        private UILabel titleLabel = null!;
        private UILabel descriptionLabel = null!;
        private SimpleButton actionButton = null!;
        private UILabel subtitleLabel = null!;

        private float maxTitleHeight;
        private float maxDescriptionHeight;

        protected override bool ShowBackground => false;


        protected override void Initialize()
        {
            base.Initialize();

            subtitleLabel = LabelFactory.Design3.Create(transform, nameof(subtitleLabel), LabelStyles.Text24ExtraBold, Colors.Design3.Text.Default);
            // The subtitle stays on one line, and longer text ends with an ellipsis.
            subtitleLabel.EnableWordWrapping = false;
            subtitleLabel.OverflowMode = TextOverflowModes.Ellipsis;
            // The placeholder text sizes the label, and that height is kept as maxTitleHeight, the
            // cap used in LayoutChildren; the description below works the same way.
            titleLabel = LabelFactory.Design3.Create(transform, nameof(titleLabel), LabelStyles.Display60, Colors.Design3.Text.Default, "x\nx\n");
            titleLabel.OverflowMode = TextOverflowModes.Ellipsis;
            maxTitleHeight = titleLabel.Height;

            descriptionLabel = LabelFactory.Design3.Create(transform, nameof(descriptionLabel), LabelStyles.Text24, Colors.Design3.Text.Muted, "x\nx\nx\n");
            descriptionLabel.OverflowMode = TextOverflowModes.Ellipsis;
            maxDescriptionHeight = descriptionLabel.Height;

            actionButton = ButtonFactory.Design3.Create(transform, nameof(actionButton), ButtonStyles.Secondary.Large, I18n.Get("SpotlightSwimLaneButton"));
            UINavigation.SetNavigation(actionButton.ButtonComponent, UnityEngine.UI.Navigation.Mode.None);
        }

        protected override void LayoutBackground()
        {
        }

        public new SpotlightTileContainer? Data
        {
            get => base.Data as SpotlightTileContainer;
            private set => base.Data = value;
        }

        public void Set(SpotlightTileContainer dataContainer, UnitSystem unitSystem)
        {
            // A container without data leaves the view untouched, including its earlier Data and
            // click handlers.
            if (dataContainer.Data == null)
            {
                return;
            }

            Data = dataContainer;

            ToggleNewLabel(dataContainer.Data.IsNew);
            titleLabel.Text = dataContainer.Data.Title;
            descriptionLabel.Text = dataContainer.Data.Description;
            subtitleLabel.Text = dataContainer.Data.Subtitle;
            subtitleLabel.TrimSize();
            // The tile click and the button run the same handler.
            OnButtonClick = actionButton.Action = ActionButtonClick;
            NeedsLayoutChildren = true;
        }

        private void ActionButtonClick()
        {
            // Data is read at click time, so the handler follows the latest Set.
            if (Data?.Data?.Address != null)
            {
                Screens.Push(Data.Data.Address);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Width is the smaller of 552 and the tile width minus 24; for example, a 500-wide
            // tile gives 476.
            titleLabel.Width = Mathf.Min(DefaultTextWidth, Width - MinRightPadding);
            // The label shrinks to its measured text height but never grows past the placeholder
            // height recorded in Initialize.
            titleLabel.Height = Mathf.Min(titleLabel.GetTrimmedSize().y, maxTitleHeight);

            descriptionLabel.Width = Mathf.Min(DefaultTextWidth, Width - MinRightPadding);
            descriptionLabel.Height = Mathf.Min(descriptionLabel.GetTrimmedSize().y, maxDescriptionHeight);

            // A second, fixed cap of 110 applies on top of the measured placeholder height.
            if (descriptionLabel.Height > MaxDescriptionHeight)
            {
                descriptionLabel.Height = MaxDescriptionHeight;
            }

            titleLabel.Width = descriptionLabel.Width;

            // Gaps of 16, 16 and 32 separate the four items; heights 30, 120, 90 and 60 sum to
            // 364, so a 500-tall tile gets an offset of 68.
            float totalContentHeight = subtitleLabel.Height + 16 + titleLabel.Height + 16 + descriptionLabel.Height + 32 + actionButton.Height;

            float offset = (Height - totalContentHeight) * 0.5f;

            subtitleLabel.Top = offset;
            titleLabel.Top = subtitleLabel.Bottom + 16;
            descriptionLabel.Top = titleLabel.Bottom + 16;
            actionButton.Top = descriptionLabel.Bottom + 32;

            // The tag sits at the left edge, centered on the subtitle line, and moves the subtitle
            // to 20 units right of the tag.
            if (newLabelView != null && newLabelView.Active)
            {
                newLabelView.Left = 0;
                newLabelView.CenterY = subtitleLabel.CenterY;
                subtitleLabel.Left = newLabelView.Right + 20;
            }

            // Measured from the subtitle's own left edge so it ends where the description ends; a
            // description width of 476 and a subtitle left of 100 give 376.
            subtitleLabel.Width = descriptionLabel.Width - subtitleLabel.Left;
        }

        private void ToggleNewLabel(bool show)
        {
            if (show)
            {
                // The tag is built on the first show only; later calls just toggle Active.
                if (newLabelView == null)
                {
                    newLabelView = UIRect.Create<UIView>(transform, nameof(newLabelView));
                    newLabelView.BackgroundColor = Colors.Design3.NonContextual.CrimsonRed.Default;
                    newLabel = LabelFactory.Design3.Create(newLabelView.transform, nameof(newLabel), LabelStyles.Uppercase16Bold, Colors.Design3.Text.Default,
                        I18n.Get("SpotlightNewTag"));
                    // The width is the label width plus 24 and the height a fixed 32, with the
                    // label centered inside.
                    newLabelView.Size = new Vector2(newLabel.Width + MinRightPadding, 32f);
                    newLabel.Center = newLabelView.Size * 0.5f;
                    newLabelView.LayoutChildrenIfNeeded();
                }

                newLabelView.Active = true;
            }
            else if (newLabelView != null)
            {
                // Hiding before any show leaves the tag uncreated.
                newLabelView.Active = false;
            }
        }
    }
}
