/*
 * Header of the quest log detail page. It shows a title, a count of completed versus total quests
 * and, when the view model supplies one, a main reward avatar part with image and name. Under the
 * name it shows a preview button, a claim button or a "collected" label. Populate reads the quests
 * and the reward tuple from the container's view model and decides which of these controls are
 * active. LayoutChildren right-aligns them against the image. A claim finds the scene's
 * QuestLogControlComponent, awaits the claim, starts clearing the avatar cache, then shows a
 * reward dialog whose callback publishes a claim message.
 */
using System;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Dialog.GoalReward;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.UserProfile.AvatarSetup;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Goal.Model;
using Sydenor.Backend.QuestLog.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.Backend.WeeklyGoal.Model;
using ArApp.Bff.Model.Response;
using Sydenor.UI.UserProfile;
using Object = UnityEngine.Object;


namespace Sydenor.UI.Quest.Content
{
    public class QuestLogHeaderView : ProgressDetailHeaderView<DetailPageHeaderContainer<QuestLogViewModel>>
    {
        private UICachedRawImageView rewardImage;
        private UILabel rewardTitleLabel;
        private UILabel rewardNameLabel;
        private SimpleButton previewButton;
        private SimpleButton claimButton;
        private UILabel rewardClaimedLabel;
        private GoalRewardView rewardOverlayView;
        /// <summary>
        /// Set only when Populate receives a non-null part, so a later Populate without a part
        /// keeps the previous value. Read by the preview button and by the claim flow.
        /// </summary>
        private Sydenor.Backend.Avatar.Model.AvatarPartItem rewardPart;
        /// <summary>
        /// Refreshed on every Populate; a claim is refused while it is null or empty.
        /// </summary>
        private string mainRewardQuestId;
        
        /// <summary>
        /// Caps the main box at 60% of the horizontal space, leaving the right side for the reward
        /// column.
        /// </summary>
        protected override float MainBoxWidth => Mathf.Min(base.MainBoxWidth, HorizontalSpace * 0.6f);
        protected override float MinHeight => 256;
        protected override float BottomMargin => 40;

        protected override void Initialize()
        {
            base.Initialize();
            
            rewardTitleLabel = LabelFactory.Design3.Create(transform, "rewardTitleLabel",
                LabelStyles.Text20, Colors.Design3.Text.Muted, I18n.Get("questLogMainRewardTitle"));
            rewardTitleLabel.Alignment = TextAnchor.MiddleRight;
            
            rewardNameLabel = LabelFactory.Design3.Create(transform, "rewardNameLabel",
                LabelStyles.Text24ExtraBold, Colors.Design3.Text.Default);
            rewardNameLabel.Alignment = TextAnchor.MiddleRight;
            
            rewardImage = UIRect.Create<UICachedRawImageView>(transform);
            rewardImage.Size = new Vector2(160, 160);

            // The lambda reads rewardPart when clicked, so it previews the part from the latest
            // Populate.
            previewButton = ButtonFactory.Design3.Create(transform, "previewButton",
                ButtonStyles.TextLinkButton, I18n.Get("questLogPreviewItemButton").ToUpper(),
                onClick: () => ((AvatarPreviewScreen)Screens.Push(new AvatarPreviewScreenAddress()))
                    .Controller.LoadWithPreviewParts(new() { rewardPart }));
            
            claimButton = ButtonFactory.Design3.Create(transform, "claimButton",
                ButtonStyles.Accent.Large, I18n.Get("questLogCollectRewardButton"),
                onClick: ClaimMainReward);
            // Stays hidden until Populate decides whether the reward is claimable.
            claimButton.Active = false;

            rewardClaimedLabel = LabelFactory.Design3.Create(transform, "rewardClaimedLabel",
                LabelStyles.Text24Bold, Colors.Design3.Text.Subtle, I18n.Get("questLogRewardCollected"));
            rewardClaimedLabel.Alignment = TextAnchor.MiddleRight;
            
            titleLabel.EnableAutoSizing = true;
            // The title font shrinks from 96 down to at most 72 to fit.
            titleLabel.FontSizeMin = 72f;
            titleLabel.FontSizeMax = 96f;
        }
        
        /// <summary>
        /// Showing turns on all three bottom controls; Populate then sets each of them
        /// individually.
        /// </summary>
        private void ShowReward(bool show)
        {
            rewardTitleLabel.Active = show;
            rewardNameLabel.Active = show;
            rewardImage.Active = show;
            
            previewButton.Active = show;
            claimButton.Active = show;
            rewardClaimedLabel.Active = show;
        }

        /// <summary>
        /// The click handler does not wait for this async void method. When GetControlComponent
        /// returns null it has already shown the error toast, so no second toast is needed.
        /// </summary>
        private async void ClaimMainReward()
        {
            var controlComponent = GetControlComponent();

            if (controlComponent == null)
            {
                return;
            }

            var result = await controlComponent.ClaimGoal(mainRewardQuestId);
            
            // Started whether or not the claim succeeded, and not awaited here.
            controlComponent.ClearAvatarCache().AsyncCall();
            
            if (result)
            {
                // The dialog shows the part's icon and title and calls RewardClaimCallback.
                GoalRewardViewFactory.ShowGarageItemReward(rewardPart.IconUrl, rewardPart.Title, 
                    RewardClaimCallback);
            }
            else
            {
                new Toast(I18n.Get("questLogFailedToClaimReward"), ToastStyle.Error).Show();
            }
        }
       
        private void RewardClaimCallback()
        {
            // Looks the component up again instead of keeping a reference, so the same checks and
            // error toast apply.
            var controlComponent = GetControlComponent();

            if (controlComponent == null)
            {
                return;
            }
            
            controlComponent.PublishClaimMessage();
        }

        private Sydenor.UI.Quest.Content.ControlComponents.QuestLogControlComponent GetControlComponent()
        {
            // Scene-wide lookup of an active component of this type; it returns null when there is
            // none.
            var controlComponent = Object.FindObjectOfType<Sydenor.UI.Quest.Content.ControlComponents.QuestLogControlComponent>();
        
            // Also fails before Populate has supplied a reward part and quest id. Every failure
            // shows the same toast as a failed claim.
            if (controlComponent == null || rewardPart == null || string.IsNullOrEmpty(mainRewardQuestId))
            {
                new Toast(I18n.Get("questLogFailedToClaimReward"), ToastStyle.Error).Show();
                return null;
            }

            return controlComponent;            
        }

        protected override void Populate()
        {
            var quests = ContentContainer.Data.Data;
            
            SetTitle(I18n.Get("questLogTileTitle"));

            if (!quests.IsNullOrEmpty())
            {
                // A quest counts as completed when UnlockedAt is later than DateTime.MinValue;
                // with 5 quests of which 2 are unlocked, the progress view gets Set(5, 2). With an
                // empty list the progress view keeps its earlier values.
                var completedQuests = quests.Count(q => q.UnlockedAt > DateTime.MinValue);
                var questsCount = quests.Count;
                ProgressView.Set(questsCount, completedQuests);
            }
                
            var (part, isPreview) = ContentContainer.Data.Reward;

            if (part == null)
            {
                ShowReward(false);
            }
            else
            {
                rewardPart = part;
                ShowReward(true);
                rewardImage.Url = part.IconUrl;
                rewardNameLabel.Text = part.Title;
                        
                var isClaimable = ContentContainer.Data.RewardClaimable;
                // Claimable and not preview shows the claim button. Not claimable and not preview
                // shows the preview button. Preview shows only the collected label. The two
                // buttons are never active together.
                claimButton.Active = isClaimable && !isPreview;
                previewButton.Active = !isClaimable && !isPreview;
                rewardClaimedLabel.Active = isPreview;
            }
            
            // Assigned even when there is no reward part.
            mainRewardQuestId = ContentContainer.Data.MainRewardQuestId;
            
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            rewardImage.CenterY = MainBoxBottomRightCorner.y * 0.5f;
            // The image's right edge mirrors the left margin.
            rewardImage.Right = Width - LeftMargin;

            // Example: Width 1000 with a 160-wide image gives 500 - 40 - 160 - 24 = 276 as the
            // maximum label width.
            var maxWitdh = Width * 0.5f - 40 - rewardImage.Width - 24;
            rewardTitleLabel.TrimSize(maxWitdh);
            rewardNameLabel.TrimSize(maxWitdh);
            rewardClaimedLabel.TrimSize(maxWitdh);
            
            previewButton.SetPreferredSize();
            claimButton.SetPreferredSize();

            // Title, name and the third-row control plus the 8 and 24 gaps (32). The preview
            // button's height stands in for whichever control occupies the shared third row.
            var contentHeight = rewardTitleLabel.Height + rewardNameLabel.Height + previewButton.Height + 32;
            
            // Centres the stack in the main box height; with a corner y of 256 and contentHeight
            // 136, top is 60.
            var top = (MainBoxBottomRightCorner.y - contentHeight) / 2;
            var right = rewardImage.Left - 24; 
            
            rewardTitleLabel.Top = top;
            rewardTitleLabel.Right = right;
            
            rewardNameLabel.Top = rewardTitleLabel.Bottom + 8;
            rewardNameLabel.Right = right;
            
            previewButton.Top = rewardNameLabel.Bottom + 24; 
            previewButton.Right = right; 
            
            // The claim button, the preview button and the collected label share one slot;
            // Populate leaves at most one of them active.
            claimButton.Top = rewardNameLabel.Bottom + 24;
            claimButton.Right = right;
            
            rewardClaimedLabel.Top = rewardNameLabel.Bottom + 24;
            rewardClaimedLabel.Right = right;
        }
        
        public override bool HasNodes() => previewButton.Active || claimButton.Active;

        public override void Navigation(UINavigation navigation, Node.NavBox surroundings)
        {
            base.Navigation(navigation, surroundings);

            if (!previewButton.Active && !claimButton.Active)
            {   
                return;
            }

            // Prefers the preview button, though Populate never activates both.
            var button = previewButton.Active ? previewButton.ButtonComponent : claimButton.ButtonComponent; 
            var node = navigation.Add(button);

            // The single node links in all four directions straight to the surrounding nodes.
            node.Left(surroundings.Left);
            node.Up(surroundings.Top);
            node.Down(surroundings.Bottom);
            node.Right(surroundings.Right);
        }
        
        public override Node.NavBox GetBorderNodes(UINavigation navigation)
        {
            var box = base.GetBorderNodes(navigation);

            if (!previewButton.Active && !claimButton.Active)
            {   
                return box;
            }

            var button = previewButton.Active ? previewButton.ButtonComponent : claimButton.ButtonComponent; 
            var node = navigation.Add(button);
            
            // The one button node is the whole border box.
            return new Node.NavBox(node);
        }
    }
}
