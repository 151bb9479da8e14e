/*
 * Base for rider pins on the altitude chart: an image pin that holds a rider icon and a hidden
 * count label. A pin is either in icon mode, showing one rider tinted in that rider's colour, or
 * in count mode, showing on a white pin how many riders share the spot, with a black icon.
 * textValue records the mode, LayoutChildren sizes the icon from it, and subclasses give the sizes
 * through the abstract getters.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public abstract class RiderPinViewBase : UIImage
    {
        private const string RiderPinPath = "Images/AltitudeChart/pin-rider";
        private const string RiderIconPath = "Images/AltitudeChart/icon-rider";
        private const string GhostIconPath = "Images/AltitudeChart/icon-ghost";
        private const string StravaKomIconPath = "Images/Strava/icon-strava-avatar-kom";
        private const string StravaQomIconPath = "Images/Strava/icon-strava-avatar-kom";
        private const string StravaPrIconPath = "Images/Strava/icon-strava-avatar-pr";

        public enum IconType
        {
            Default,
            Ghost,
            StravaKom,
            StravaQom,
            StravaPr
        }

        protected UIImage icon;
        protected UILabel text;

        /// <summary>
        /// 0 before any content is set, 1 in icon mode, otherwise the rider count shown; any value
        /// of 1 or less means the full-size icon layout.
        /// </summary>
        private int textValue;
        private IconType iconType;

        public int Index { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            Sprite = Resources.Load<Sprite>(RiderPinPath);
            Size = GetSize();

            icon = UIRect.Create<UIImage>(transform);
            icon.Sprite = Resources.Load<Sprite>(RiderIconPath);
            icon.PreserveAspect = true;
            iconType = IconType.Default;
            
            text = UIRect.Create<UILabel>(transform);
            text.Size = Size;
            text.Hidden = true;
            text.HorizontalOverflow = HorizontalWrapMode.Overflow;
            text.Color = Color.black;
            text.Font = Fonts.WorkSansBold;
            // The text is drawn at half scale and shifted right by a quarter of the pin width, so
            // it sits beside the shrunken icon of count mode.
            text.transform.localScale = Vector3.one * 0.5f;
            text.Position = Vector2.right * Size.x * 0.25f;
        }

        protected abstract Vector2 GetSize();
        protected abstract Vector2 GetIconSize();
        protected abstract int GetIconInset();

        public void SetTextContent(int ridersCount)
        {
            if (textValue != ridersCount)
            {
                // True when entering count mode from icon mode or from the initial state; while
                // staying in count mode only the number changes.
                if (textValue <= 1)
                {
                    icon.Color = Color.black;
                    text.Hidden = false;
                    SetColor(Color.white);
                    NeedsLayoutChildren = true;   
                }
					
                textValue = ridersCount;
                text.Text = textValue.ToString();
            }
        }
		
        public void SetIconContent(Color riderColor)
        {
            // Only a switch of mode needs a relayout; the colour is applied on every call.
            if (textValue != 1)
            {
                textValue = 1;
                icon.Color = Color.white;
                text.Hidden = true;
                NeedsLayoutChildren = true;
            }
			
            SetColor(riderColor);
        }
        
        public void SetIcon(IconType type)
        {
            // Skips reloading the sprite when the type has not changed.
            if (iconType == type)
                return;

            iconType = type;
            string path;
            switch (type)
            {
                case IconType.Default:
                    path = RiderIconPath;
                    break;
                case IconType.StravaKom:
                    path = StravaKomIconPath;
                    break;
                case IconType.StravaQom:
                    path = StravaQomIconPath;
                    break;
                case IconType.StravaPr:
                    path = StravaPrIconPath;
                    break;
                case IconType.Ghost:
                    path = GhostIconPath;
                    break;
                default:
                    path = RiderIconPath;
                    break;
            }

            icon.Sprite = Resources.Load<Sprite>(path);
            NeedsLayoutChildren = true;
        }

        public virtual void SetColor(Color color)
        {
            Color = color;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (textValue <= 1)
            {
                icon.Size = GetIconSize();
                icon.TrimSize();
                icon.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, GetIconInset());

            } else {
                
                // Count mode halves the icon and uses a third of the inset by integer division, so
                // insets of 3 and 6 become 1 and 2.
                icon.Size = GetIconSize() * 0.5f;
                icon.TrimSize();
                icon.Layout(0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f, GetIconInset() / 3);   
            }
        }
    }
}
