/*
 * Shows the current bike as a pill-shaped button: a round 72-unit image at the left, with the
 * frame name above the vertical centre and the wheels name just below it. Clicking it opens the
 * garage screen. Set replaces the image and both names and requests a layout. LayoutChildren caps
 * each label at 100 units when it would run past the right edge, which lets the ellipsis
 * truncation apply.
 */
#nullable enable

using System.Linq;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route.Content;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Responsive;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Colors = Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.StatusBar
{
    public class EquipmentWidget : UIView, ISupportCompactWidth
    {
        /// <summary>
        /// 88 is the 72-unit image plus 16 units of spacing. For example, labels 140 and 90 wide
        /// give a preferred width of 228.
        /// </summary>
        public float PreferredWidth => 88 + Mathf.Max(frameLabel.GetTrimmedSize().x, wheelsLabel.GetTrimmedSize().x);
        /// <summary>
        /// Same as the preferred width but with the wider label capped at CompactLabelLimit; the
        /// labels above give 88 + 100 = 188.
        /// </summary>
        public float CompactWidth => 88 + Mathf.Min(Mathf.Max(frameLabel.GetTrimmedSize().x, wheelsLabel.GetTrimmedSize().x), CompactLabelLimit);
        
        private const float ImageSize = 72;
        private const float HorizontalSpacing = 16;
        private const float VerticalSpacing = 4;

        private const float CompactLabelLimit = 100;

        private UICachedRawImageView bikeImage = null!;
        private UILabel frameLabel = null!;
        private UILabel wheelsLabel = null!;

        private static Texture? defaultIcon;

        /// <summary>
        /// Loaded once on first use and shared by every instance through the static field.
        /// </summary>
        private static Texture DefaultIcon => defaultIcon ??=
            Resources.Load<Texture>("Images/Design3/MainScreen/StatusBar/icon-default_bike");

        protected override void Initialize()
        {
            base.Initialize();

            bikeImage = Create<UICachedRawImageView>(transform, "bikeImage");
            bikeImage.MaskChildren = true;
            // Half the image size as the radius makes the image a circle, and MaskChildren clips
            // its contents to that shape.
            bikeImage.SetCornerRadius(ImageSize / 2);
            bikeImage.Texture = DefaultIcon;

            frameLabel = LabelFactory.Design3.Create(transform, "frameLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Default, "Frame name");
            frameLabel.EnableWordWrapping = false;
            frameLabel.OverflowMode = TextOverflowModes.Ellipsis;
            frameLabel.TrimWidth();
            
            wheelsLabel = LabelFactory.Design3.Create(transform, "wheelsLabel", LabelStyles.Text16Bold, Colors.Design3.Text.Muted, "Wheels name");
            wheelsLabel.TrimWidth();
            wheelsLabel.EnableWordWrapping = false;
            wheelsLabel.OverflowMode = TextOverflowModes.Ellipsis;
            
            AddComponent<Button>().onClick.AddListener(() => Screens.NavigateTo(new GarageScreenAddress(null, true)));
            AddComponent<MouseOverPointer>();
        }
        
        public void Set(string? imageUrl, string? frameName, string? wheelsName)
        {
            // The old URL is cleared and the default texture restored first, so a null or empty
            // URL shows the default icon instead of the previous bike.
            bikeImage.Url = null;
            bikeImage.Texture = DefaultIcon;
            if (!string.IsNullOrEmpty(imageUrl))
            {
                bikeImage.Url = imageUrl;
            }

            frameLabel.Text = frameName;
            frameLabel.TrimWidth();
            wheelsLabel.Text = wheelsName;
            wheelsLabel.TrimWidth();
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The largest possible corner radius rounds the ends of the whole widget.
            SetCornerRadius(float.MaxValue);

            bikeImage.Size = new Vector2(ImageSize, ImageSize);
            bikeImage.Left = 0;
            bikeImage.CenterY = Height / 2;

            // Trimming before positioning means the overflow check compares the label's full text
            // width.
            frameLabel.TrimWidth();
            frameLabel.Left = bikeImage.Right + HorizontalSpacing;
            frameLabel.Bottom = Height / 2;
            // For example, with a width of 188 and a frame label 140 wide starting at 88, the
            // right edge is 228, so the label is cut to 100 and ends at 188.
            if (frameLabel.Right > Width)
            {
                // Prevent ellipsis overflow
                frameLabel.Width = CompactLabelLimit;
            }

            wheelsLabel.TrimWidth();
            wheelsLabel.Left = frameLabel.Left;
            // The wheels label hangs 4 units below the frame label, which sits just above the
            // centre line.
            wheelsLabel.Top = frameLabel.Bottom + VerticalSpacing;
            if (wheelsLabel.Right > Width)
            {
                wheelsLabel.Width = CompactLabelLimit;
            }
        }
    }
}
