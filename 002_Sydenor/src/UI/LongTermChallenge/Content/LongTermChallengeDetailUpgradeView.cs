/*
 * Shows a banner offering the yearly plan. It has a background, a rewards area, an info label and
 * an upgrade button. Awake adds the LongTermChallengeUpgradeControlComponent, and Initialize binds
 * its Upgrade method as the button's action. Populate passes the challenge to SetRewards, which
 * sums the yearly-plan rewards of completed stages and shows them only when at least one stage is
 * completed. LayoutChildren then centres a 960-wide group of rewards plus text inside a capped
 * background.
 */
using System.Linq;
using Sydenor.Backend.LongTermChallenge.Content.Container;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.CompletionScreen;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.LongTermChallenge.Content
{
	public class LongTermChallengeDetailUpgradeView : SingleDataContainerView<LongTermChallengeUpgradeContainer>
	{
		private const string BackgroundPath = "Images/Design3/LongTermChallenge/upgrade-background";

		private const string RewardsPlaceholderPath = "Images/Design3/LongTermChallenge/upgrade-diamond";

		private const string RewardsBackgroundPath = "Images/Design3/LongTermChallenge/upgrade-stars";

		private const int InfoLabelMaxWidth = 640;

		private static readonly Vector2 BackgroundInsets = new Vector2(32f, 24f);

		private static readonly Vector2 RewardsSize = new Vector2(320f, 200f);

		private UIImage background;

		private UIImage rewardsBackground;

		private RewardsView rewardsView;

		private UILabel infoLabel;

		private SimpleButton upgradeButton;

		private LongTermChallengeUpgradeControlComponent controlComponent;

		public override bool HasNodes()
		{
			// Navigation has a node only while the upgrade button is active.
			return upgradeButton.Active;
		}

		protected override void Awake()
		{
			base.Awake();
			controlComponent = gameObject.AddComponent<LongTermChallengeUpgradeControlComponent>();
		}

		protected override void Initialize()
		{
			base.Initialize();
			background = UIRect.Create<UIImage>(base.transform);
			background.name = "background";
			background.Sprite = Resources.Load<Sprite>("Images/Design3/LongTermChallenge/upgrade-background");
			rewardsBackground = UIRect.Create<UIImage>(background.transform);
			rewardsBackground.name = "rewardsBackground";
			rewardsBackground.Sprite = Resources.Load<Sprite>("Images/Design3/LongTermChallenge/upgrade-diamond");
			rewardsView = UIRect.Create<RewardsView>(background.transform);
			rewardsView.name = "rewardsView";
			// The rewards stay hidden until SetRewards finds a completed stage. Until then only
			// the diamond placeholder image shows.
			rewardsView.Hidden = true;
			infoLabel = LabelFactory.Design3.Create(background.transform, "infoLabel", LabelStyles.Text24ExtraBold, Colors.Design3.Text.Accent, Sydenor.Backend.Translation.I18n.Get("LongTermChallengeUpgradeInfo"));
			upgradeButton = ButtonFactory.Design3.Create(background.transform, "upgradeButton", ButtonStyles.Accent.Large, Sydenor.Backend.Translation.I18n.Get("LongTermChallengeUpgradeButton"), null, true, controlComponent.Upgrade);
		}

		protected override void Populate()
		{
			base.Populate();
			SetRewards(base.ContentContainer.Data.Data);
			this.NeedsNavigationUpdate?.Invoke();
		}

		public void SetRewards(LongTermChallengeData challenge)
		{
			// Counts completed user stages, then sums coins, experience and avatar part image URLs
			// of the yearly-plan rewards. For example, two completed stages worth 100 and 50 coins
			// give 150 coins. With no completed stage it returns early and leaves the rewards
			// hidden.
			int completedStageCount = challenge.UserData.Stages.Count((LongTermChallengeUserStageData s) => s.HasCompleted);
			bool hasCompletedStages = completedStageCount > 0;
			rewardsView.Hidden = !hasCompletedStages;
			if (!hasCompletedStages)
			{
				return;
			}
			// The placeholder image is swapped for the stars background behind the summed rewards.
			rewardsBackground.Sprite = Resources.Load<Sprite>("Images/Design3/LongTermChallenge/upgrade-stars");
			int coins = 0;
			int experience = 0;
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			// Assumes stages are completed in order: the first completedStageCount stages are summed, whichever
			// stage is actually completed. completedStageCount must not exceed challenge.Stages.Count.
			for (int i = 0; i < completedStageCount; i++)
			{
				LongTermChallengeStageRewardData yearlyPlanRewards = challenge.Stages[i].YearlyPlanRewards;
				coins += yearlyPlanRewards.Coins;
				experience += yearlyPlanRewards.Experience;
				yearlyPlanRewards.Parts.ForEach(delegate(LongTermChallengeStageRewardAvatarPartData p)
				{
					list.Add(p.ImageUrl);
				});
			}
			rewardsView.SetRewards(coins, experience, list.ToArray());
			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			Height = 248f;
			// Width of the rewards plus text group, centred horizontally in the background.
			float x = 960f;
			// Capped at 1704 and inset by 32 on each side. For example, a 1920-wide view gives a
			// 1640-wide background, so the rewards start at (1640 − 960) / 2 = 340 and the info
			// label at 340 + 320 + 40 = 700.
			background.Width = Mathf.Min(Width, 1704f) - 2f * BackgroundInsets.x;
			background.Height = Height - 2f * BackgroundInsets.y;
			background.Center = Size / 2f;
			rewardsBackground.Size = RewardsSize;
			rewardsBackground.CenterY = background.Height / 2f;
			rewardsBackground.Left = (background.Width - x) / 2f;
			rewardsView.Size = RewardsSize;
			rewardsView.CenterY = background.Height / 2f;
			rewardsView.Left = (background.Width - x) / 2f;
			rewardsView.NeedsLayoutChildren = true;
			infoLabel.TrimSize(InfoLabelMaxWidth);
			upgradeButton.SetPreferredSize();
			// Centres the label, a 16 gap and the button vertically in the 200-high background
			// (248 − 2·24).
			float infoTop = (background.Height - infoLabel.Height - upgradeButton.Height - 16f) / 2f;
			infoLabel.Top = infoTop;
			infoLabel.Left = rewardsBackground.Right + 40f;
			upgradeButton.Top = infoLabel.Bottom + 16f;
			upgradeButton.Left = infoLabel.Left;
		}

		public override void Navigation(UINavigation navigation, NavBox surroundings)
		{
			// The upgrade button is the banner's only navigation node.
			navigation.Add(upgradeButton.GetComponent<Selectable>()).Up().Left()
				.Down()
				.Right();
		}
	}
}
