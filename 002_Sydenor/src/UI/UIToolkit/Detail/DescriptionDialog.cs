/*
 * Shows a long text in a scrollable dialog that closes on escape. Up and Down from InputController
 * move the scroll view by 150 per press. These handlers are added when the dialog's root attaches
 * to a panel and removed when it detaches, so they act only while the dialog is shown.
 */
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Scrollers;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using Platform = PeldaRia.UI.Util.Platform;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class DescriptionDialog : UitkDialog
    {
        private const float NavigationScrollStep = 150;
        private readonly ScrollView scrollView;

        public DescriptionDialog(string text)
        {
            Root = UitkScreensManager.Instance.GetDialogAsset<DescriptionDialog>().Instantiate();
            Root.AssertQ<Label>("Text").text = text;

            scrollView = Root.AssertQ<ScrollView>("ScrollView");

            // Mouse scroll support is added only on desktop platforms.
            if (Platform.IsDesktop)
                scrollView.AddManipulator(new MouseScrollManipulator());

            Root.RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            Root.RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
        }

        public override VisualElement Root { get; }

        public override PlacementStyle Style => new()
        {
            OverlayColor = Sydenor.UI.Common.Consts.Colors.Design3.Background.OverlayDialog,
            VerticalPadding = 0
        };

        public override void OnEscape()
        {
            Close();
        }
        
        /// <summary>
        /// Moves the offset down by one step and leaves the horizontal offset unchanged.
        /// </summary>
        private void ScrollDown()
        {
            scrollView.scrollOffset = new Vector2(scrollView.scrollOffset.x, scrollView.scrollOffset.y + NavigationScrollStep);
        }
        private void ScrollUp()
        {
            scrollView.scrollOffset = new Vector2(scrollView.scrollOffset.x, scrollView.scrollOffset.y - NavigationScrollStep);
        }
        
        /// <summary>
        /// Unsubscribing here pairs with OnAttachToPanel, so a dialog that is attached again has
        /// one handler per event instead of two.
        /// </summary>
        private void OnDetachFromPanel(DetachFromPanelEvent a)
        {
            InputController.Instance.Down -= ScrollDown;
            InputController.Instance.Up -= ScrollUp;
        }
        
        private void OnAttachToPanel(AttachToPanelEvent a)
        {
            InputController.Instance.Down += ScrollDown;
            InputController.Instance.Up += ScrollUp;
        }
    }
}
