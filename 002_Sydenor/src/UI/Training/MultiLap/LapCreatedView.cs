/*
 * Shows a lap-completion panel with the multilap icon, a current/total lap counter, the last lap's
 * moving time and, when one is given, the best lap's moving time in yellow. Set fills the labels,
 * picks the panel height and flags a relayout. LayoutChildren positions the icon either alone or
 * with the counter beside it, and then places the time rows.
 */
using Sydenor.Backend.Training;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using I18n = Sydenor.Backend.Translation.I18n;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.MultiLap
{
    public class LapCreatedView : UIView
    {
        private const string IconMultilap = "Images/Icons/icon-multilap";

        UIImage multilapIcon;

        UILabel currentLapLabel, totalLapsLabel;

        UILabel lastLapLabel, bestLapLabel, lastLapValueLabel, bestLapValueLabel;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black80;
            SetCornerRadius(16);

            multilapIcon = UIRect.Create<UIImage>(transform, "multilapIcon");
            multilapIcon.Sprite = Resources.Load<Sprite>(IconMultilap);
            multilapIcon.Size = new Vector2(64, 64);
            multilapIcon.Color = Colors.White;

            currentLapLabel = LabelFactory.Create(transform, 54, Fonts.WorkSansBlack);
            currentLapLabel.name = "currentLapLabel";

            totalLapsLabel = LabelFactory.Create(transform, 40, Fonts.WorkSansBold);
            totalLapsLabel.name = "totalLapsLabel";

            lastLapLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            lastLapLabel.name = "lastLapLabel";
            lastLapLabel.Text = I18n.Training.Get("lastLapLabel", true).ToUpper();
            lastLapLabel.Color = Colors.White60;
            lastLapLabel.TrimSize();
            
            lastLapValueLabel = LabelFactory.Create(transform, 56, Fonts.DriveMonoExtraBold);
            lastLapValueLabel.name = "lastLapValueLabel";
            lastLapValueLabel.Color = Colors.White;
            
            bestLapLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            bestLapLabel.name = "bestLapLabel";
            bestLapLabel.Color = Colors.White60;
            bestLapLabel.Text = I18n.Training.Get("bestLapLabel", true).ToUpper();
            bestLapLabel.TrimSize();
            
            bestLapValueLabel = LabelFactory.Create(transform, 40, Fonts.DriveMonoExtraBold);
            bestLapValueLabel.name = "bestLapValueLabel";
            bestLapValueLabel.Color = Colors.Yellow;
        }

        public void Set(Lap lastLap, Lap bestLap, int currentLap, int totalLaps)
        {
            // The panel is 400 wide. Its height is 244 without a best lap and 336 with one, and
            // the extra 92 holds the best-lap caption and time.
            Size = new Vector2(400, bestLap == null ? 244 : 336);

            // On the final lap the counter is hidden, for example with Set(last, best, 5, 5).
            // LayoutChildren reads these Active flags to choose the icon-only layout.
            if (currentLap == totalLaps)
            {
                currentLapLabel.Active = false;
                totalLapsLabel.Active = false;
            }
            else
            {
                currentLapLabel.Text = currentLap.ToString();
                totalLapsLabel.Text = $"/{totalLaps}";
                
                currentLapLabel.TrimSize();
                totalLapsLabel.TrimSize();
            }

            // The best-lap labels are switched on or off on every call, so the view can be reused
            // for laps with and without a best lap.
            if (bestLap == null)
            {
                bestLapLabel.Active = false;
                bestLapValueLabel.Active = false;
            }
            else
            {
                bestLapLabel.Active = true;
                bestLapValueLabel.Active = true;
                bestLapValueLabel.Text = TimeFormatter.Format(bestLap.MovingTime, TimeFormat.Style3);
                bestLapValueLabel.TrimSize();
            }
            
            // lastLap is dereferenced without a check, so callers must pass a lap; bestLap may be
            // null.
            lastLapValueLabel.Text = TimeFormatter.Format(lastLap.MovingTime, TimeFormat.Style3);
            lastLapValueLabel.TrimSize();

            NeedsLayoutChildren = true;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // If either counter label is hidden, the icon-only layout is used; otherwise the icon
            // takes the 110 offset and the counter is placed to its right.
            if (!currentLapLabel.Active || !totalLapsLabel.Active)
            {
                multilapIcon.Layout(0.5f, 0f, 0.5f, 0, 0, 32, 0, 0);
            }
            else
            {
                multilapIcon.Layout(0, 0, 0, 0, 110, 32, 0, 0);
                currentLapLabel.CenterY = multilapIcon.CenterY;
                currentLapLabel.Left = multilapIcon.Right + 24;
                
                totalLapsLabel.CenterY = multilapIcon.CenterY;
                totalLapsLabel.Left = currentLapLabel.Right + 1;
            }
            
            // Captions are stretched to the panel width before layout, which overrides the
            // TrimSize from Initialize. The rows differ only in the sixth Layout argument: 133 and
            // 171 for the last-lap caption and time, and 241 and 274 for the best-lap pair, which
            // is laid out only while active.
            lastLapLabel.Width = Width;
            lastLapLabel.Layout(0.5f, 0f, 0.5f, 0, 0, 133, 0, 0);
            lastLapValueLabel.Layout(0.5f, 0f, 0.5f, 0, 0, 171, 0, 0);

            if (bestLapLabel.Active && bestLapValueLabel.Active)
            {
                bestLapLabel.Width = Width;
                bestLapLabel.Layout(0.5f, 0f, 0.5f, 0, 0, 241, 0, 0);
                bestLapValueLabel.Layout(0.5f, 0f, 0.5f, 0, 0, 274, 0, 0);
            }
        }
    }
}
