/*
 * Draws a rounded, half-transparent 120×36 box with one centered monospaced label showing the
 * frame rate, and attaches the FpsViewController that drives it. The controller pushes values
 * through SetFps and SetBorder; the view only formats the text and lays out the label.
 */
using PeldaRia.UI;
using UnityEngine;
using TMPro;
using Sydenor.UI.Common.Consts;
using Color = UnityEngine.Color;

namespace Sydenor.UI.Sys.Debug.AdminDebugView
{
    public class FpsView : UIView
    {
        private FpsViewController controller;

        private UILabel fpsLabel;

        protected override void Awake()
        {
            base.Awake();
            // Added to the same GameObject, so the controller's GetComponent<FpsView> finds this
            // view.
            this.controller = this.AddComponent<FpsViewController>();
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            this.Size = new UnityEngine.Vector2(120, 36);
            this.BackgroundColor = Colors.Black50;
            this.SetCornerRadius(12);
            this.fpsLabel = UIRect.Create<UILabel>(this.transform, "fpsLabel");
            this.fpsLabel.HorizontalAlignment = HorizontalAlignmentOptions.Center;
            this.fpsLabel.VerticalAlignment = VerticalAlignmentOptions.Middle;
            this.fpsLabel.Color = Colors.White;
            this.fpsLabel.FontSize = 25;
            this.fpsLabel.FontSizeMin = 15;
            this.fpsLabel.FontSizeMax = 25;
            this.fpsLabel.Font = Fonts.GetFont((int) this.fpsLabel.FontSize, FontTypeFace.Monospaced);
            this.fpsLabel.EnableAutoSizing = true;
            this.fpsLabel.EnableWordWrapping = false;
            this.fpsLabel.OverflowMode = TextOverflowModes.Overflow;
        }

        public void SetFps(double value)
        {
            // F0 rounds to a whole number, e.g. 59.6 is shown as FPS:60.
            this.fpsLabel.Text = string.Format("FPS:{0:F0}", value);
        }

        public void SetBorder(float borderWidth, Color borderColor)
        {
            this.BorderWidth = borderWidth;
            this.BorderColor = borderColor;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Ten units narrower than the box, so once centered there are 5 units of padding on
            // each side. Autosizing keeps the text between sizes 15 and 25.
            this.fpsLabel.Width = this.Width - 10;
            this.fpsLabel.Height = this.Height;
            this.fpsLabel.Center = this.Size / 2;
        }
    }
}
