/*
 * Builds the full current-values panel on top of the base view. It shows power, power zone, the
 * Ftp or WKG figure, heart rate and its zone, cadence and speed as labels and icons. Initialize
 * creates the widgets and registers every value label in the base's attribute-to-label map, so the
 * shared UpdateValue path can find them. LayoutChildren then places them at hard-coded offsets.
 * The controller pushes units, power unit and values about every half second, and this view keeps
 * the speed unit text and the power-unit icon in step with those settings.
 */
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;

namespace Sydenor.UI.Common.CurrentValues
{
    public class CurrentValuesView : CurrentValuesViewBase
    {
        /// <summary>
        /// Icon names are put into AssetsPathFormat and loaded through Resources, so each must
        /// match a sprite in the Images/Icons resources folder.
        /// </summary>
        private const string PowerIcon = "icon-power";
        private const string FtpIcon = "icon-ftp";
        private const string WpKgIcon = "icon-wpkg";
        private const string CadenceIcon = "icon-cadence";

        private UILabel powerLabel;
        private UILabel speedLabel;
        private UILabel powerUnitLabel;
        private UILabel powerZoneLabel;
        private UIImage powerIcon;
        private UILabel speedUnitsLabel;
        private UIImage ftpIcon;
        /// <summary>
        /// Starts as Ftp to match the FtpIcon sprite that Initialize loads, so SetPowerUnit only
        /// reloads the sprite when the unit really changes.
        /// </summary>
        private PowerUnit powerUnit = PowerUnit.Ftp;

        protected override void Initialize()
        {
            base.Initialize();

            // Auto sizing capped at 40 lets a long power reading shrink to fit the 88-wide box.
            powerLabel = LabelFactory.Create(transform, null, 40, FontTypeFace.Monospaced);
            powerLabel.name = nameof(powerLabel);
            powerLabel.EnableAutoSizing = true;
            powerLabel.FontSizeMax = 40;
            powerLabel.Color = Colors.White;
            powerLabel.Size = new Vector2(88, 40);
            powerLabel.Alignment = TextAnchor.MiddleRight;
            // Dictionary.Add throws on a repeated key, so each attribute can be registered only
            // once and Initialize must run only once per view.
            deviceSourceViews.Add(UiSydenorAttribute.Power, powerLabel);

            powerZoneLabel = LabelFactory.Create(transform, null, 14, FontTypeFace.Monospaced);
            powerZoneLabel.name = nameof(powerZoneLabel);
            powerZoneLabel.Color = Colors.White;
            powerZoneLabel.Size = new Vector2(18, 15);
            deviceSourceViews.Add(UiSydenorAttribute.PowerZone, powerZoneLabel);

            powerIcon = UIRect.Create<UIImage>(transform, nameof(powerIcon));
            powerIcon.Sprite = Resources.Load<Sprite>(string.Format(AssetsPathFormat, PowerIcon));
            powerIcon.Color = Colors.LightGray;
            powerIcon.Size = powerIcon.NativeSize / 2.0f;

            powerUnitLabel = LabelFactory.Create(transform, null, 40, FontTypeFace.Monospaced);
            powerUnitLabel.name = nameof(powerUnitLabel);
            powerUnitLabel.Color = Colors.White;
            powerUnitLabel.Size = new Vector2(76, 40);
            powerUnitLabel.Alignment = TextAnchor.MiddleRight;
            // Ftp and WKG share one label. The controller sends only the one that matches the
            // current power display mode, so only one of them writes to it per refresh.
            deviceSourceViews.Add(UiSydenorAttribute.Ftp, powerUnitLabel);
            deviceSourceViews.Add(UiSydenorAttribute.WKG, powerUnitLabel);

            ftpIcon = UIRect.Create<UIImage>(transform, nameof(ftpIcon));
            ftpIcon.Size = new Vector2(6, 25);
            ftpIcon.Sprite = Resources.Load<Sprite>(string.Format(AssetsPathFormat, FtpIcon));
            ftpIcon.Color = Colors.LightGray;

            // heartRateLabel, heartRateZoneLabel and heartRateIcon are declared in the base, whose
            // UpdateValue reads them, but they are created here. cadenceLabel is created by the
            // base, while cadenceIcon is created here.
            heartRateLabel = LabelFactory.Create(transform, null, 18, FontTypeFace.Monospaced);
            heartRateLabel.name = nameof(heartRateLabel);
            heartRateLabel.Color = Colors.White;
            heartRateLabel.Size = new Vector2(35, 22);
            heartRateLabel.Alignment = TextAnchor.MiddleRight;
            deviceSourceViews.Add(UiSydenorAttribute.HeartRate, heartRateLabel);

            heartRateZoneLabel = LabelFactory.Create(transform, null, 14, FontTypeFace.Monospaced);
            heartRateZoneLabel.name = nameof(heartRateZoneLabel);
            heartRateZoneLabel.Color = Colors.White;
            heartRateZoneLabel.Size = new Vector2(18, 22);
            deviceSourceViews.Add(UiSydenorAttribute.HeartRateZone, heartRateZoneLabel);

            heartRateIcon = UIRect.Create<UIImage>(transform, nameof(heartRateIcon));
            heartRateIcon.Sprite = Resources.Load<Sprite>(string.Format(AssetsPathFormat, HeartIcon));
            heartRateIcon.Color = Colors.LightGray;
            heartRateIcon.Size = heartRateIcon.NativeSize / 2.0f;

            cadenceIcon = UIRect.Create<UIImage>(transform, nameof(cadenceIcon));
            cadenceIcon.Sprite = Resources.Load<Sprite>(string.Format(AssetsPathFormat, CadenceIcon));
            cadenceIcon.Color = Colors.LightGray;
            cadenceIcon.Size = cadenceIcon.NativeSize / 2.0f;

            speedLabel = LabelFactory.Create(transform, null, 18, FontTypeFace.Monospaced);
            speedLabel.name = nameof(speedLabel);
            speedLabel.Color = Colors.White;
            speedLabel.Size = new Vector2(40, 22);
            speedLabel.Alignment = TextAnchor.MiddleRight;
            deviceSourceViews.Add(UiSydenorAttribute.Speed, speedLabel);

            speedUnitsLabel = LabelFactory.Create(transform, 9, FontTypeFace.Proportional);
            speedUnitsLabel.name = nameof(speedUnitsLabel);
            speedUnitsLabel.Color = Colors.White;
            speedUnitsLabel.Size = new Vector2(16, 22);
            speedUnitsLabel.Alignment = TextAnchor.MiddleLeft;
            // The reduced line spacing keeps the two-line unit text from SetSpeedIcon within the
            // 22-high box.
            speedUnitsLabel.TextComponent.lineSpacing = 0.67f;

            // Fills the unit text before the first update. The overlay starts hidden and is moved
            // to the last sibling so it draws over every label created after it in this method.
            SetSpeedIcon();
            ShowConnectButton(false);
            connectTrainerOverlay.SetAsLastSibling();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each widget gets hard-coded offsets that assume the 200 by 80 size set by the base
            // and the label sizes set in Initialize. The zone labels and icons sit next to their
            // values, so changing one size means re-checking its neighbours.
            powerLabel.Layout(null, null, null, null, 0, 15);
            powerZoneLabel.Layout(null, null, null, null, 92, 33);
            powerIcon.Layout(null, null, null, null, 94, 19);
            powerUnitLabel.Layout(null, null, null, null, 106, 15);

            ftpIcon.Layout(null, null, null, null, 185, 21);

            heartRateLabel.Layout(null, null, null, null, 12, 53);
            heartRateZoneLabel.Layout(null, null, null, null, 48, 53);
            heartRateIcon.Layout(null, null, null, null, 67, 58);

            cadenceLabel.Layout(null, null, null, null, 81, 53);
            cadenceIcon.Layout(null, null, null, null, 117, 58);

            speedLabel.Layout(null, null, null, null, 131, 53);
            speedUnitsLabel.Layout(null, null, null, null, 174, 52);
        }

        /// <summary>
        /// The base stores the unit system for value formatting. The speed unit text is rebuilt
        /// here because it is not in the label map and never passes through UpdateValue.
        /// </summary>
        public override void SetUnits(UnitSystem value)
        {
            base.SetUnits(value);
            SetSpeedIcon();
        }

        /// <summary>
        /// Called on every controller state refresh, so the equality check keeps the sprite from
        /// being reloaded each time.
        /// </summary>
        public void SetPowerUnit(PowerUnit value)
        {
            if (powerUnit != value)
            {
                powerUnit = value;
                SetPowerIcon();
            }
        }

        /// <summary>
        /// Runs the base update first and then repeats the visibility and text step, so the
        /// assignments here decide the final state. PowerZone is shown only for a non-NaN value,
        /// every other registered label (HeartRateZone included) follows support, and NaN text
        /// becomes N/A.
        /// </summary>
        public override void UpdateValue(UiSydenorAttribute attribute, double value, bool support)
        {
            base.UpdateValue(attribute, value, support);

            var label = GetDeviceSourceView(attribute);
            if (label == null)
            {
                return;
            }

            // The unit text has no map entry, so it is toggled together with the speed value.
            if (attribute == UiSydenorAttribute.Speed)
            {
                speedUnitsLabel.Active = support;
            }

            if (attribute == UiSydenorAttribute.PowerZone)
            {
                label.Active = !double.IsNaN(value);
            }
            else
            {
                label.Active = support;
            }
            label.Text = double.IsNaN(value) ? "N/A" : attribute.FormatAttributeValue(value, unitSystem);
        }

        /// <summary>
        /// Every slash in the formatted unit gets a line break before it, so a text like a/b
        /// becomes a above /b and fits the narrow label.
        /// </summary>
        private void SetSpeedIcon()
        {
            speedUnitsLabel.Text = ((unitSystem == UnitSystem.Metric) ? UnitFormatter.FormatUnit(Unit.KilometersPerHour) : UnitFormatter.FormatUnit(Unit.MilesPerHour)).Replace("/", "\n/");
        }

        /// <summary>
        /// Swaps the icon beside the shared power-unit label between the Ftp and WKG sprites.
        /// </summary>
        private void SetPowerIcon()
        {
            ftpIcon.Sprite = Resources.Load<Sprite>(string.Format(AssetsPathFormat, powerUnit == PowerUnit.Ftp ? FtpIcon : WpKgIcon));
        }
    }
}
