/*
 * Shows the coin balance in a full and a compact variant, keeping both labels equal so that
 * whichever is visible is current. It plays a coin animation when the background gains focus or
 * the pointer enters it. The balance is read once from the coins manager at construction and is
 * then replaced by the amount in each CoinsUpdatedMessage. Clicking the background opens the
 * garage screen.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Coins;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.Backend.Route.Content;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Dashboard.Status
{
    public class StatusBarCoins : StatusBarItem, IHandle<CoinsUpdatedMessage>
    {
        private readonly Label coinsLabel;
        private readonly Label coinsLabelCompact;
        private readonly LottieImage coinAnimation;
        private readonly LottieImage coinAnimationCompact;

        public StatusBarCoins(VisualElement root) : base(root)
        {
            var coinManager = IoC.Get<ICoinsManager>();
            coinsLabel = root.AssertQ("Full").AssertQ<Label>("Label");
            coinsLabelCompact = root.AssertQ("Compact").AssertQ<Label>("Label");
            coinAnimation = root.AssertQ("Full").AssertQ<LottieImage>();
            coinAnimationCompact = root.AssertQ("Compact").AssertQ<LottieImage>();
            VisualElement background = root.AssertQ("Background");
            background.RegisterCallback<FocusEvent>(_ => Animate());
            background.RegisterCallback<PointerEnterEvent>(_ => Animate());
            background.Clicked(() => UI.Common.ScreenSystem.Screens.NavigateTo(new GarageScreenAddress()));
            NavigableElements = new List<VisualElement> { background };
            SetCoins(coinManager.GetBalance());
        }

        private void SetCoins(int coins)
        {
            // The n0 format adds group separators and no decimals under the current culture, so
            // 12345 becomes 12,345 in English.
            coinsLabelCompact.text = coinsLabel.text = coins.ToString("n0");
        }

        private void Animate()
        {
            // Only the animation in the displayed layout is played; whenever the full animation is
            // hidden, the compact one is played.
            if (coinAnimation.GetDisplay())
            {
                coinAnimation.Play();
            }
            else
            {
                coinAnimationCompact.Play();
            }
        }

        void IHandle<CoinsUpdatedMessage>.Handle(CoinsUpdatedMessage message)
        {
            SetCoins(message.NewAmount);
        }
    }
}
