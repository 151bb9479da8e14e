/*
 * Draws a small lap badge made of an icon, an upper-case localized lap caption with a colon, and
 * the current and total lap counts. Set writes the counts, resizes the badge through TrimSize and
 * flags a relayout. LayoutChildren repeats the label trimming and places the pieces left to right.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using UnityEngine;
using UnityEngine.UI;
using I18n = Sydenor.Backend.Translation.I18n;

namespace Sydenor.UI.Training.MultiLap
{
    public class CurrentLapIndicatorView : UIView
    {
        private const string iconMultilap = "Images/Icons/icon-multilap";

        UIImage multilapIcon;

        UILabel lapsLabel, currentLapLabel, totalLapsLabel;

        protected override void Initialize()
        {
            base.Initialize();

            CornerRadius = new Vector4(0, 0, 0, 16);
            BackgroundColor = Colors.Blue;

            multilapIcon = UIRect.Create<UIImage>(transform, "multilapIcon");
            multilapIcon.Sprite = Resources.Load<Sprite>(iconMultilap);
            multilapIcon.Size = new Vector2(24, 24);
            multilapIcon.Color = Colors.White;

            lapsLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            lapsLabel.name = "lapsLabel";
            lapsLabel.Text = I18n.Training.Get("lapLabel", true).ToUpper() + ":";

            currentLapLabel = LabelFactory.Create(transform, 14, Fonts.DriveMonoExtraBold);
            currentLapLabel.Alignment = TextAnchor.MiddleRight;
            currentLapLabel.name = "currentLapLabel";

            totalLapsLabel = LabelFactory.Create(transform, 14, Fonts.DriveMonoExtraBold);
            totalLapsLabel.name = "totalLapsLabel";
            totalLapsLabel.Alignment = TextAnchor.MiddleLeft;
        }

        public void Set(int currentLap, int totalLaps)
        {
            currentLapLabel.Text = currentLap.ToString();
            totalLapsLabel.Text = $"/{totalLaps}";

            TrimSize();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// currentLapLabel takes the width of the trimmed total label, and because it is
        /// right-aligned its digits sit against the total. The added 32 covers spacing: layout uses
        /// 16 + 4 - 5 + 1 = 16 of it, which leaves 16 on the right.
        /// </summary>
        public void TrimSize()
        {
            lapsLabel.TrimSize();
            totalLapsLabel.TrimSize();
            currentLapLabel.Size = totalLapsLabel.Size;
            
            var width = lapsLabel.Width + totalLapsLabel.Width + currentLapLabel.Width + multilapIcon.Width + 32;
            Size = new Vector2(width, 33);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            lapsLabel.TrimSize();
            totalLapsLabel.TrimSize();
            currentLapLabel.Size = totalLapsLabel.Size;

            multilapIcon.Left = 16;
            multilapIcon.CenterY = Height / 2;
            
            lapsLabel.Left = multilapIcon.Right + 4;
            lapsLabel.CenterY = multilapIcon.CenterY;

            // The current lap overlaps the caption by 5, and its bottom edge matches the
            // caption's.
            currentLapLabel.Left = lapsLabel.Right - 5;
            currentLapLabel.Bottom = lapsLabel.Bottom;

            totalLapsLabel.Left = currentLapLabel.Right + 1;
            totalLapsLabel.Bottom = currentLapLabel.Bottom;
        }
    }
}
