/*
 * Draws the main rider's pin on the altitude chart: a larger pin than the other riders' pins, with
 * a transparent button covering it for clicks and a thin black position bar whose height is set
 * from outside. The base class reads the pin and icon sizes from the constant overrides when it
 * initializes and lays out.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class MainRiderPinView : RiderPinViewBase
    {
        protected const int width = 39;
        protected const int height = 45;
        
        private const int iconWidth = 20;
        private const int iconHeight = 20;
        private const int iconInset = 3;
        
        public UIButton Button;
        private UIImage riderPositionBar;

        protected override void Initialize()
        {
            base.Initialize();

            Button = UIRect.Create<UIButton>(transform);
            Button.BackgroundColor = Colors.Clear;
            ButtonFactory.SetStyle(Button, ButtonSize.Plain);
            
            riderPositionBar = UIRect.Create<UIImage>(transform, "riderPositionBar");
            riderPositionBar.Color = Colors.Black;
            riderPositionBar.Size = new Vector2(2.0f, 2.0f);
            // Keeps the bar out of pointer raycasts so it never blocks clicks or the lookup of the
            // pin under the mouse.
            riderPositionBar.ImageComponent.raycastTarget = false;
        }

        public void SetRiderPositionBarHeight(float height)
        {
            riderPositionBar.Height = height;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Button.Size = Size;
            riderPositionBar.Layout(0.5f, 1.0f, 0.5f, 0f, 0, 0, 0, 0);
        }

        protected override Vector2 GetSize() => new Vector2(width, height);

        protected override Vector2 GetIconSize() => new Vector2(iconWidth, iconHeight);

        protected override int GetIconInset() => iconInset;
    }
}
