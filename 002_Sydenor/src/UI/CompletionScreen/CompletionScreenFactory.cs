/*
 * Chooses and fills a completion overlay from a view model. Pop-ups with rewards get the full
 * overlay, others get the variant without rewards, and global challenge rewards get their own
 * screen with a logo. Each builder creates the screen and then calls its setters. Because the
 * setters ignore empty input, absent view model fields simply leave parts out.
 */
using System;
using Sydenor.Backend.GlobalChallenge.Model;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using Sydenor.UI.Notification.PopUp;

namespace Sydenor.UI.CompletionScreen
{
    public static class CompletionScreenFactory
    {
        public static CompletionOverlayScreen Create(PopUpViewModel viewModel)
        {
            if (viewModel.HasValidReward())
            {
                return CreateWithRewards(viewModel);
            }

            return CreateWithoutRewards(viewModel);
        }

        private static CompletionOverlayScreen CreateWithRewards(PopUpViewModel viewModel)
        {
            var screen = UIRect.Create<CompletionOverlayScreen>();
            
            screen.SetSubTitle(viewModel.SubTitle);
            screen.SetTitle(viewModel.Title);
            screen.AddCoinsReward(viewModel.Coins);
            screen.AddExperienceReward(viewModel.Experience);
            // A single part icon path takes precedence; the Parts list is shown only when no such
            // path is set.
            if (viewModel.PartIconPath != null)
            {
                screen.AddIconReward(viewModel.PartTitle, viewModel.PartIconPath);
            }
            else if (!viewModel.Parts.IsNullOrEmpty())
            {
                foreach (var part in viewModel.Parts)
                {
                    screen.AddPartReward(part.Title, part.PromoImageUrl, part.Category);
                }
            }
            
            // A remote badge image wins over a local icon path.
            if (viewModel.ImageUrl != null)
            {
                screen.SetBadge(viewModel.ImageUrl);
            }
            else if (viewModel.BadgeIconPath != null)
            {
                screen.SetIconBadge(viewModel.BadgeIconPath);
            }

            var button = viewModel.PrimaryButton;
            if (button != null)
            {
                // The screen closes first, then the result of the button's Action is handed to
                // AsyncCall. With no primary button, the default continue button only closes the
                // screen.
                screen.SetAction(button.Text,
                    () => { button.Action.Invoke().AsyncCall(); });
            }

            return screen;
        }

        private static CompletionOverlayScreen CreateWithoutRewards(PopUpViewModel viewModel)
        {
            var screen = UIRect.Create<CompletionOverlayScreenWithoutRewards>();

            screen.SetSubTitle(viewModel.SubTitle);
            screen.SetTitle(viewModel.Title);
            
            if (viewModel.ImageUrl != null)
            {
                screen.SetBadge(viewModel.ImageUrl);
            }
            else if (viewModel.BadgeIconPath != null)
            {
                screen.SetIconBadge(viewModel.BadgeIconPath);
            }

            var button = viewModel.PrimaryButton;
            if (button != null)
            {
                screen.SetAction(button.Text,
                    () => { button.Action.Invoke().AsyncCall(); });
            }

            return screen;
        }

        public static CompletionOverlayScreen CreateGlobalChallenge(GlobalChallengeRewardViewModel viewModel)
        {
            var screen = UIRect.Create<GlobalChallengeCompletionScreen>();

            screen.SetTitle(viewModel.Title);
            screen.SetSubTitle(viewModel.Message);
            screen.AddCoinsReward(viewModel.Coins);
            screen.AddExperienceReward(viewModel.Experience);
            screen.SetLogoUrl(viewModel.LogoUrl);
            // A null badge URL adds no badge, because SetBadge returns early on empty input.
            screen.SetBadge(viewModel.BadgeUrl);
            foreach (var part in viewModel.Parts)
            {
                // Parts without an icon URL are skipped, so the category placeholder is never used
                // here.
                if (part.PartIconUrl != null)
                    screen.AddPartReward(part.PartTitle, part.PartIconUrl, part.PartCategory);
            }

            return screen;
        }
    }
}
