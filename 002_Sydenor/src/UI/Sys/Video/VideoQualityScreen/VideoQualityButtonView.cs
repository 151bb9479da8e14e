/*
 * A fixed 90 by 145 tile for the video quality screen. It shows a large round white button that
 * carries an icon, an abbreviation and a quality line, with a caption label beneath it. The
 * abbreviation and quality labels are parented to the button's transform, so they are laid out
 * relative to the button and move with it. Clicks go to ButtonClickAction, and nothing happens
 * while it is unset.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Sys.Video.VideoQualityScreen {
    public class VideoQualityButtonView : UIView {
        private const int LabelOffset = 15;

        private UILabel label;
        private UILabel AbbreviationLabel;
        private UILabel quality;
        public  System.Action ButtonClickAction { get; set; }
        public UIButton Button { get; private set; }
        
        protected override void Initialize() {
            base.Initialize();
            Button = ButtonFactory.CreateWhite(transform, null, style: ButtonStyle.Round, size: ButtonSize.Large);
            Button.OnClick.AddListener(() => { ButtonClickAction?.Invoke(); });
            
            label               = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            label.name          = "label";
            label.Color         = Colors.LightGray;
            label.Alignment     = TextAnchor.UpperCenter;
            
            AbbreviationLabel               = LabelFactory.Create(Button.transform, 16, FontTypeFace.Proportional);
            AbbreviationLabel.name          = "AbbreviationLabel";
            AbbreviationLabel.Color         = Colors.Black;
            AbbreviationLabel.Alignment     = TextAnchor.UpperCenter;
            // Raises the font size from the 16 used at creation to 30. AbbreviationFontSize can
            // change it again later.
            AbbreviationLabel.FontSize = 30;
            
            quality               = LabelFactory.Create(Button.transform, 16, FontTypeFace.Proportional);
            quality.name          = "quality";
            quality.Color         = Colors.Black;
            quality.Alignment     = TextAnchor.UpperCenter;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            // The size is reset on every layout pass, so any size set from outside is overwritten.
            Size = new Vector2(90, 145);

            Button.Layout(0.5f, 0, 0.5f, 0);
            label.Width = Button.Width;
            // The caption fills the height left below the button after the offset. For example, a
            // button 90 tall gives 145 - 90 - 15 = 40.
            label.Height = Height - Button.Height - LabelOffset;
            Vector2 pos = label.Position;
            // Offsets the caption from the button's position by the button's height plus
            // LabelOffset, and aligns it with the button's x position.
            pos.y = Button.Position.y + Button.Height + LabelOffset;
            pos.x = Button.Position.x;
            label.Position = pos;
            AbbreviationLabel.Width = Button.Width;
            quality.Width = Button.Width;
            AbbreviationLabel.Layout(0.5f, 0.65f, 0.5f, 1);
            quality.Layout(0.5f, 0.6f, 0.5f, 0);
        }

        public void SetButtonIcon(Sprite icon) {
            Button.Image.Color = Colors.Black;
            Button.Icon        = icon;
            // Shows the icon at half its native size, tinted black to match the labels inside the
            // button.
            Button.Image.Size  = Button.Image.NativeSize / 2;
        }

        public string Abbreviation {
            get => AbbreviationLabel.Text;
            // TrimSize refits the label to its new text. LayoutChildren then sets only its width
            // and position.
            set {
                AbbreviationLabel.Text = value;
                AbbreviationLabel.TrimSize();
            }
        }

        public float AbbreviationFontSize {
            get => AbbreviationLabel.FontSize;
            set {
                AbbreviationLabel.FontSize = value;
                AbbreviationLabel.TrimSize();
            }
        }

        public void SetQuality(string name) {
            quality.Text = name;
            quality.TrimSize();
        }

        public void SetButtonLabel(string label) {
            // The caption is not trimmed, because LayoutChildren sets both its width and its
            // height.
            this.label.Text = label;
        }
    }
}
