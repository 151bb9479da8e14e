/*
 * Shows the player's coin balance as a clickable coin icon with a number, in one of two layouts.
 * The wide layout puts a 40-unit icon at the left and a large label at the right edge, both
 * centred vertically. The compact layout puts a 32-unit icon at the top centre with a smaller
 * label under it. Awake attaches a CoinsViewController, which feeds balances through SetBalance.
 * Hovering over or selecting the view plays the icon's animation.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Responsive;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Colors = Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.StatusBar
{
    public class CoinsView : UIView, ISupportCompactWidth, IPointerEnterHandler, ISelectHandler
    {
        private const int Margin = 16;
        private const float CompactVerticalInset = 7;
        private const float ImagePreferredSize = 40;
        private const float ImageCompactSize = 32;

        /// <summary>
        /// 56 is added to the wide label's trimmed width; for example, a label 60 wide gives a
        /// preferred width of 116.
        /// </summary>
        public float PreferredWidth => 56 + label.GetTrimmedSize().x;
        /// <summary>
        /// A compact label 28 wide still gives 32, because the icon's compact size is the lower
        /// bound.
        /// </summary>
        public float CompactWidth => MathF.Max(ImageCompactSize, compactLabel.GetTrimmedSize().x);

        private UILabel label;
        private UILabel compactLabel;
        private UILottieImage icon;

        protected override void Awake()
        {
            base.Awake();
            AddComponent<CoinsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Allow clicks
            AddComponent<Button>().onClick.AddListener(() => Clicked?.Invoke());
            AddComponent<MouseOverPointer>();
            
            // Both labels are created and always hold the same text, so the view can switch
            // layouts without reformatting the balance.
            label = LabelFactory.Design3.Create(transform, "label", LabelStyles.Text24Bold, Colors.Design3.NonContextual.JonquilYellow.Default, "0");
            label.EnableWordWrapping = false;
            compactLabel = LabelFactory.Design3.Create(transform, "compactLabel", LabelStyles.Text16Bold, Colors.Design3.NonContextual.JonquilYellow.Default, "0");
            compactLabel.EnableWordWrapping = false;
            compactLabel.Active = false;
            
            icon = Create<UILottieImage>(transform, "icon");
            icon.FallbackImage = Resources.Load<Texture2D>("Images/Design3/MainScreen/StatusBar/icon-coin");
            // The animation is loaded at the preferred icon size and is used in both layouts.
            icon.SetAnimationAsset("Images/Animations/coin-hover", (int) ImagePreferredSize, (int)ImagePreferredSize);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The view switches to compact when it has no more width than CompactWidth needs. For
            // example, with CompactWidth 32, a width of 32 is compact and a width of 33 is not.
            bool compactMode = Width <= CompactWidth;
            // The chained assignment gives both properties the same value, so the wide label is
            // hidden exactly when the compact label is active.
            label.Hidden = compactLabel.Active = compactMode;

            if(compactMode)
            {
                icon.Size = new Vector2(ImageCompactSize, ImageCompactSize);
                icon.Top = CompactVerticalInset;
                icon.CenterX = Width / 2f; 
                // Each label is trimmed to its text before it is positioned, so centring and
                // right-alignment use its real width.
                compactLabel.TrimWidth();
                compactLabel.CenterX = icon.CenterX;
                compactLabel.Bottom = Height - CompactVerticalInset;
            }
            else
            {
                icon.Size = new Vector2(ImagePreferredSize, ImagePreferredSize);
                icon.CenterY = Height / 2f; 
                icon.Left = 0;
                label.TrimWidth();
                label.CenterY = icon.CenterY;
                label.Right = Width;
            }
        }

        public void SetBalance(int amount)
        {
            // Both labels are updated, so whichever layout is shown has the current value; then a
            // new layout is requested because the text width may have changed.
            label.Text = compactLabel.Text = FormatCoins(amount);
            NeedsLayoutChildren = true;
        }

        private string FormatCoins(int coins)
        {
            // The "n0" format uses the current culture's group separators and no decimals; for
            // example, 12345 becomes "12,345" under an English culture.
            return coins.ToString("n0");
        }

        void ISelectHandler.OnSelect(BaseEventData eventData)
        {
            icon.Play();
        }
        
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            icon.Play();
        }
        
        /// <summary>
        /// Invoked from the Button listener added in Initialize; nothing happens if no handler is
        /// set.
        /// </summary>
        public Action Clicked;
    }
}
