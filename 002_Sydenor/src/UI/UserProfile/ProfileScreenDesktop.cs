/*
 * Desktop profile screen that adds a focus-navigation graph over the base screen's buttons. The
 * graph is rebuilt from scratch on every state change: at Start, when the loading indicator or
 * error view appears or goes away, when statistics data changes, and when the trophies view asks
 * for it. While loading, only the cancel button is reachable. On error, only back and retry are
 * reachable. Otherwise every content button is linked. Selecting the career details node scrolls
 * the content back to the top.
 */
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.UserProfile
{
	public class ProfileScreenDesktop : ProfileScreenBase
	{
		private UINavigation navigation;
		/// <summary>
		/// Stays null until the full-content branch of UpdateNavigation has run, so focus changes
		/// before then are ignored.
		/// </summary>
		private Node careerDetail;

		protected override void Initialize()
		{
			base.Initialize();

			navigation = AddComponent<UINavigation>();
			navigation.FocusChanged = NavigationFocusChanged;

			trophiesView.NeedsNavigationUpdate += () => UpdateNavigation();
		}

		private void NavigationFocusChanged()
		{
			if (careerDetail == null)
			{
				return;
			}
			if (navigation.Selected == careerDetail)
			{
				ContentScrollView.ScrollToTop();
			}
		}

		protected override void Start()
		{
			base.Start();
			UpdateNavigation();
		}

		public override void ShowLoadingIndicator(string message = null, System.Action cancelAction = null)
		{
			base.ShowLoadingIndicator(message, cancelAction);
			UpdateNavigation();
		}

		public override void HideLoadingIndicator()
		{
			base.HideLoadingIndicator();
			UpdateNavigation();
		}

		protected override void ShowErrorView()
		{
			base.ShowErrorView();
			UpdateNavigation();
		}

		protected override void HideErrorView()
		{
			base.HideErrorView();
			UpdateNavigation();
		}

		protected override void OnUserStatisticsDataChanged()
		{
			base.OnUserStatisticsDataChanged();
			UpdateNavigation();
		}

		private void UpdateNavigation()
		{
			// Every call rebuilds the graph, so old nodes go first. Otherwise they could still
			// point at the error view's button after HideErrorView destroys it.
			navigation.Clear();
			navigation.Deselect();

			// Loading is checked before error, matching UpdateContentVisibility, which hides the
			// back button while the loading indicator is shown.
			if (loadingIndicatorView != null)
			{
				var cancelButtonNode = navigation.Add(loadingIndicatorView.GetCancelButton().ButtonComponent);
				navigation.Default = cancelButtonNode;
			}
			else if (ErrorView != null)
			{
				var backButtonNode = navigation.Add(BackButton.ButtonComponent);
				var retryButtonNode = navigation.Add(ErrorView.GetButton().ButtonComponent);

				backButtonNode.Down(retryButtonNode).Right(retryButtonNode);
				retryButtonNode.Up(backButtonNode).Left(backButtonNode);

				navigation.Default = retryButtonNode;
			}
			else
			{
				var backButton = navigation.Add(BackButton.ButtonComponent);
				topBar.SetNavigation(navigation, backButton);

				var myActivities = MyActivitiesButton != null ? navigation.Add(MyActivitiesButton.ButtonComponent) : null;
				var appearanceCustomization = navigation.Add(AvatarView.AvatarCustomizationButton.ButtonComponent);
				careerDetail = navigation.Add(CareerView.DetailsButton.ButtonComponent);
				var achievementsShowAll = navigation.Add(AchievementsView.ShowAllButton.ButtonComponent);
				// An inactive show-more button adds a null component. The ?? and ?. chains below
				// then fall through to the next node that is present.
				var trophyShowMore = navigation.Add(trophiesView.ShowMoreButton.Active? trophiesView.ShowMoreButton.ButtonComponent: null);
				var settingsBorders = SettingsView.GetBorderNodes(navigation);
				var statistiscsBorders = StatisticsView.GetBorderNodes(navigation);
				
				// The up target falls back to the nearest node above it. For example, with no
				// statistics border and no show-more button, it links to achievements show-all.
				SettingsView.SetupNavigation(navigation, statistiscsBorders.Bottom ?? trophyShowMore ?? achievementsShowAll ?? careerDetail, null, appearanceCustomization);
				StatisticsView.SetupNavigation(navigation, trophyShowMore ?? achievementsShowAll, settingsBorders.Top, appearanceCustomization);

				backButton.Down(appearanceCustomization).Right(myActivities ?? careerDetail);

				myActivities?.Down(careerDetail).Left(backButton);
				
				appearanceCustomization.Up(backButton).Right(careerDetail);
				
				careerDetail.Up(myActivities).Left(backButton).Down(achievementsShowAll ?? trophyShowMore ?? statistiscsBorders.Top ?? settingsBorders.Top);
				
				achievementsShowAll?.Up(careerDetail)?.Left(appearanceCustomization)?.Down(trophyShowMore ?? statistiscsBorders.Top ?? settingsBorders.Top);
				
				trophyShowMore?.Up(achievementsShowAll ?? careerDetail)?.Left(appearanceCustomization)?.Down(statistiscsBorders.Top ?? settingsBorders.Top);

				navigation.Default = backButton;
			}
			
			// Runs only after all links are set, so the topology sees the finished graph.
			navigation.UpdateTopology();
		}
	}
}
