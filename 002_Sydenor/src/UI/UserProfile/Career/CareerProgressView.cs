/*
 * Wraps a CareerProgressBar and forwards SetValue to it. Layout gives the bar this rect's full
 * size at its origin, so the bar's height follows this rect.
 */
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;

namespace Sydenor.UI.UserProfile.Career {
    public class CareerProgressView : UIRect {

        private CareerProgressBar careerProgressBar;

        protected override void Initialize() {
            base.Initialize();
            careerProgressBar = Create<CareerProgressBar>(transform);
            careerProgressBar.name = "careerProgressBar";
        }
        
        /// <summary>
        /// The bar clamps the value to 0..1 and ignores repeats.
        /// </summary>
        public void SetValue(float value) {
            careerProgressBar.SetValue(value);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            careerProgressBar.Width = Width;
            careerProgressBar.Height = Height;
            careerProgressBar.Position = UnityEngine.Vector2.zero;
        }
    }
}
