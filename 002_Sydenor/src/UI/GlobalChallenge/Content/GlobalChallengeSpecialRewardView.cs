/*
 * Promotes a challenge's special reward. The left column holds the reward title and description,
 * then either a join button or, once joined, the stage progress strip, plus a more-info link; the
 * promo image sits on the right. Populate copies the reward, stage and join state from
 * ContentContainer.Data, and LayoutChildren stacks the left column within half of HorizontalSpace,
 * scaling the progress strip and image down to fit. Button actions go through the added control
 * component, and navigation chains the visible buttons in a row.
 */
using System.Collections.Generic;
using System.Linq;
using IEVO.UI.uGUIDirectedNavigation;
using Sydenor.Backend.GlobalChallenge.Content.Container;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.GlobalChallenge.Content.ControlComponents;
using PeldaRia;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.GlobalChallenge.Content
{
    public class GlobalChallengeSpecialRewardView : SingleDataContainerView<GlobalChallengeSpecialRewardContainer>
    {
        /// <summary>
        /// These names are passed as the buttons' names when they are created.
        /// </summary>
        private const string MoreInfoAnalyticName = "more-info-special";
        private const string JoinAnalyticName = "join-from-special";

        // Layout
        private UILabel specialTitleLabel;
        private UILabel specialDescriptionLabel;
        private GlobalChallengeSpecialRewardProgressView progressView;
        private UICachedImageView promoImage;
        private SimpleButton moreInfoBtn;
        private SimpleButton joinChallengeBtn;
        
        // Model
        private bool hasJoined;

        // Control
        private GlobalChallengeButtonsControlComponent controlComponent;

        protected override void Awake()
        {
            base.Awake();

            // The component must exist before Initialize: joinChallengeBtn binds
            // controlComponent.RegisterToChallengeAsync there, and binding a method group on a
            // null instance throws.
            controlComponent = this.AddComponent<GlobalChallengeButtonsControlComponent>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            promoImage = UIRect.Create<UICachedImageView>(transform, nameof(promoImage));
            promoImage.Size = new Vector2(840, 480);
            // The image stays transparent until its picture has loaded.
            promoImage.Color = Colors.Clear;
            promoImage.Loaded += () => promoImage.Color = Colors.White;
            promoImage.PreserveAspect = true;
            specialTitleLabel = LabelFactory.Design3.Create(transform, nameof(specialTitleLabel), LabelStyles.Display60, Colors.Design3.Text.Default);
            specialTitleLabel.Size = new Vector2(800, 120);
            specialDescriptionLabel = LabelFactory.Design3.Create(transform, nameof(specialDescriptionLabel), LabelStyles.Text24, Colors.Design3.Text.Muted);
            specialDescriptionLabel.Size = new Vector2(800, 72);
            
            progressView = UIRect.Create<GlobalChallengeSpecialRewardProgressView>(transform, nameof(progressView));
            
            moreInfoBtn = ButtonFactory.Design3.Create(transform, MoreInfoAnalyticName, ButtonStyles.Tertiary.XLargeHyperlink, 
                I18n.Get("GlobalChallengeDetailMoreInfoButton"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-new-window"));
            moreInfoBtn.SetPreferredSize();
            joinChallengeBtn = ButtonFactory.Design3.Create(transform, JoinAnalyticName, ButtonStyles.Accent.XLarge, 
                I18n.Get("GlobalChallengeDetailJoinChallengeButton"), asyncAction: controlComponent.RegisterToChallengeAsync);

            joinChallengeBtn.SetPreferredSize();
        }

        protected override void Populate()
        {
            base.Populate();

            var vm = ContentContainer.Data;
            // Returns early when there is no data or no PromoReward. Everything set by an earlier
            // Populate is then left as it was.
            if (vm is not { PromoReward: { } })
            {
                return;
            }

            hasJoined = vm.Joined;
            // Joined users see their progress, and others see the join button. hasJoined is kept
            // for LayoutChildren.
            progressView.Active = hasJoined;
            joinChallengeBtn.Active = !hasJoined;
            
            specialTitleLabel.Text = vm.PromoReward.Title;
            specialTitleLabel.TrimHeight();
            specialDescriptionLabel.Text = vm.PromoReward.Description;
            specialDescriptionLabel.TrimHeight();
            
            promoImage.Url = vm.PromoReward.ImageUrl;

            NeedsLayoutChildren = true;
            
            progressView.Set(vm.Stages, vm.UserCompletedStageIndices);

            // The lambda captures this vm, so the link opens the WebUrl from the latest Populate.
            moreInfoBtn.Action = () => controlComponent.OpenMoreInfoUrl(vm.WebUrl);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The text labels take half of HorizontalSpace and are re-trimmed, because their
            // height depends on the new width.
            specialTitleLabel.Width = HorizontalSpace / 2;
            specialTitleLabel.TrimHeight();
            specialDescriptionLabel.Width = HorizontalSpace / 2;
            specialDescriptionLabel.TrimHeight();
            progressView.SetPreferredSize();
            // Scales the strip down to fit half the space, but never up. For example, a 370-wide
            // strip in a HorizontalSpace of 600 gets 300/370 ≈ 0.81.
            progressView.Scale = Mathf.Min(1, HorizontalSpace / 2 / progressView.Width) * Vector3.one;
            promoImage.Scale = Mathf.Min(1, HorizontalSpace / 2 / promoImage.Width) * Vector3.one;

            // The total height counts the progress view and the join button together, even though
            // only one of them is active.
            Height = specialTitleLabel.Height + specialDescriptionLabel.Height + progressView.Height + joinChallengeBtn.Height + 140f;
            
            specialTitleLabel.Left = LeftMargin;
            specialDescriptionLabel.Left = LeftMargin;
            specialDescriptionLabel.Top = specialTitleLabel.Bottom + 18f;
            progressView.Left = LeftMargin;
            progressView.Top = specialDescriptionLabel.Bottom + 32f;
            // The buttons go 32 below the progress strip when joined, or 32 below the description
            // otherwise.
            var buttonContainerTop = hasJoined ? progressView.Bottom : specialDescriptionLabel.Bottom;
            joinChallengeBtn.Left = LeftMargin;
            joinChallengeBtn.Top = buttonContainerTop + 32f;
            moreInfoBtn.Top = buttonContainerTop + 32f;
            // When joined, only more-info is shown and it aligns left. When not joined, more-info
            // sits 24 to the right of join if both fit in half the space, or wraps 24 below join
            // if they don't.
            if (hasJoined)
            {
                moreInfoBtn.Left = LeftMargin;
            }
            else if (HorizontalSpace / 2 < moreInfoBtn.Width + 24f + joinChallengeBtn.Width)
            {
                moreInfoBtn.Top = joinChallengeBtn.Bottom + 24f;
                moreInfoBtn.Left = LeftMargin;
            }
            else
            {
                moreInfoBtn.Left = joinChallengeBtn.Right + 24f;
            }  
            // The promo image is right-aligned to the content edge and vertically centred in the
            // view.
            promoImage.Right = LeftMargin + HorizontalSpace;
            promoImage.CenterY = Height / 2;
        }
        
        #region UI Navigation

        public override void Navigation(UINavigation navigation, Node.NavBox surroundings)
        {
            base.Navigation(navigation, surroundings);

            // The first node's Left leads out to the surroundings, and later nodes move left by
            // current direction. Every node leads up and down to the surroundings.
            var nodes = GetNodes(navigation);
            for (var i = 0; i < nodes.Count; i++)
            {
                if (i == 0)
                {
                    nodes[i].Left(surroundings.Left);
                }
                else
                {
                    nodes[i].Left(DirectedNavigationType.Value.ByCurrentDirection);
                }

                nodes[i].Up(surroundings.Top);
                nodes[i].Down(surroundings.Bottom);
                nodes[i].Right(DirectedNavigationType.Value.ByCurrentDirection);
            }
        }

        /// <summary>
        /// Always offers nodes, because the more-info button is always listed.
        /// </summary>
        public override bool HasNodes() => true;

        public override Node.NavBox GetBorderNodes(UINavigation navigation)
        {
            var box = base.GetBorderNodes(navigation);
            // The border node is the join button when it is active, otherwise the more-info
            // button. The list is never empty.
            return new Node.NavBox(GetNodes(navigation).FirstOrDefault(), box);
        }
        
        private List<Node> GetNodes(UINavigation navigation)
        {
            // Each call registers the buttons with navigation again and returns them in order:
            // join first when active, then more-info.
            var nodes = new List<Node>();
            if (joinChallengeBtn.Active)
            {
                nodes.Add(navigation.Add(joinChallengeBtn.ButtonComponent));
            }
            nodes.Add(navigation.Add(moreInfoBtn.ButtonComponent));
            return nodes;
        }
        #endregion
    }
}
