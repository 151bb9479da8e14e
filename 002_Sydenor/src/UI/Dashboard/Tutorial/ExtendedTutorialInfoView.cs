/*
 * Shows one tutorial step as a panel with a title, a description, a continue button and an
 * optional arrow pointing out from an edge or corner. Set stores the step model and hides children
 * listed in its Hide set. SetPreferredHeight or SetLastStepPrefferedSize then sizes the panel from
 * the wrapped labels and flags a relayout. LayoutChildren places the children by the model's
 * overlay style, and only the Focused style positions an arrow.
 */
using System.Linq;
using PeldaRia.UI;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Tutorial.NewUserTutorial;
using Sydenor.Backend.Translation;
using UnityEngine;
using HideView = Sydenor.UI.Tutorial.NewUserTutorial.HideView;

namespace Sydenor.UI.Dashboard.Tutorial
{
    public class ExtendedTutorialInfoView: UIView
    {
        protected UILabel titleLabel;
        protected UILabel descriptionLabel;
        public SimpleButton NextButton { get; private set; }
        private UIView background;
        private UIImage orthogonalPointer;
        private UIImage diagonalPointer;

        private const string OrthogonalArrowPath = "Images/orthogonal_arrow";
        private const string DiagonalArrowPath = "Images/diagonal_arrow";
        private const float Inset = 40;
        private const float PointerOffset = 5;
        
        /// <summary>
        /// Step data from the last Set call. LayoutChildren, LayoutPointer and SetPreferredHeight
        /// read it without a null check, so Set must run before any layout or sizing.
        /// </summary>
        private NewUserTutorialStepViewModel model;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Design3.Background.Inset;

            // Both arrow images are built once and start hidden. LayoutPointer shows at most one
            // of them per step: the 64x32 image for edges and the 54x54 image for corners.
            orthogonalPointer = Create<UIImage>(transform, null);
            orthogonalPointer.name = "orthogonalPointer";
            orthogonalPointer.Sprite = Resources.Load<Sprite>(OrthogonalArrowPath);
            orthogonalPointer.Size = new Vector2(64, 32);
            orthogonalPointer.Hidden = true;
            
            diagonalPointer = Create<UIImage>(transform, null);
            diagonalPointer.name = "diagonalPointer";
            diagonalPointer.Sprite = Resources.Load<Sprite>(DiagonalArrowPath);
            diagonalPointer.Size = new Vector2(54, 54);
            diagonalPointer.Hidden = true;

            CreateTitle();
            CreateDescription();
            CreateNextButton();
        }

        /// <summary>
        /// Only text and visibility change here. Sizes and positions stay as they were until the
        /// caller runs one of the sizing methods and layout runs again.
        /// </summary>
        public void Set(NewUserTutorialStepViewModel extendedModel)
        {
            model = extendedModel;

            titleLabel.Text = model.Title;
            descriptionLabel.Text = model.Description;
            titleLabel.Active = !extendedModel.Hide.Contains(HideView.Title);
            descriptionLabel.Active = !extendedModel.Hide.Contains(HideView.Description);
            NextButton.Active = !extendedModel.Hide.Contains(HideView.NextButton);
        }

        public void LayoutPointer()
        {
            // A corner location shows the diagonal arrow and an edge location shows the orthogonal
            // one. A location in neither list hides both arrows.
            diagonalPointer.Hidden = !new[]
                    {PointerLocation.BottomRight, PointerLocation.BottomLeft, PointerLocation.TopLeft, PointerLocation.TopRight}
                .Contains(model.PointerLocation);
            orthogonalPointer.Hidden = !new[]
                    {PointerLocation.Top, PointerLocation.Right, PointerLocation.Left, PointerLocation.Bottom}
                .Contains(model.PointerLocation);
            // The pivot sits at the image's bottom centre, so the rotations below turn the
            // orthogonal arrow about that point.
            orthogonalPointer.RectTransform.pivot = new Vector2(0.5f, 0f);
            switch(model.PointerLocation)
            {
                case PointerLocation.BottomLeft:
                    // Worked example with the 54-unit image and offset 5: Left = -27 + 5 = -22 and
                    // Top = Height + 27 - 5 = Height + 22. The 180-degree X rotation mirrors the
                    // image vertically.
                    diagonalPointer.Left = -diagonalPointer.Width / 2 + PointerOffset;
                    diagonalPointer.Top = Height + diagonalPointer.Height / 2 - PointerOffset;
                    diagonalPointer.RectTransform.localRotation = Quaternion.Euler(180, 0, 0);
                    break;
                case PointerLocation.BottomRight:
                    diagonalPointer.Left = Width + diagonalPointer.Width / 2 - PointerOffset;
                    diagonalPointer.Top = Height + diagonalPointer.Height / 2 - PointerOffset;
                    // Rotating 180 about both X and Y mirrors the arrow vertically and
                    // horizontally, so it points to the opposite corner from the TopLeft case.
                    diagonalPointer.RectTransform.localRotation = Quaternion.Euler(180, 180, 0);
                    break;
                case PointerLocation.TopLeft:
                    diagonalPointer.Left = -diagonalPointer.Width / 2 + PointerOffset;
                    diagonalPointer.Top = -diagonalPointer.Height / 2 + PointerOffset;
                    diagonalPointer.RectTransform.localRotation = Quaternion.Euler(0, 0, 0);
                    break;
                case PointerLocation.TopRight:
                    diagonalPointer.Left = Width + diagonalPointer.Width / 2 - PointerOffset;
                    diagonalPointer.Top = -diagonalPointer.Height / 2 + PointerOffset;
                    diagonalPointer.RectTransform.localRotation = Quaternion.Euler(0, 180, 0);
                    break;
                case PointerLocation.Right:
                    // A quarter turn about Z points the arrow sideways. The arrow sits at the
                    // right edge and is centred on the panel's height.
                    orthogonalPointer.RectTransform.localRotation = Quaternion.Euler(0, 0, -90);
                    orthogonalPointer.Left = Width;
                    orthogonalPointer.CenterY = Height / 2;
                    break;
                case PointerLocation.Bottom:
                    orthogonalPointer.Top = Height;
                    orthogonalPointer.CenterX = Width / 2;
                    orthogonalPointer.RectTransform.localRotation = Quaternion.Euler(180, 0, 0);
                    break;
                case PointerLocation.Left:
                    orthogonalPointer.RectTransform.localRotation = Quaternion.Euler(0, 0, 90);
                    orthogonalPointer.Right = 0;
                    orthogonalPointer.CenterY = Height / 2;
                    break;
                case PointerLocation.Top:
                    orthogonalPointer.CenterX = Width / 2;
                    orthogonalPointer.Bottom = 0;
                    orthogonalPointer.RectTransform.localRotation = Quaternion.Euler(0, 0, 0);
                    break;
            }
        }

        protected void CreateTitle()
        {
            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Title32ExtraBold, Colors.Design3.Text.Default);
        }
        
        protected void CreateDescription()
        {
            descriptionLabel = LabelFactory.Design3.Create(transform, "descriptionLabel", LabelStyles.Text24, Colors.Design3.Text.Default);
        }
        
        protected void CreateNextButton()
        {
            // The label comes from the translation key "continueButton". SetPreferredWidth fixes
            // the button width, and the Gradient case of SetPreferredHeight subtracts that width
            // from the label widths.
            NextButton = ButtonFactory.Design3.Create(transform, "NextButton", ButtonStyles.Accent.Large, I18n.General.Get("continueButton"));
            NextButton.name = "NextButton";
            NextButton.SetPreferredWidth();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The title always sits at (40, 40). An overlay style other than the two handled here
            // places only the title.
            titleLabel.Position = new Vector2(Inset, Inset);
            switch(model.OverlayStyle)
            {
                case OverlayStyle.Focused:
                    FocusedLayout();
                    break;
                case OverlayStyle.Gradient:
                    DefaultLayout();
                    break;
            }
        }

        /// <summary>
        /// Gradient style: the arrows are hidden, and the button is right-aligned 40 units from the
        /// edge and vertically centred. The description sits 16 units below the title.
        /// </summary>
        private void DefaultLayout()
        {
            orthogonalPointer.Hidden = true;
            diagonalPointer.Hidden = true;
            NextButton.Right = Width - 40;
            NextButton.CenterY = Height / 2;
            descriptionLabel.Top = titleLabel.Bottom + 16;
            descriptionLabel.Left = titleLabel.Left;
        }

        private void FocusedLayout()
        {
            // With the button hidden, the description is centred in the panel while the title
            // stays at (40, 40). Otherwise title, description and button stack downward with gaps
            // of 16 and 40.
            if(!NextButton.Active)
            {
                descriptionLabel.CenterY = Height / 2;
                descriptionLabel.CenterX = Width / 2;
            }
            else
            {
                descriptionLabel.Top = titleLabel.Bottom + 16;
                descriptionLabel.Left = titleLabel.Left;
                NextButton.Left = titleLabel.Left;
                NextButton.Top = descriptionLabel.Bottom + 40;
            }
            LayoutPointer();
        }

        /// <summary>
        /// Width must already be set, because both labels wrap to it minus the insets. Focused
        /// example: title 40, description 60, button 80 gives 40+40+16+60+40+80+40 = 316.
        /// </summary>
        public void SetPreferredHeight()
        {
            switch(model.OverlayStyle)
            {
                case OverlayStyle.Focused:
                    titleLabel.TrimSize(Width - Inset * 2);
                    descriptionLabel.TrimSize(Width - Inset * 2);
                    Height = Inset + titleLabel.Height + 16 + descriptionLabel.Height + 40 + NextButton.Height + 40;
                    break;
                case OverlayStyle.Gradient :
                    // The labels are narrowed by the button width because the button sits to the
                    // right of the text. Example: Width 800 and button 200 wraps the title to 520
                    // and the description to 480.
                    titleLabel.TrimSize(Width - (NextButton.Width + Inset * 2));
                    descriptionLabel.TrimSize(Width - (NextButton.Width + Inset * 2) - 40);
                    Height = Inset + titleLabel.Height + 40 + descriptionLabel.Height + Inset;
                    break;
            }
            // The sizes changed, so this flag makes LayoutChildren run again with them.
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Only the description is sized here. It wraps at 560 and gets 40 units of padding per
        /// side; for example, a 500x120 description yields a 580x200 panel.
        /// </summary>
        public void SetLastStepPrefferedSize()
        {
            descriptionLabel.TrimSize(560);
            Height = descriptionLabel.Height + 80;
            Width = descriptionLabel.Width + 80;
            NeedsLayoutChildren = true;
        }
    }
}
