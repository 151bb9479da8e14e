/*
 * A cancellable dialog that explains the weight and aero bike parameters. It stacks two
 * title-and-description label pairs under the dialog title at a fixed width of 520. Initialize
 * trims the labels to that width minus the horizontal insets. SetPreferredSize adds their heights
 * and gaps to the base height, and LayoutChildren stacks them with the same gaps. The sizing and
 * the layout must change together, or the labels will overflow or leave empty space.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.AvatarSetup.Common
{
    public class BikeParametersDialog : Design3Dialog
    {
#region Constants

        /// <summary>
        /// The dialog width, which the label trimming also depends on.
        /// </summary>
        private const int PreferredWidth = 520;
        /// <summary>
        /// The gap between a title and its own description; VerticalSpacing separates the two
        /// groups.
        /// </summary>
        private const int SmallSpacing = 8;

#endregion

#region Private fields

        private UILabel weightTitle;
        private UILabel weightDescription;
        private UILabel aeroTitle;
        private UILabel aeroDescription;

#endregion

#region Overrides - UIElement

        protected override void Initialize()
        {
            base.Initialize();

            SetTitle(I18n.Other.Get("bikeParametersDialogTitle"));

            weightTitle = LabelFactory.Design3.Create(transform, "weightTitle", LabelStyles.Text20Bold, Colors.Design3.Text.Default, I18n.General.Get("weight"));

            weightDescription = LabelFactory.Design3.Create(transform, "weightDescription", LabelStyles.Text16, Colors.Design3.Text.Default, I18n.Get("BikeParametersWeightDescription"));

            aeroTitle = LabelFactory.Design3.Create(transform, "aeroTitle", LabelStyles.Text20Bold, Colors.Design3.Text.Default, I18n.General.Get("aero"));

            aeroDescription = LabelFactory.Design3.Create(transform, "aeroDescription", LabelStyles.Text16, Colors.Design3.Text.Default, I18n.General.Get("aeroDescription"));

            // All four labels use the same inner width, which has to match the Width set in
            // SetPreferredSize.
            weightTitle.TrimSize(PreferredWidth - Insets.leftRight);
            weightDescription.TrimSize(PreferredWidth - Insets.leftRight);
            aeroTitle.TrimSize(PreferredWidth - Insets.leftRight);
            aeroDescription.TrimSize(PreferredWidth - Insets.leftRight);

            SetCancellable();
        }

        public override void SetPreferredSize()
        {
            base.SetPreferredSize();
            
            Width = PreferredWidth;
            // Example: with spacing 24, titles 28 and descriptions 60, the base height grows by
            // 24+28+8+60+24+28+8+60 = 240.
            Height += 
                VerticalSpacing +
                weightTitle.Height +
                SmallSpacing +
                weightDescription.Height +
                VerticalSpacing +
                aeroTitle.Height +
                SmallSpacing +
                aeroDescription.Height;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Every label shares the title's left edge, and each group starts VerticalSpacing
            // below the label before it.
            weightTitle.Left = titleLabel.Left;
            weightTitle.Top = titleLabel.Bottom + VerticalSpacing;

            weightDescription.Left = titleLabel.Left;
            weightDescription.Top = weightTitle.Bottom + SmallSpacing;

            aeroTitle.Left = titleLabel.Left;
            aeroTitle.Top = weightDescription.Bottom + VerticalSpacing;

            aeroDescription.Left = titleLabel.Left;
            aeroDescription.Top = aeroTitle.Bottom + SmallSpacing;
        }

#endregion
    }
}
