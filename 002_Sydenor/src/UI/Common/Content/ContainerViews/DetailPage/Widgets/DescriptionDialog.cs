/*
 * A fixed-size dialog that shows a long text in a vertical-only scroll view, which the up and down
 * inputs scroll while the dialog is enabled. LayoutChildren wraps the text to the dialog's inner
 * width and centers a scroll view that is no taller than the inner height.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using Colors = Sydenor.UI.Common.Consts.Colors;
using Fonts = Sydenor.UI.Common.Consts.Fonts;

namespace Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets
{
    public class DescriptionDialog : Design3Dialog
    {
        private const float DialogWidth = 1360;
        private const float DialogHeight = 780;

        private const float ArrowScrollOffset = 150;
        private const float JoypadScrollOffset = 10;

        private UIScrollView scrollView;
        private UILabel label;

        public override Color? CustomOverlayColor => Colors.Design3.Background.OverlayDialog;

        /// <summary>
        /// Reads and writes the label directly. New text is measured on the next layout pass.
        /// </summary>
        public string Text
        {
            get { return label.Text; }
            set { label.Text = value; }
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Clear;

            scrollView = UIRect.Create<UIScrollView>(transform, "scrollView");
            scrollView.Horizontal = false;

            scrollView.Viewport.MaskChildren = false;
            // Only vertical scrolling is used, so the horizontal scroll bar object is removed.
            Destroy(scrollView.HorizontalScrollBar.gameObject);

            label = LabelFactory.Design3.Create(scrollView.Content.transform, "label", LabelStyles.Title40Bold, Colors.Design3.Text.Default);

            SetCancellable();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            // Handlers are added on enable and removed on disable as a pair, so each enable adds
            // exactly one subscription and a disabled dialog does not react to input.
            InputController.Instance.Down += ScrollDown;
            InputController.Instance.Up += ScrollUp;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            InputController.Instance.Down -= ScrollDown;
            InputController.Instance.Up -= ScrollUp;
        }

        /// <summary>
        /// Each input moves the content by 150 units, and ScrollUp subtracts the same amount.
        /// </summary>
        private void ScrollDown()
        {
            scrollView.ContentOffset = new Vector2(scrollView.ContentOffset.x, scrollView.ContentOffset.y + ArrowScrollOffset);
        }

        private void ScrollUp()
        {
            scrollView.ContentOffset = new Vector2(scrollView.ContentOffset.x, scrollView.ContentOffset.y - ArrowScrollOffset);

        }
        
        public override void SetPreferredSize()
        {
            base.SetPreferredSize();
            
            Width = DialogWidth;
            Height = DialogHeight;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            label.TrimSize(Width - Insets.leftRight);
            scrollView.Content.Size = label.Size;

            scrollView.Width = label.Width;
            // Short text gets a scroll view exactly its own height. Taller text is clipped to the
            // inner area and scrolls. Example: a Height of 780 with 80 of vertical insets caps the
            // scroll view at 700.
            scrollView.Height = Mathf.Min(Height - Insets.topBottom, scrollView.Content.Height);
            scrollView.Center = Size / 2;
        }
    }
}
