/*
 * Drives the avatar setup main screen. On start it requests category types and categories in
 * parallel and republishes the result as a CategoriesRefreshedMessage. Its own handler for that
 * message adjusts the category list, passes it to the screen, and then fetches the current setup,
 * its parts, the matching preset and the colorable categories to fill the screen's content. The
 * avatar model is loaded here only when no profile screen is on the stack. The loadingAvatar and
 * avatarLoaded fields decide whether UpdateLoading shows the loading indicator, hides it, or shows
 * the error view. Async steps check IsDestroyed after awaits so a closed screen is not touched.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.ScreenSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.UserProfile.AvatarSetup.BodyType;
using Sydenor.UI.UserProfile.AvatarSetup.Part;
using Sydenor.UI.UserProfile.AvatarSetup.Preset;
using PeldaRia.UI;
using PeldaRia.Utils;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
	public class
		AvatarSetupMainScreenController : AppScreenController, IHandle<CategoriesRefreshedMessage>,
		IHandle<UserAvatarSetupChangedMessage>
	{
		private AvatarSetupMainScreenBase screen;

		private IAvatarInfoManager avatarInfoManager;
		private IUserAvatarManager userAvatarManager;
		private IAssetInstanceManager assetInstanceManager;

		private List<AvatarCategoryTypeData> categoryTypes;
		private List<AvatarCategoryData> categories;
		/// <summary>
		/// Set while LoadAvatarAsync runs, so a second call returns at once instead of starting a
		/// parallel load.
		/// </summary>
		private bool loadingAvatar;
		/// <summary>
		/// Read by UpdateLoading: once loading ends, false means the error view is shown.
		/// </summary>
		private bool avatarLoaded;

		protected override void Awake()
		{
			base.Awake();

			SetCrashHandlerScreenName("model_setup");

			avatarInfoManager = IoC.Get<IAvatarInfoManager>();
			userAvatarManager = IoC.Get<IUserAvatarManager>();
			assetInstanceManager = IoC.Get<IAssetInstanceManager>();
			screen = gameObject.GetComponent<AvatarSetupMainScreenBase>();
		}

		protected override void Start()
		{
			base.Start();

			Load();
		}

		private void Load()
		{
			LoadAvatarSetupCategories();

			// With a profile screen already on the stack, no load starts here and the avatar
			// counts as loaded, so UpdateLoading never shows the error view for it.
			if (UIController.Instance.ScreenStack.GetScreen<ProfileScreenBase>() == null)
				LoadAvatarAsync();
			else
				avatarLoaded = true;
		}

		private async void LoadAvatarAsync()
		{
			if (loadingAvatar)
				return;

			try
			{
				loadingAvatar = true;
				UpdateLoading();

				var menuSetup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync();
				// A false result becomes an exception so the catch block logs it and leaves
				// avatarLoaded false.
				avatarLoaded = await assetInstanceManager.LoadPrefabsAsync(menuSetup, true);

				if (!avatarLoaded)
					throw new Exception("Unable to load all parts");

				if (IsDestroyed)
					return;

				screen.SetAvatar(menuSetup);
			}
			catch (Exception e)
			{
				log.Error(e, "Avatar loading failed: {Message}", e.Message);
				avatarLoaded = false;
			}

			// After destruction the screen is left alone, and loadingAvatar stays set.
			if (IsDestroyed)
				return;

			loadingAvatar = false;
			UpdateLoading();
		}

		private void UpdateLoading()
		{
			// The indicator's cancel action closes the whole screen.
			if (loadingAvatar)
				screen.ShowLoadingIndicator(I18n.Other.Get("profileLoading"), screen.Close);
			else
			{
				screen.HideLoadingIndicator();

				if (!avatarLoaded)
					screen.ShowErrorView();
			}
		}

		public void LoadAvatarSetupCategories()
		{
			// When the categories arrive, SetCategories calls UpdateLoading, which swaps this text
			// for the profile loading text if the avatar is still loading.
			screen.ShowLoadingIndicator(I18n.Other.Get("avatarMainScreenLoadingInfo"), screen.Close);

			var getTypesTask = avatarInfoManager.GetAvatarCategoryTypesAsync();
			var getCategoriesTask = avatarInfoManager.GetAllAvatarCategoryAsync();

			// The continuation runs on the captured synchronization context. A fault or
			// cancellation in either task publishes a message with null lists.
			Task.WhenAll(getTypesTask, getCategoriesTask).ContinueWith(t =>
			{
				if (getTypesTask.IsFaulted || getCategoriesTask.IsFaulted || getTypesTask.IsCanceled ||
				    getCategoriesTask.IsCanceled)
					messenger.PublishOnCurrentThread(new CategoriesRefreshedMessage(null, null));
				else
					messenger.PublishOnCurrentThread(new CategoriesRefreshedMessage(getTypesTask.Result,
						getCategoriesTask.Result));
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		private void SetCategories(List<AvatarCategoryTypeData> categoryTypes, List<AvatarCategoryData> categories)
		{
			screen.Set(categoryTypes, categories);
			UpdateLoading();
		}

		private async void SetContent(UserAvatarSetup currentSetup = null)
		{
			// Does nothing until both lists hold items, for example after a failed fetch published
			// nulls.
			if (categoryTypes.IsNullOrEmpty() || categories.IsNullOrEmpty())
				return;

			currentSetup ??= await avatarInfoManager.GetCurrentUserAvatarSetupAsync();
			if (IsDestroyed)
				return;

			var currentSetupParts = await userAvatarManager.GetCurrentUserAvatarSetupPartsAsync();
			if (currentSetupParts == null)
				return;

			if (IsDestroyed)
				return;

			var presets = await avatarInfoManager.GetAvatarPresetsAsync();
			// Content is shown only if the setup's PresetId matches a fetched preset; a null
			// preset list or no match stops here.
			var currentPreset = presets?.FirstOrDefault(p => p.Id == currentSetup.PresetId);
			if (IsDestroyed || currentPreset == null)
				return;

			var colorableCategories = await userAvatarManager.GetColorableCategoriesInCurrentUserSetup();
			if (IsDestroyed)
				return;

			screen.SetContent(currentSetupParts, colorableCategories, currentPreset.Title);
		}

		public Action<string, string> GetOpenSelectorAction(AvatarCategoryData category)
		{
			// Maps "body" to the body type selector and "preset" to the preset selector; every
			// other id opens the generic part selector.
			switch (category.Id)
			{
				case "body":
					return OpenBodyTypeSelectorScreen;
				case "preset":
					return OpenPresetSelectorScreen;

				default:
					return OpenBasicSelectorScreen;
			}
		}

		private void OpenBasicSelectorScreen(string id, string title)
		{
			var screen = UIScreen.CreateScreen<SelectPartScreenBase, SelectPartScreenDesktop, SelectPartScreenBase,
				SelectPartScreenDesktop>();

			screen.Set(id, title,false);
			OpenSelectorScreen(screen);
		}

		private void OpenPresetSelectorScreen(string id, string title)
		{
			var screen = UIScreen.CreateScreen<SelectPresetScreenBase, SelectPresetScreenDesktop, SelectPresetScreenBase,
				SelectPresetScreenDesktop>();

			// The preset selector receives neither id nor title.
			OpenSelectorScreen(screen);
		}

		private void OpenBodyTypeSelectorScreen(string id, string title)
		{
			var screen = UIScreen.CreateScreen<SelectBodyTypeScreenBase, SelectBodyTypeScreenDesktop,
				SelectBodyTypeScreenBase, SelectBodyTypeScreenDesktop>();

			screen.Set(id, title,false);
			OpenSelectorScreen(screen);
		}

		private void OpenSelectorScreen(BaseAvatarSetupScreen screen)
		{
			if (screen == null)
				return;

			Screens.Push(screen);
		}

		void IHandle<CategoriesRefreshedMessage>.Handle(CategoriesRefreshedMessage message)
		{
			if (IsDestroyed)
				return;

			// ToList builds new lists, so the add and filter below do not change the message's
			// sequences.
			categoryTypes = message?.CategoryTypes?.ToList();
			categories = message?.Categories?.ToList();

			// add fake preset
			if (categories != null)
				if (categories.All(c => c.Id != "preset"))
				{
					categories?.Add(new AvatarCategoryData
					{
						CategoryType = "avatar",
						Id = "preset",
						Title = I18n.Other.Get("avatarSetupButtonPreset")
					});
				}

			// Head and hair are removed after the preset is added. For example, [body, head,
			// shirt] becomes [body, shirt, preset].
			categories = categories?.Where(c => c.Id != "head" && c.Id != "hair").ToList();
			SetCategories(categoryTypes, categories);
			// Passing null makes SetContent fetch the current setup itself.
			SetContent(null);
		}

		void IHandle<UserAvatarSetupChangedMessage>.Handle(UserAvatarSetupChangedMessage message)
		{
			if (IsDestroyed)
				return;

			// Started and Done show the new setup; Failed and Skipped fall back to the initial
			// one; any other status shows the new setup.
			var menuChanged = message.SavingStatus switch
			{
				UserAvatarSetupChangedMessage.Status.Started => message.NewAvatarSetup,
				UserAvatarSetupChangedMessage.Status.Done => message.NewAvatarSetup,
				UserAvatarSetupChangedMessage.Status.Failed => message.InitialAvatarSetup,
				UserAvatarSetupChangedMessage.Status.Skipped => message.InitialAvatarSetup,
				_ => message.NewAvatarSetup
			};

			SetContent(menuChanged);
		}
	}
}
