/*
 * A details panel for an avatar part. It shows the title, description, weight and aero ratings, a
 * price button or an owned label, and a help button over a gradient background. Set fills the
 * panel from an AvatarPartItem and rebinds the buy click to that item. Fullscreen changes which of
 * buy and owned is shown and moves the whole layout. The layout is built bottom-up from the weight
 * rating row: labels, description and title go above it, and buy or owned goes below. Below a
 * height of 600 the title and description are hidden.
 */
using Sydenor.Backend.Translation;
using System;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.AvatarSetup.Common
{
    /// <summary>
    /// View showing bike details
    /// </summary>
    public class PartDetailsView : UIRect
    {
#region Constants

        private const string HelpButtonIconPath = "Images/Workouts/Icons/icon-help-fill";
        private const string CoinIconPath = "Images/Workouts/sydenor-coin";
        private const string BackgroundImagePath = "Images/Workouts/linear-gradient";

        private const int RatingViewIconSize = 32;
        private const int RatingViewSpacing = 4;

#endregion

#region Public properties

        public UIButton HelpButton { get; private set; }
        
        public UIButton BuyButton { get; private set; }
        
        /// <summary>
        /// Called when the help button is clicked; when null, a click does nothing.
        /// </summary>
        public Action HelpButtonAction { get; set; }
        
        public bool Fullscreen
        {
            get => fullscreen;
            set
            {
                // An unchanged value returns early, so no relayout is requested.
                if (value == fullscreen)
                {
                    return;
                }

                fullscreen = value;
                // Buy and owned are shown only in fullscreen, so the flag change has to refresh
                // them.
                SetBuyOwnedVisibility();
                NeedsLayoutChildren = true;
            }
        }

#endregion

#region Private fields

        private UIImage background;
        private UILabel titleLabel;
        private UILabel descriptionLabel;
        private UILabel weightLabel;
        private UILabel aeroLabel;
        private RatingView weightRatingView;
        private RatingView aeroRatingView;
        private UIImageLabel ownedLabel;
        /// <summary>
        /// Together with itemOwned, this decides the buy and owned visibility.
        /// </summary>
        private bool fullscreen;
        private bool itemOwned;

#endregion

#region Overrides - UIElement

        protected override void Initialize()
        {
            base.Initialize();

            background = UIRect.Create<UIImage>(transform);
            background.name = "background";
            background.Sprite = Resources.Load<Sprite>(BackgroundImagePath);
            // The gradient does not receive pointer events.
            background.ImageComponent.raycastTarget = false;
            
            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Text32ExtraBold, Colors.Design3.Text.Default);
            titleLabel.name = "titleLabel";
            titleLabel.Alignment = TextAnchor.MiddleLeft;

            descriptionLabel = LabelFactory.Design3.Create(transform, "descriptionLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Muted);
            descriptionLabel.Alignment = TextAnchor.MiddleLeft;

            weightLabel = LabelFactory.Design3.Create(transform, "weightLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Default, I18n.General.Get("weight"));
            
            aeroLabel = LabelFactory.Design3.Create(transform, "aeroLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Default, I18n.General.Get("aero"));

            weightRatingView = UIRect.Create<RatingView>(transform);
            weightRatingView.name = "weightRatingView";
            weightRatingView.IconSize = new Vector2(RatingViewIconSize, RatingViewIconSize);
            weightRatingView.Spacing = RatingViewSpacing;
            weightRatingView.FillColor = Colors.Design3.NonContextual.JonquilYellow.Default;
            weightRatingView.BaseColor = Colors.Design3.Icon.Inactive;

            aeroRatingView = UIRect.Create<RatingView>(transform);
            aeroRatingView.name = "aeroRatingView";
            aeroRatingView.IconSize = new Vector2(RatingViewIconSize, RatingViewIconSize);
            aeroRatingView.Spacing = RatingViewSpacing;
            aeroRatingView.FillColor = Colors.Design3.NonContextual.JonquilYellow.Default;
            aeroRatingView.BaseColor = Colors.Design3.Icon.Inactive;

            var buyButtonStyle = ButtonStyles.Accent.Medium.With(null,
                ButtonStyles.Accent.Medium.ButtonColors.With(null, null, null,
                    new StateColors(Color.white, Color.white)),
                null, null, 16f);
            
            // The button has no text yet; Set fills it with the part price.
            BuyButton = ButtonFactory.Design3.Create(transform, "BuyButton", buyButtonStyle, null, Resources.Load<Sprite>(CoinIconPath));

            ownedLabel = ImageLabelFactory.Design3.Create(transform, "ownedLabel", LabelStyles.Text24Bold, 
                Resources.Load<Sprite>("Images/Design3/ValueIcons/icon-yes"),
                Colors.Design3.Text.Subtle, I18n.General.Get("owned"), 32f);
            ownedLabel.Image.Color = Colors.Design3.Text.Subtle;

            HelpButton = ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(HelpButtonIconPath));
            HelpButton.name = "HelpButton";
            HelpButton.Size = new Vector2(32, 32);
            // The lambda reads HelpButtonAction at click time, so the action can be assigned or
            // replaced after Initialize.
            HelpButton.OnClick.AddListener(() => HelpButtonAction?.Invoke());
        }

        /// <summary>
        /// Sets details
        /// </summary>
        public void Set(AvatarPartItem part, Action<AvatarPartItem> buyButtonAction)
        {
            // Stored before SetBuyOwnedVisibility below reads it.
            itemOwned = part.Owned;
            
            BuyButton.Text = part.Price.ToString();
            // Clearing first keeps repeated Set calls from stacking handlers for earlier parts;
            // the new lambda captures this part.
            BuyButton.OnClick.RemoveAllListeners();
            BuyButton.OnClick.AddListener(() => buyButtonAction(part));
            // The price text changes the button's width, so it is laid out again.
            BuyButton.NeedsLayoutChildren = true;
            
            titleLabel.Text = part.Title;
            descriptionLabel.Text = part.Description;

            weightRatingView.SetRating(part.WeightRank);
            aeroRatingView.SetRating(part.AeroRank);

            SetBuyOwnedVisibility();

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Sets background color
        /// </summary>
        public void SetBackgroundColor(Color color)
        {
            background.Color = color;
        }

        /// <summary>
        /// Sets buy/owned buttons visibility
        /// </summary>
        private void SetBuyOwnedVisibility()
        {
            // In fullscreen exactly one of the two shows: buy when not owned, owned when owned.
            // Outside fullscreen both are hidden.
            BuyButton.Hidden = !fullscreen || itemOwned;
            ownedLabel.Hidden = !fullscreen || !itemOwned;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            background.Size = Size;
            
            // hide title and description on the small position (in the left part of The Bike Setup screen)
            var hideTexts = Height < 600f;
            titleLabel.Hidden = hideTexts;
            descriptionLabel.Hidden = hideTexts;
            
            weightRatingView.TrimSize();
            // The left edge is 160 in fullscreen, otherwise 20 when the texts are hidden and 40
            // when they show; every other element aligns to it.
            weightRatingView.Left = Fullscreen ? 160 : hideTexts ? 20 : 40;
            // The rating row sits 163 above the bottom in fullscreen and 56 otherwise.
            weightRatingView.Bottom = Height - (Fullscreen ? 163 : 56);
            
            weightLabel.TrimSize();
            weightLabel.Left = weightRatingView.Left;
            weightLabel.Bottom = weightRatingView.Top - 4;
            
            aeroRatingView.TrimSize();
            aeroRatingView.Left = weightRatingView.Right + 32;
            aeroRatingView.Bottom = weightRatingView.Bottom;
            
            aeroLabel.TrimSize();
            aeroLabel.Left = aeroRatingView.Left;
            aeroLabel.Bottom = aeroRatingView.Top - 4;

            // The text width is 520 in fullscreen, otherwise the panel width minus 80.
            descriptionLabel.TrimSize(Fullscreen ? 520f : Width - 80);
            descriptionLabel.Left = weightRatingView.Left;
            // The description sits 24 above the weight label and the title 16 above the
            // description, so the ratings must be placed first.
            descriptionLabel.Bottom = weightLabel.Top - 24;
            
            titleLabel.TrimSize(Fullscreen ? 520f : Width - 80);
            titleLabel.Left = weightRatingView.Left;
            titleLabel.Bottom = descriptionLabel.Top - 16;

            BuyButton.SetPreferredWidth();
            BuyButton.Left = weightRatingView.Left;
            // Buy goes 40 and owned 42 below the ratings; only one of them is visible at a time.
            BuyButton.Top = weightRatingView.Bottom + 40;

            ownedLabel.TrimSize();
            ownedLabel.Left = weightRatingView.Left;
            ownedLabel.Top = weightRatingView.Bottom + 42;
            
            HelpButton.CenterY = aeroRatingView.CenterY;
            HelpButton.Left = aeroRatingView.Right + 32;
            
            // if we place help button outside of the part details area
            // place it under the numbers
            if (HelpButton.Right > Width)
            {
                HelpButton.Right = Width - 32f;
                HelpButton.CenterY = aeroLabel.CenterY;
            }
        }

#endregion
    }
}
