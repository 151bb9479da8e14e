using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.UserProfile.Career;
using Sydenor.UI.UserProfile.Info;
using Sydenor.UI.UserProfile.Settings;
using Sydenor.UI.Workout.Common;
using PeldaRia.Analytics;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.Utils.Threading;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
	using System = global::System;

	public class ProfileScreenBase : BaseWorkoutScreen, IAddressableScreen, IScaling<DashboardScaling>
	{
		private const int LeftColumnReferenceWidth = 544;
		private const int RightColumnReferenceWidth = 976;
		
		private const string MyActivitiesButtonIconPath = "Images/Workouts/Icons/icon-launch";
		
		private Backend.AnalyticsNew.Common.IViewAnalyticDataFactory viewAnalyticDataFactory;
		
		private IAddressableViewAnalyticsData analyticsData;
		
		private UILabel titleLabel;
		private Info.ExperienceInfoView experienceInfoView;

		private ProfileScreenController controller;
		
		protected UIScrollView ContentScrollView;
		protected Workout.Common.UIIconButton BackButton;
		protected SimpleButton MyActivitiesButton;
		protected UserProfile.Career.AvatarView AvatarView;
		protected Career.CareerView CareerView;
		protected Achievement.AchievementsView AchievementsView;
		protected TrophiesView trophiesView;
		protected Settings.SettingsView SettingsView;
		protected PersonalRecords.PersonalRecordsView PersonalRecordsView;
		protected Statistics.StatisticsView StatisticsView;
		protected ErrorView ErrorView;

		private bool forceScrollToStatistics;

		Vector2Int? IScaling.MinimumReferenceResolution => new Vector2Int(1500, 800);

		public override string DisplayName => I18n.Other.Get("profileTitle").ToUpper();

		public TrophiesView Trophies => trophiesView;

		protected override void Awake()
		{
			base.Awake();
			controller = AddComponent<ProfileScreenController>();
			viewAnalyticDataFactory = Caliburn.Micro.IoC.Get<Backend.AnalyticsNew.Common.IViewAnalyticDataFactory>();
		}

		protected override void Initialize()
		{
			base.Initialize();
			CloseOnEscape = true;

			BackButton = ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(BackButtonPath));
			BackButton.name = "BackButton";
			BackButton.OnClick.AddListener(Close);

			titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Display72, Colors.Design3.Text.Default);
            titleLabel.EnableWordWrapping = false;
            titleLabel.OverflowMode = TMPro.TextOverflowModes.Ellipsis;

			AvatarView = UIRect.Create<UserProfile.Career.AvatarView>(transform);
			AvatarView.AvatarCustomizationButtonClicked = controller.ShowAppearanceSettings;

			ContentScrollView = ScrollViewFactory.Create(transform);
			ContentScrollView.name = "ContentScrollView";
			ContentScrollView.Horizontal = false;
			Destroy(ContentScrollView.VerticalScrollBar.gameObject);

#if !UNITY_IOS
			if (AppConfig.CanUseExternalBrowser)
			{
				MyActivitiesButton = ButtonFactory.Design3.Create(
					ContentScrollView.Content.transform,
					"MyActivitiesButton",
					ButtonStyles.Tertiary.XLargeHyperlink,
					I18n.Other.Get("profileMyActivities"),
					Resources.Load<Sprite>(MyActivitiesButtonIconPath),
					true,
					OnMyActivitiesButtonClicked);
				MyActivitiesButton.GetAnalytics().Init("Profile_MyActivitiesButton", "ProfileScreen_MyActivitiesButton");
			}
#endif

			experienceInfoView = UIRect.Create<UserProfile.Info.ExperienceInfoView>(ContentScrollView.Content.transform);
			experienceInfoView.SetTitle(I18n.Other.Get("lifetimeExperience"));

			CareerView = UIRect.Create<UserProfile.Career.CareerView>(ContentScrollView.Content.transform);
			CareerView.CareerDetailAction = controller.ShowCareerDetail;

			AchievementsView = UIRect.Create<Achievement.AchievementsView>(ContentScrollView.Content.transform);
			AchievementsView.ShowAllButton.Action += controller.ShowAchievementsDetail;

			trophiesView = UIRect.Create<UserProfile.TrophiesView>(ContentScrollView.Content.transform);
			trophiesView.ShowMoreButton.Action += controller.ShowTrophiesDetail;
			trophiesView.NeedsLayoutChange += () => NeedsLayoutChildren = true;
			
			SettingsView = UIRect.Create<UserProfile.Settings.SettingsView>(ContentScrollView.Content.transform);

			PersonalRecordsView = UIRect.Create<PersonalRecords.PersonalRecordsView>(ContentScrollView.Content.transform, "PersonalRecordsView");
			PersonalRecordsView.NeedsLayoutChildrenInParent = () => NeedsLayoutChildren = true;

			StatisticsView = UIRect.Create<Statistics.StatisticsView>(ContentScrollView.Content.transform, "StatisticsView");
			StatisticsView.DataChanged = OnUserStatisticsDataChanged;
		}

		public void SetScrollToStats(bool scrollToStatistiscs)
		{
			forceScrollToStatistics = scrollToStatistiscs;
		}

		protected virtual void OnUserStatisticsDataChanged()
		{
			LayoutChildren();

			if (forceScrollToStatistics)
			{
				ContentScrollView.EnsureVisibleVerticalMargins = new Vector2(0, this is ProfileScreenDesktop ? -220 : -500);
				ContentScrollView.EnsureVisible(StatisticsView);
				forceScrollToStatistics = false;
			}
		}
		
		public void SetUserName(string userName)
		{
			titleLabel.Text = userName;
			NeedsLayoutChildren = true;
		}

		public void SetExperience(int experience)
		{
			experienceInfoView.SetExperience(experience);
		}

		public void SetCareer(CareerInfoData careerInfo, CareerLevelData currentLevel, CareerLevelData nextLevel)
		{
			if (careerInfo == null || currentLevel == null)
			{
				ShowErrorView();
				return;
			}

			HideErrorView();

			SetExperience(careerInfo.ExperienceOverall);
			CareerView.SetCurrentMainLevelImage(currentLevel.BadgeData.Url);
			CareerView.SetCurrentMainLevelExperience(currentLevel.Experience);

			if (nextLevel != null)
			{
				var xpToNextLevel = nextLevel.Experience - careerInfo.ExperienceOverall;
				if (xpToNextLevel != 0)
				{
					CareerView.SetExperienceToNextLevel(xpToNextLevel);
				}

				var progress = 1f - xpToNextLevel / (float) (nextLevel.Experience - currentLevel.Experience);
				CareerView.SetCareerProgress(progress);
				CareerView.SetNextMainLevelImage(nextLevel.BadgeData.Url);
				CareerView.SetNextMainLevelExperience(nextLevel.Experience);
				CareerView.SetLastMainLevelMode(false);
			}
			else
			{
				CareerView.SetLastMainLevelMode(true);
			}
		}

		public async Task SetAvatar(UserAvatarSetup setup)
		{
			await AvatarView.SetupModel(setup);
		}

		public void SetError()
		{
			ShowErrorView();
		}

		public override void ShowLoadingIndicator(string message = null, System.Action cancelAction = null)
		{
			base.ShowLoadingIndicator(message, cancelAction);
			UpdateContentVisibility();
		}

		public override void HideLoadingIndicator()
		{
			base.HideLoadingIndicator();
			UpdateContentVisibility();
		}

		protected async void OnMyActivitiesButtonClicked()
		{
			var wasInteractible = MyActivitiesButton.Interactable;
			MyActivitiesButton.Interactable = false;
			ShowActivityIndicator();

			await controller.RedirectToMyActivities();
			
			if (IsDestroyed())
			{
				return;
			}

			MyActivitiesButton.Interactable = wasInteractible;
			HideActivityIndicator();
		}

		protected virtual void ShowErrorView()
		{
			if (ErrorView != null)
			{
				return;
			}

			ErrorView = UIRect.Create<ErrorView>(transform);
			ErrorView.SetButtonAction(() =>
			{
				HideErrorView();
				controller.RetryLoad();
			});
			ErrorView.TrimSize();
			UpdateContentVisibility();
			NeedsLayoutChildren = true;
		}

		protected virtual void HideErrorView()
		{
			if (ErrorView != null)
			{
				Destroy(ErrorView.gameObject);
				ErrorView = null;
			}

			UpdateContentVisibility();
			NeedsLayoutChildren = true;
		}

		private void UpdateContentVisibility()
		{
			var isLoadingIndicatorShown = loadingIndicatorView != null;
			
			BackButton.Hidden = isLoadingIndicatorShown;
			titleLabel.Hidden = isLoadingIndicatorShown;
			var isContentHidden = isLoadingIndicatorShown || ErrorView != null;
			AvatarView.Hidden = isContentHidden;
			ContentScrollView.Hidden = isContentHidden;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			
			var topBarBottom = 0f;
			if (topBar != null)
			{
				topBarBottom = topBar.Bottom;
			}

			var leftColumnReferenceWidth = FromReferenceWidth(LeftColumnReferenceWidth);
			var rightColumnReferenceWidth = FromReferenceWidth(RightColumnReferenceWidth);

			var contentHeight = 0f;

			void CheckContentHeight(UIRect rect)
			{
				if (rect != null && !rect.Hidden)
				{
					contentHeight = Mathf.Max(rect.Bottom, contentHeight);
				}

			}
			
			void LayoutAvatarView(float top)
			{
				AvatarView.Width = leftColumnReferenceWidth;
				AvatarView.Height = AvatarView.Width / UserProfile.Career.AvatarView.ReferenceAspectRatio;
				AvatarView.Left = 160;
				AvatarView.Top = top + 160 + 48;
			}

			AvatarView.Parent = transform;

			LayoutAvatarView(topBarBottom);
			
			var isSinglePane = Height < AvatarView.Bottom + 24;
			ContentScrollView.Height = Height - topBarBottom;
			ContentScrollView.Top = topBarBottom;
			
			if (isSinglePane)
			{
				ContentScrollView.Width = Width;
				ContentScrollView.Left = 0;
				
				BackButton.Parent = ContentScrollView.Content.transform;
				titleLabel.Parent = ContentScrollView.Content.transform;
				AvatarView.Parent = ContentScrollView.Content.transform;
				
				topBarBottom = 0;
			}
			else
			{
				ContentScrollView.Width = rightColumnReferenceWidth + 160;
				ContentScrollView.Right = Width;
				
				BackButton.Parent = transform;
				titleLabel.Parent = transform;
				AvatarView.Parent = transform;
			}

			var contentLeft = ContentScrollView.Width - rightColumnReferenceWidth - 160;

			var headerPosY = topBarBottom + 48 + 72;

			BackButton.CenterX = 80;
			BackButton.CenterY = headerPosY;
			
			titleLabel.TrimSize();
			titleLabel.Width = leftColumnReferenceWidth;
			titleLabel.Left = 160;
			titleLabel.CenterY = headerPosY;

			LayoutAvatarView(topBarBottom);
			
			if (isSinglePane)
			{
				CheckContentHeight(AvatarView);
			}

			if (MyActivitiesButton != null)
			{
				MyActivitiesButton.Right = ContentScrollView.Width - 160;
				MyActivitiesButton.CenterY = headerPosY - topBarBottom;
				CheckContentHeight(MyActivitiesButton);
			}

			experienceInfoView.Top = AvatarView.Top - topBarBottom;
			experienceInfoView.Left = contentLeft;
			CheckContentHeight(experienceInfoView);

			CareerView.Width = rightColumnReferenceWidth;
			CareerView.Left = contentLeft;
			CareerView.Top = experienceInfoView.Bottom + 48;
			CheckContentHeight(CareerView);
			
			AchievementsView.SetPreferredSize();
			AchievementsView.Width = rightColumnReferenceWidth;
			AchievementsView.Left = contentLeft;
			AchievementsView.Top = CareerView.Bottom + 48;
			CheckContentHeight(AchievementsView);

			trophiesView.Width = rightColumnReferenceWidth;
			trophiesView.SetPreferredHeight();
			trophiesView.Left = contentLeft;
			trophiesView.Top = AchievementsView.Bottom + 48;
			CheckContentHeight(trophiesView);
			
			StatisticsView.SetPreferredHeight();
			StatisticsView.Width = rightColumnReferenceWidth;
			StatisticsView.Left = contentLeft;
			StatisticsView.Top = trophiesView.Bottom + 80;
			CheckContentHeight(StatisticsView);
			
			if (PersonalRecordsView != null)
			{
				PersonalRecordsView.Width = rightColumnReferenceWidth;
				PersonalRecordsView.Left = contentLeft;
				PersonalRecordsView.Top = StatisticsView.Bottom;
				if (PersonalRecordsView.Height > 0)
				{
					PersonalRecordsView.Top += 80;
				}
				CheckContentHeight(PersonalRecordsView);
			}

			SettingsView.Width = rightColumnReferenceWidth;
			SettingsView.Left = contentLeft;
			SettingsView.Top = (PersonalRecordsView == null? StatisticsView.Bottom: PersonalRecordsView.Bottom) + 80;
			CheckContentHeight(SettingsView);
			
			ContentScrollView.Content.Height = contentHeight + 80;
			
			if (ErrorView != null)
			{
				ErrorView.Center = Size / 2f;
			}
		}

		public IScreenAddress Address { get; private set; }

		public void SetAddress(IScreenAddress address)
		{
			Address = address;
			analyticsData = viewAnalyticDataFactory.ScreenAnalyticsData(Address);
			controller.OnAddressChanged();
		}

		public override IAddressableViewAnalyticsData AnalyticPath => analyticsData;
	}

	public class ProfileScreenController : AppScreenController,
		Caliburn.Micro.IHandle<Backend.Career.CareerInfo.CareerInfoRefreshedMessage>,
		Caliburn.Micro.IHandle<Backend.Career.Levels.CareerLevelsRefreshedMessage>,
		Caliburn.Micro.IHandle<AvatarSetup.UserAvatarSetupChangedMessage>
	{
		private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
		
		private ProfileScreenBase screen;
		private Backend.User.IUserProfileManager userProfileManager;
		private Backend.Career.CareerManager careerManager;
		private Backend.Http.UrlProvider.SydenorUrlProvider urlProvider;
		private Backend.Avatar.IAvatarInfoManager avatarInfoManager;
		private Backend.AR.Avatar.IAssetInstanceManager assetInstanceManager;
		
		private Backend.User.Model.IUserProfile user;
		private CareerInfoData careerInfo;
		private System.Collections.Generic.IReadOnlyList<CareerLevelData> careerLevels;
		private bool avatarLoaded;
		private bool loadingStarted;
		private bool loadingCareerLevels;
		private bool loadingCareerInfo;
		private bool loadingAvatar;
		private bool Loading => loadingCareerInfo || loadingCareerLevels || loadingAvatar;
		private bool Loaded => careerInfo != null && careerLevels != null && avatarLoaded;

		protected override void Awake()
		{
			base.Awake();
			screen = GetComponent<ProfileScreenBase>();
			
			userProfileManager = Caliburn.Micro.IoC.Get<Backend.User.IUserProfileManager>();
			careerManager = Caliburn.Micro.IoC.Get<Backend.Career.CareerManager>();
			urlProvider = Caliburn.Micro.IoC.Get<Backend.Http.UrlProvider.SydenorUrlProvider>();
            avatarInfoManager = Caliburn.Micro.IoC.Get<Backend.Avatar.IAvatarInfoManager>();
            assetInstanceManager = Caliburn.Micro.IoC.Get<Backend.AR.Avatar.IAssetInstanceManager>();
			
            user = userProfileManager.GetUser();
		}

		protected override void Start()
		{
			base.Start();
			screen.SetUserName(user.Username);
			Load();
		}

		public void OnAddressChanged()
		{
			if (isActiveAndEnabled && screen.IsOnTop)
			{
				SendScreenViewAnalytics();
				SetCrashHandlerScreenName();
			}
		}

		protected override void SendScreenViewAnalytics()
		{
			uiAnalyticsManager.SendScreenView(screen.AnalyticPath);
		}

		private void SetCrashHandlerScreenName()
		{
			if (screen.Address == null)
			{
				return;
			}

			SetCrashHandlerScreenName(screen.Address.ToString());
		}

		public void ShowCareerDetail()
		{
			Common.ScreenSystem.Screens.NavigateTo(new BasicScreenAddress(ScreenType.Career));
		}

		public void ShowAchievementsDetail()
		{
			Common.ScreenSystem.Screens.NavigateTo(new Backend.Achievement.Content.AchievementsScreenAddress());
		}
		
		public void ShowTrophiesDetail()
		{
			Common.ScreenSystem.Screens.NavigateTo(new Backend.ContentProvider.BasicScreenAddress(Backend.ContentProvider.ScreenType.TrophiesScreen));
		}

		public async void ShowAppearanceSettings()
		{
			screen.Close();
			await Task.Yield();
			Common.ScreenSystem.Screens.NavigateTo(new BasicScreenAddress(ScreenType.AvatarPresets));
		}

		public void RetryLoad()
		{
			Load();
		}

		public async Task RedirectToMyActivities()
		{
			try
			{
				var uri = await urlProvider.GetAuthUrl(Backend.Http.UrlProvider.RidersPortal.RidersPortalAuthUrl.MyActivities);
				if (IsDestroyed)
				{
					return;
				}

				UIUtils.OpenUrl(uri);
			}
			catch
			{
				UIUtils.OpenUrl(urlProvider.GetPublicUrl(
					Backend.Http.UrlProvider.RidersPortal.RidersPortalAuthUrl.MyActivities.ToPublic()));
			}
		}

		private void Load()
		{
			loadingStarted = false;
			LoadCareer();
			LoadAvatarAsync();
			LoadTrophies();
			loadingStarted = true;
			UpdateLoading();
		}

		private void LoadCareer()
		{
			careerInfo = careerManager.GetCareerInfo();
			loadingCareerInfo = careerInfo == null;

			careerLevels = careerManager.GetCareerLevels();
			loadingCareerLevels = careerLevels == null;
			
			UpdateCareer();
		}

		private void UpdateCareer()
		{
			var currentLevel = careerManager.GetCurrentLevel();
			var nextLevel = careerManager.GetNextLevel();
			
			screen.SetCareer(careerInfo, currentLevel, nextLevel);
			
			UpdateLoading();
		}

		private void LoadTrophies()
		{
			screen.Trophies.LoadTrophies().AsyncCall();
		}
		
		private async void LoadAvatarAsync()
		{
			if (loadingAvatar)
			{
				return;
			}

			try
			{
				loadingAvatar = true;
				UpdateLoading();
            
				var avatarSetup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync();
            
				var success = await assetInstanceManager.LoadPrefabsAsync(avatarSetup);
				avatarLoaded = success;

				if (!avatarLoaded)
				{
					throw new System.Exception("Unable to load all parts");
				}

				if (IsDestroyed)
				{
					return;
				}

				await screen.SetAvatar(avatarSetup);
			}
			catch (System.Exception e)
			{
				Log.Error(e, "Avatar loading failed: {Message}", e.Message);
				avatarLoaded = false;
			}

			if (IsDestroyed)
			{
				return;
			}

			loadingAvatar = false;
			UpdateLoading();
		}
		
		private void UpdateLoading()
		{
			if (!loadingStarted || Loading)
			{
				screen.ShowLoadingIndicator(I18n.Other.Get("profileLoading"), screen.Close);
				return;
			}
			
			screen.HideLoadingIndicator();

			if (!Loaded)
			{
				screen.SetError();
				return;
			}
		}

		void Caliburn.Micro.IHandle<Backend.Career.CareerInfo.CareerInfoRefreshedMessage>.Handle(
			Backend.Career.CareerInfo.CareerInfoRefreshedMessage message)
		{
			if (IsDestroyed)
			{
				return;
			}

			loadingCareerInfo = false;
			if (message.careerInfo != null)
			{
				careerInfo = message.careerInfo;
			}

			UpdateCareer();
		}
		
		void Caliburn.Micro.IHandle<Backend.Career.Levels.CareerLevelsRefreshedMessage>.Handle(
			Backend.Career.Levels.CareerLevelsRefreshedMessage message)
		{
			if (IsDestroyed)
			{
				return;
			}

			loadingCareerLevels = false;
			if (message.Levels != null)
			{
				careerLevels = System.Linq.Enumerable.ToList(System.Linq.Enumerable.SelectMany(message.Levels, m => m.Sublevels));
			}

			UpdateCareer();
		}

		void Caliburn.Micro.IHandle<AvatarSetup.UserAvatarSetupChangedMessage>.Handle(AvatarSetup.UserAvatarSetupChangedMessage message)
		{
			if (IsDestroyed)
			{
				return;
			}
			
			switch (message.SavingStatus)
			{
				case AvatarSetup.UserAvatarSetupChangedMessage.Status.Done:
					screen.SetAvatar(message.NewAvatarSetup);
					break;
				case AvatarSetup.UserAvatarSetupChangedMessage.Status.Skipped:
					screen.SetAvatar(message.InitialAvatarSetup);
					break;
				case AvatarSetup.UserAvatarSetupChangedMessage.Status.Failed:
					screen.SetAvatar(message.InitialAvatarSetup);
					new UIToolkit.Toasts.Toast(I18n.Workout.Get("anErrorHasOccured"), ToastStyle.Error).Show();
					break;
			}
		}
	}
}
