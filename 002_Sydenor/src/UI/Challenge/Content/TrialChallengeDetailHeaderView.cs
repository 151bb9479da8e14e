using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Translation;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.UI.Challenge.Common;
using Sydenor.UI.Common.Formatting.ApiFormatters;
using Sydenor.UI.Common.Tiles.Widgets;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Challenge.Content
{
    /// <summary>
    /// Welcome challenge header: fixed badge and jersey art in place of the default badge, and
    /// sunbeams once completed.
    /// </summary>
    public class TrialChallengeDetailHeaderView : BaseChallengeDetailHeaderView<TrialChallengeHeaderViewModel>
    {
        private ITrialChallengeManager trialChallengeManager;
        UIImage  rewardImage;
        readonly static Vector2 RewardSize = new Vector2(400, 400);
        protected override void Initialize()
        {
            base.Initialize();

            rewardImage = UIRect.Create<UIImage>(transform);
            rewardImage.name = "rewardImage";
            rewardImage.PreserveAspect = true;
            rewardImage.Sprite = Resources.Load<Sprite>(Tiles.TrialChallengeTileView.TrialChallengeRewardPath);
            // Sibling order: sunbeams at the back, jersey above them, badge in front.
            rewardImage.SetAsFirstSibling();

            badge.Texture = Resources.Load<Texture2D>(Tiles.TrialChallengeTileView.TrialChallengeBadgePath);
            badge.SetAsLastSibling();

            sunbeams.SetAsFirstSibling();
        }
        protected override void Awake()
        {
            base.Awake();
            trialChallengeManager = Caliburn.Micro.IoC.Get<ITrialChallengeManager>();
        }
        protected override void Populate()
        {
            // Unlike the tile's Set, there is no null check here, so the container must hold a
            // challenge.
            var trialChallenge = ContentContainer.Data.Data;
            trialChallenge.UpdateTaskCompletionStatus(trialChallengeManager.LoadCompletedTasks());
            var isChallengeCompleted = trialChallenge.Tasks.All(t => t.IsCompleted);

            SetTitle(I18n.Get("welcomeChallengeTitle"));
            SetTopText(ChallengeTimeHelper.GetTrialChallengeTimeStatusText(ContentContainer.Data.TrialExpiresIn));

            ClearTags();

            if (isChallengeCompleted)
            {
                AddDoneTag();
            }
            else
            {
                AddJoinedTag();
            }
    
            var itemFormatter = new TrialChallengeFormatter(trialChallenge);
            ClearAttributes();
            // The detail page shows the task count where the tile shows progress.
            AddAttribute(itemFormatter.SegmentCount);
            

            ProgressView.Set(trialChallenge.Tasks.Count, trialChallenge.Tasks.Count(task => task.IsCompleted));
            sunbeams.Active = isChallengeCompleted;
            NeedsLayoutChildren = true;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            rewardImage.Size = RewardSize;
            rewardImage.Top = 0;
            // The jersey's right edge meets the badge centre, putting the jersey up and to the
            // left of the badge.
            rewardImage.Right = badge.CenterX;

            // Overrides the vertical centring from the base layout: the badge starts 144 below the
            // jersey's top.
            badge.Top = rewardImage.Top + 144f;

            // Sunbeams shift to a quarter of the badge width from its left edge, toward the
            // jersey; their vertical centre stays where the base layout set it.
            sunbeams.CenterX = badge.Left + (badge.Width * 0.25f);
        }
    }
}
