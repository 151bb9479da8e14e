/*
 * A list row for a bike frame. It extends the part row with weight and aero labels and a rating
 * view under each. SetPart stores the item and passes its WeightRank and AeroRank to the rating
 * views. The layout puts the title at a fixed offset and caps the description height. Both rating
 * rows are anchored 24 above the bottom of the content, each with its label 4 above it. The row's
 * recycle id and height replace the base values, so frame rows differ from plain part rows in id
 * and size.
 */
using Sydenor.Backend.Translation;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup.Common
{
    /// <summary>
    /// List view item for displaying a frame from the list
    /// </summary>
    public class FrameListViewItem : PartListViewItem
    {
#region Constants

        /// <summary>
        /// `new` hides the base id, so this class's rows carry their own id.
        /// </summary>
        public new const string ItemRecycleId = "FrameListItem";
        private const int RatingViewIconSize = 24;
        private const int RatingViewSpacing = 4;
        /// <summary>
        /// Also hides the base height; frame rows are 252 tall.
        /// </summary>
        public new const int ViewHeight = 252;

#endregion

#region Private fields

        private UILabel weightLabel;
        private UILabel aeroLabel;
        
        private RatingView weightRatingView;
        private RatingView aeroRatingView;

        private AvatarPartItem part;

#endregion

#region Overrides - UIElement

        protected override void Initialize()
        {
            base.Initialize();

            // The label and rating pairs are built alike: yellow fill, an inactive base color,
            // 24-sized icons and a spacing of 4.
            weightLabel = LabelFactory.Design3.Create(contentView.transform, "weightLabel", LabelStyles.Text16Bold, Colors.Design3.Text.Default, I18n.General.Get("weight"));
            
            weightRatingView = UIRect.Create<RatingView>(contentView.transform);
            weightRatingView.name = "weightRatingView";
            weightRatingView.FillColor = Colors.Design3.NonContextual.JonquilYellow.Default;
            weightRatingView.BaseColor = Colors.Design3.Icon.Inactive;
            weightRatingView.IconSize = new Vector2(RatingViewIconSize, RatingViewIconSize);
            weightRatingView.Spacing = RatingViewSpacing;
            
            aeroLabel = LabelFactory.Design3.Create(contentView.transform, "aeroLabel", LabelStyles.Text16Bold, Colors.Design3.Text.Default, I18n.General.Get("aero"));
            
            aeroRatingView = UIRect.Create<RatingView>(contentView.transform);
            aeroRatingView.name = "aeroRatingView";
            aeroRatingView.FillColor = Colors.Design3.NonContextual.JonquilYellow.Default;
            aeroRatingView.BaseColor = Colors.Design3.Icon.Inactive;
            aeroRatingView.IconSize = new Vector2(RatingViewIconSize, RatingViewIconSize);
            aeroRatingView.Spacing = RatingViewSpacing;
        }

        /// <summary>
        /// Sets ratings
        /// </summary>
        private void SetRatings(int weightRating, int aeroRating)
        {
            weightRatingView.SetRating(weightRating);
            aeroRatingView.SetRating(aeroRating);
        }

        public override void SetSelected(bool selected)
        {
            base.SetSelected(selected);
            // Runs after the base, so the label is hidden unless the item is both selected and
            // owned.
            selectedLabel.Hidden = !selected || !owned;
        }

        /// <summary>
        /// Sets frame object providing frame details.
        /// </summary>
        public void SetPart(AvatarPartItem part)
        {
            this.part = part;
            // The ranks are passed to SetRating unchanged.
            SetRatings(part.WeightRank, part.AeroRank);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            titleLabel.Top = 24;
            titleLabel.Left = 184;
            
            // if too much long description make its height maximum
            if (descriptionLabel.Height > 68)
            {
                // The cap at 68 keeps a long description from running into the rating labels
                // below.
                descriptionLabel.Height = 68;
            }
            
            descriptionLabel.Top = titleLabel.Bottom + 16;
            descriptionLabel.Left = titleLabel.Left;

            weightRatingView.TrimSize();
            weightRatingView.Left = descriptionLabel.Left;
            // Both rating rows share this bottom, 24 above the content's bottom edge.
            weightRatingView.Bottom = contentView.Height - 24;
            
            weightLabel.TrimSize();
            weightLabel.Left = weightRatingView.Left;
            // Set after TrimSize, so the label sits 4 above the final top of its rating view.
            weightLabel.Bottom = weightRatingView.Top - 4;
            
            aeroRatingView.TrimSize();
            // The aero group starts 56 to the right of the weight ratings.
            aeroRatingView.Left = weightRatingView.Right + 56;
            aeroRatingView.Bottom = contentView.Height - 24;
            
            aeroLabel.TrimSize();
            aeroLabel.Left = aeroRatingView.Left;
            aeroLabel.Bottom = aeroRatingView.Top - 4;
        }

#endregion
    }
}
