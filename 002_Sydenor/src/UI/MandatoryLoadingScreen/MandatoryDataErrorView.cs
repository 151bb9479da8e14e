/*
 * An error panel with a localized title, a description, and Quit and Retry buttons. The buttons
 * forward their clicks to QuitAction and RetryAction. These can be assigned after Initialize,
 * because each lambda reads its property when the click happens. LayoutChildren places the title
 * at a fixed top of 416, puts the description below it, then centers the two buttons side by side
 * under the description.
 */
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Consts;
using Sydenor.Backend.Translation;
using System;
using PeldaRia.UI;

namespace Sydenor.UI.MandatoryLoadingScreen
{
    public class MandatoryDataErrorView 
        : UIView
    {
        /// <summary>
        /// Horizontal gap between the Quit and Retry buttons.
        /// </summary>
        private const int ButtonsSpacing = 24;
        /// <summary>
        /// Vertical gap between title and description, and between description and the button row.
        /// </summary>
        private const int SectionSpacing = 32;
        private UILabel titleLabel;
        private UILabel descriptionLabel;

        public SimpleButton QuitButton { get; private set; }
        public SimpleButton RetryButton { get; private set; }

        public Action QuitAction { get; set; }
        public Action RetryAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            titleLabel = LabelFactory.Design3.Create(
                base.transform,
                "titleLabel",
                LabelStyles.Display60,
                Colors.Design3.Text.Default,
                I18n.Other.Get("mandatoryDataSomethingWentWrong"));

            descriptionLabel = LabelFactory.Design3.Create(
                base.transform,
                "descriptionLabel",
                LabelStyles.Text24Bold,
                Colors.Design3.Text.Muted,
                I18n.Other.Get("mandatoryDataErrorDescription"));

            // The null-conditional call means a click does nothing until QuitAction is set.
            QuitButton = ButtonFactory.Design3.Create(
                base.transform,
                "QuitButton",
                ButtonStyles.Tertiary.XLarge,
                I18n.Other.Get("menuQuit"),
                null,
                true,
                () => QuitAction?.Invoke());

            RetryButton = ButtonFactory.Design3.Create(
                base.transform,
                "RetryButton",
                ButtonStyles.Secondary.XLarge,
                I18n.Other.Get("videoManagerRetry"),
                null,
                true,
                () => RetryAction?.Invoke());
        }

        protected override void LayoutChildren()
        {
            // Title label
            base.LayoutChildren();
            // Trimming before centering means CenterX works from the label's trimmed size.
            titleLabel.TrimSize();
            titleLabel.CenterX = Width / 2;
            titleLabel.Top = 416;

            // Description label
            descriptionLabel.TrimSize();
            descriptionLabel.CenterX = Width / 2;
            descriptionLabel.Top = titleLabel.Bottom + SectionSpacing;

            // The row width is both button widths plus the gap, so the pair is centered as one
            // unit. For example, Quit 200, Retry 240 and a width of 1920 give a row of 464, left
            // 728, and Retry starting at 952.
            float buttonsRowWidth = QuitButton.Width + RetryButton.Width + ButtonsSpacing;
            float left = (Width - buttonsRowWidth) / 2;

            // Quit button
            QuitButton.Top = descriptionLabel.Bottom + SectionSpacing;
            QuitButton.Left = left;

            // Retry button
            RetryButton.Top = QuitButton.Top;
            // Retry follows Quit on the same top line, separated by ButtonsSpacing.
            RetryButton.Left = QuitButton.Right + ButtonsSpacing;
        }
    }
}
