/*
 * Lets the user step a target FTP with the plus and minus buttons: 5 per tap and 25 per hold step,
 * clamped to limits that default to the MmdFtp range. Only a step that changes the value raises
 * FtpChanged; SetFtp from outside just stores and displays it.
 */
using Sydenor.Backend.User;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;

namespace Sydenor.UI.Workout.Content.Widgets {
    public class FtpAdjustWidget : AdjustValueActionButtonsWidget {
        private const int PowerChange = 5;
        private const int RapidPowerChange = 25;

        private int minPower = UserConstants.MmdFtp.Min;
        private int maxPower = UserConstants.MmdFtp.Max;
        private int value;
        
        public System.Action<int> FtpChanged { get; set; }

        protected override void Initialize() {
            base.Initialize();
            PlusAction = () => UpdateFtp(PowerChange);
            PlusHoldAction = () => UpdateFtp(RapidPowerChange);
            MinusAction = () => UpdateFtp(-PowerChange);
            MinusHoldAction = () => UpdateFtp(-RapidPowerChange);
        }

        /// <summary>
        /// Does not re-clamp the current value; the new range applies from the next step.
        /// </summary>
        public void UpdateLimits(int min, int max) {
            minPower = min;
            maxPower = max;
        }
        
        public void SetFtp(int value) {
            this.value = value;
            ShowFtp(value);
        }
        
        private void UpdateFtp(int delta) {
            // For example, value 298 with max 300: +5 clamps to 300 and fires FtpChanged(300).
            // Another +5 gives 300 again and returns early, so no event is raised.
            var newValue = UnityEngine.Mathf.Clamp(value + delta, minPower, maxPower);
            if (value == newValue) {
                return;
            }
            SetFtp(newValue);
            FtpChanged?.Invoke(value);
        }

        private void ShowFtp(int value) {
            SetValue(new Power(value).GetFormattedValue());
        }
    }
}
