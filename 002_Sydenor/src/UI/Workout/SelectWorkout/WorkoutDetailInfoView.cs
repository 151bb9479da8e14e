/*
 * Draws a generic card for one workout detail: a one-line truncated title at the top, a content
 * view supplied by a subclass, and a footnote at the bottom. Subclasses create the content through
 * CreateContentView during Initialize, fill it through SetContent, and may change the content
 * height or allow a two-line footnote. SetTitles and SetPreferredWidth only flag a layout pass.
 * LayoutChildren then places everything using fixed insets.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Workout.Common.Cards;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public abstract class WorkoutDetailInfoView<TData, TContentRect> : DetailInfoView
        where TContentRect : UIRect
    {
        /// <summary>
        /// The default content height is 36, used unless a subclass overrides ContentHeight.
        /// </summary>
        private const byte DefaultContentHeight = 36;
        private const float InsetVertical = 16;
        private const float InsetHorizontal = 24;

        protected const float MinTextSize = 8;
        
        private UILabel titleLabel;
        private UILabel footnoteLabel;
        protected TContentRect content;

        /// <summary>
        /// The content width is the card width minus both side insets, so a card 203 wide gives
        /// content 155 wide.
        /// </summary>
        protected float ContentWidth => Width - 2 * InsetHorizontal;
        
        protected virtual int ContentHeight => DefaultContentHeight;

        protected virtual bool AllowTwoLineFootnote => false;

        protected override void Initialize()
        {
            base.Initialize();
            
            titleLabel = LabelFactory.Design3.Create(transform, nameof(titleLabel), LabelStyles.Text18Bold, Colors.Design3.Text.Muted);
            titleLabel.EnableWordWrapping = false;
            titleLabel.OverflowMode = TMPro.TextOverflowModes.Truncate;
            
            footnoteLabel = LabelFactory.Design3.Create(transform, nameof(footnoteLabel), LabelStyles.Text14, Colors.Design3.Text.Muted);
            footnoteLabel.OverflowMode = TMPro.TextOverflowModes.Truncate;
            
            // The content is created after the labels, through the abstract factory method.
            // Anything the subclass uses there must already be set up at this point.
            content = CreateContentView();
            content.name = nameof(content);
        }

        public abstract void SetContent(TData content);
        
        public void SetTitles(string title, string footnote)
        {
            titleLabel.Text = title;
            this.footnoteLabel.Text = footnote;
            NeedsLayoutChildren = true;
        }

        public void SetPreferredWidth()
        {
            float titleWidth = titleLabel.GetTrimmedSize().x;
            
            // The card is at least 203 wide; otherwise its width is the title width plus 48 of
            // insets, so a title 250 wide gives a card 298 wide. The footnote and the content do
            // not affect the width.
            Width = Mathf.Max(203f, 2 * InsetHorizontal + titleWidth);

            NeedsLayoutChildren = true;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            titleLabel.TrimSize();
            titleLabel.Top = InsetVertical;
            titleLabel.Left = InsetHorizontal;

            content.Size = new Vector2(ContentWidth, ContentHeight);
            
            content.Left = InsetHorizontal;
            // The content is centred at a fixed 58, whatever the card height.
            content.CenterY = 58f;

            footnoteLabel.TrimSize(ContentWidth);
            footnoteLabel.Left = InsetHorizontal;
            footnoteLabel.Bottom = Height - InsetVertical;
            
            // A footnote taller than 32 is treated as running past one line.
            const float lineHeight = 16f + 16;

            if (footnoteLabel.Height > lineHeight)
            {
                if (AllowTwoLineFootnote)
                {
                    content.CenterY = 53f;
                    footnoteLabel.Height = Mathf.Min(footnoteLabel.Height, 38f);
                    footnoteLabel.Bottom = Height - 5f;
                }
                else
                {
                    footnoteLabel.Height = 17f;
                    footnoteLabel.Bottom = Height - InsetVertical;
                }
            }
        }

        protected abstract TContentRect CreateContentView();
    }
}
