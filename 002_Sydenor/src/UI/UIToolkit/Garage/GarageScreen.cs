/*
 * Runs the avatar garage screen, where the player browses part categories, previews parts on a 3D
 * avatar, picks colours, buys parts with coins and equips them into a preset. Awake resolves the
 * managers and LoadViews builds the child views. SetAddress then loads the preset asynchronously
 * into the avatar view and the content scroll view, so those views must already exist when its
 * awaits complete. Two state fields, one fed by content-view callbacks and one by avatar-view
 * callbacks, decide together which loading spinner, panels and menu are shown. Equipping or
 * renaming edits currentPreset in memory and then saves it to the backend; when the address marked
 * the preset as the current avatar, the equipped setup is saved too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Coins;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Garage.Avatar;
using Sydenor.UI.UIToolkit.Garage.Common;
using Sydenor.UI.UIToolkit.Garage.Content;
using Sydenor.UI.UIToolkit.Garage.Menu;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UserProfile.AvatarSetup;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage {

	/// <summary>
	/// Also listens for coin balance messages so the coin label keeps up with purchases made here
	/// or elsewhere.
	/// </summary>
	public class GarageScreen : UitkScreen, IScaling<DashboardScaling>, IAddressableScreen, IHandle<CoinsUpdatedMessage> {

		[SerializeField] private VisualTreeAsset categoryTileTemplate;
		[SerializeField] private VisualTreeAsset partTileTemplate;
		[SerializeField] private StyleSheet contentFilterStyleSheet;

		private MenuButton backButton;
		private MenuView menuView;
		private VisualElement contentContainer;
		private GarageSectionButtons garageSectionButtons;
		private ContentScrollView contentScrollView;
		private VisualElement avatarContainer;
		private AvatarView avatarView;
		private ColorPicker colorPicker;
		private ColorSlider colorSlider;
		private LoadingSpinner loadingSpinner;
		private VisualElement bottomGradient;
		private VisualElement purchaseProgressOverlay;
		private Label coinsLabel;

		private IAvatarInfoManager avatarInfoManager;
		private ICoinsManager coinsManager;
		private IFeatureFlagManager featureFlagManager;

		/// <summary>
		/// Both view states are read together by UpdateLoading; neither alone decides what is
		/// visible.
		/// </summary>
		private ContentViewState contentViewState;
		private AvatarViewState avatarViewState;

		public IScreenAddress Address { get; private set; }

		/// <summary>
		/// Screen scaling does not shrink below this reference size.
		/// </summary>
		Vector2Int? IScaling.MinimumReferenceResolution => new Vector2Int(1344, 756);

		protected override bool ApplySafeLeftOffset => true;

		/// <summary>
		/// Added to the bottom gradient while parts are shown and removed again when categories are
		/// shown.
		/// </summary>
		private const string FullOpacityClass = "fullOpacity";

		/// <summary>
		/// Null or empty while the category list is shown; SelectedCategoryChanged compares against
		/// it to ignore repeated selections.
		/// </summary>
		private string selectedCategoryId;
		
		/// <summary>
		/// The preset being edited; each equip, rename or delete goes through it.
		/// </summary>
		private AvatarGaragePresetData currentPreset;
		/// <summary>
		/// Taken from the address; when true, saves also rewrite the user's equipped avatar setup.
		/// </summary>
		private bool isCurrentPresetSelected;

		/// <summary>
		/// Last part chosen, either by the user or automatically; used to decide whether leaving
		/// needs an equip confirmation.
		/// </summary>
		private AvatarPartItem currentlySelectedPart;
		
		/// <summary>
		/// Colour that SaveChanges stores with the part; reset by SetColorPickers and changed by
		/// the user only for owned parts.
		/// </summary>
		private Color? selectedPartColor;

		#region Android Lifecycle

		/// <summary>
		/// LoadViews reads coinsManager for the initial balance, so the managers must be resolved
		/// before views load.
		/// </summary>
		protected override void Awake() {
			base.Awake();
			this.avatarInfoManager = IoC.Get<IAvatarInfoManager>();
			this.coinsManager = IoC.Get<ICoinsManager>();
			this.featureFlagManager = IoC.Get<IFeatureFlagManager>();
		}

		/// <summary>
		/// Hardware back or escape behaves exactly like the on-screen back button.
		/// </summary>
		public override void OnEscape() {
			BackButtonClicked();
		}

		#endregion

		#region Screen Views

		/// <summary>
		/// The child views are created before UpdateLoading, because it touches the content view,
		/// the avatar view and the menu view. The menu is hidden after that call because
		/// UpdateLoading may have shown it.
		/// </summary>
		protected override void LoadViews() {
			base.LoadViews();
			// Keeps the back button offset and the bottom gradient size in step with the resolved
			// root size.
			root.RegisterCallback<GeometryChangedEvent>(this.GeometryChanged);

			this.backButton = root.AssertQ<MenuButton>("BackButton");
			this.backButton.Set(null, "Images/Design3/Garage/Icons/icon-back");
			this.backButton.RegisterCallback<ClickEvent>(_ => BackButtonClicked());
			this.backButton.RegisterCallback<NavigationSubmitEvent>(_ => BackButtonClicked());

			this.contentContainer = root.AssertQ("ContentContainer");
			this.garageSectionButtons = new GarageSectionButtons(root.AssertQ("GarageSectionButtons"), GarageSectionButtonType.MyGear);
			this.garageSectionButtons.PresetsClicked += ShowPresetsScreen;
			this.avatarContainer = root.AssertQ("AvatarContainer");
			this.coinsLabel = root.AssertQ<Label>("CoinsAmount");
			this.loadingSpinner = root.AssertQ<LoadingSpinner>("LoadingSpinner");
			loadingSpinner.SetDisplay(false);
			this.bottomGradient = root.AssertQ("BottomGradient");
			this.purchaseProgressOverlay = root.AssertQ("PurchaseOverlay");
			this.purchaseProgressOverlay.SetDisplay(false);

			LoadMenuView();
			LoadContentView();
			LoadAvatarView();
			LoadColorPickers();
			UpdateLoading();

			this.menuView.SetDisplay(false);

			SetCoinsAmount(coinsManager.GetBalance());
		}

		/// <summary>
		/// Rejects any address that is not a garage address. The editing flag is stored before the
		/// preset load starts, because that load passes the flag to the content view. The load runs
		/// without being awaited.
		/// </summary>
		public void SetAddress(IScreenAddress address) {
			if (address is not GarageScreenAddress garageScreenAddress) {
				throw new ArgumentOutOfRangeException(nameof(address), $"For {this.GetType().Name} is expected address of {nameof(GarageScreenAddress)}");
			}
			Address = address;
			this.isCurrentPresetSelected = garageScreenAddress.IsEditingCurrentAvatar;
			_ = SetCurrentPresetAsync(garageScreenAddress.Preset);
		}

		/// <summary>
		/// Uses two fallbacks. If the equipped setup cannot be read, a default setup is built. If
		/// the preset step fails, the equipped setup itself is shown as the preset. Preset
		/// precedence is the explicit preset, then a saved custom preset whose Id matches the
		/// equipped PresetId, then one built from the equipped setup.
		/// </summary>
		private async Task SetCurrentPresetAsync(AvatarGaragePresetData preset) {
			UserAvatarSetup equippedSetup;
			try {
				UserAvatarSetup userAvatarSetup = await this.avatarInfoManager.GetCurrentUserAvatarSetupAsync();
				equippedSetup = userAvatarSetup?.DeepCopy();
			}
			catch (Exception e) {
				Log.Warn(e, "Loading current avatar setup failed: {Message}", e.Message);
				equippedSetup = new UserAvatarSetupBuilder().Build();
			}
			try {
				List<AvatarGaragePresetData> presets = await this.avatarInfoManager.GetCustomUserAvatarPresetsAsync();
				this.currentPreset = preset
					?? presets.FirstOrDefault(p => p.Id == equippedSetup.PresetId)
					?? equippedSetup.ToAvatarGaragePresetData();

				// Starts from the equipped setup and swaps in the preset's equipment parts, so the
				// preview wears the preset.
				UserAvatarSetup avatarSetupToLoad = new UserAvatarSetupBuilder(equippedSetup)
					.WithChangedEquipmentParts(this.currentPreset.Parts)
					.Build();
				this.avatarView.LoadAvatar(avatarSetupToLoad);
				
				contentScrollView.SetCurrentPreset(this.currentPreset, this.isCurrentPresetSelected);
			}
			catch (Exception e) {
				Log.Warn(e, "Setting current preset failed: {Message}", e.Message);
				this.currentPreset = equippedSetup.ToAvatarGaragePresetData();
				UserAvatarSetup avatarSetupToLoad = new UserAvatarSetupBuilder(equippedSetup).Build();
				this.avatarView.LoadAvatar(avatarSetupToLoad);
				
				contentScrollView.SetCurrentPreset(this.currentPreset, this.isCurrentPresetSelected);
			}
		}

		/// <summary>
		/// The garage closes before navigating, so its avatar camera is shut down first.
		/// </summary>
		private void ShowPresetsScreen() {
			Close();
			Screens.NavigateTo(new BasicScreenAddress(ScreenType.AvatarPresets));
		}

		private void SetCoinsAmount(int amount) {
			// "n0" adds group separators and no decimals, e.g. 12345 shows as "12,345" under an
			// English culture.
			this.coinsLabel.text = amount.ToString("n0");
		}

		/// <summary>
		/// The overlay covers the screen while the charge runs. The part is then selected
		/// automatically, so the camera focuses on it whether or not the purchase worked. On
		/// success it calls ClearAsync, shows the part and equips it through SaveChanges.
		/// </summary>
		public async void PurchasePart(AvatarPartItem part) {
			this.purchaseProgressOverlay.SetDisplay(true);
			Exception exception = (await coinsManager.ChargePartAsync(part.Id)).Exception;
			SelectedPartChanged(part, true);
			if (exception != null) {
				Toast toast = new Toast(I18n.General.Get("purchaseFailed", true), ToastStyle.Error);
				toast.Show();
			}
			else {
				this.avatarInfoManager.ClearAsync().AsyncCall();
				this.avatarView.ChangePart(part).AsyncCall();
				SaveChanges(part);
				Toast toast = new Toast(I18n.General.Get("purchaseSuccessful", true), ToastStyle.Success);
				toast.Show();
			}
			this.purchaseProgressOverlay.SetDisplay(false);
		}

		#endregion

		#region Load Elements

		/// <summary>
		/// If the user leaves an owned but unequipped part, the equip dialog appears first; both of
		/// its buttons then switch the category.
		/// </summary>
		private void LoadMenuView() {
			this.menuView = new MenuView(root.AssertQ("MenuView")) {
				CategorySelected = categoryId => {
					if (ShouldShowEquipConfirmationDialog()) {
						ShowEquipConfirmationDialog(() => SelectedCategoryChanged(categoryId, menuView));
					}
					else {
						SelectedCategoryChanged(categoryId, menuView);
					}
				}
			};
		}

		/// <summary>
		/// Each content callback sets contentViewState before calling UpdateLoading, so the spinner
		/// and panels follow the new state.
		/// </summary>
		private void LoadContentView() {
			this.contentScrollView = new ContentScrollView(root.AssertQ("ContentScrollView"), categoryTileTemplate, partTileTemplate) {
				LoadingCategories = () => {
					this.contentViewState = ContentViewState.LoadingCategories;
					UpdateLoading();
					// Passing the scroll view as sender stops SelectedCategoryChanged from sending
					// the change back to it; null marks the category list.
					SelectedCategoryChanged(null, contentScrollView);
					this.avatarView.ShowPartDetails(false);
					this.avatarView.ResetAvatarCamera();
					this.colorPicker.SetDisplay(false);
					this.colorSlider.SetDisplay(false);
				},
				CategoriesLoaded = () => {
					this.contentViewState = ContentViewState.ShowingCategories;
					UpdateLoading();
					this.avatarView.ShowPartDetails(false);
					this.colorPicker.SetDisplay(false);
					this.colorSlider.SetDisplay(false);
					this.bottomGradient.RemoveFromClassList(FullOpacityClass);
					ReScan();
				},
				LoadingParts = categoryId => {
					this.contentViewState = ContentViewState.LoadingParts;
					UpdateLoading();
					SelectedCategoryChanged(categoryId, contentScrollView);
					this.avatarView.ShowPartDetails(false);
					this.colorPicker.SetDisplay(false);
					this.colorSlider.SetDisplay(false);
				},
				PartsLoaded = () => {
					this.contentViewState = ContentViewState.ShowingParts;
					UpdateLoading();
					// Details are shown only when the avatar is also ready; AvatarLoaded makes the
					// reverse check, so whichever finishes last turns details on.
					this.avatarView.ShowPartDetails(this.avatarViewState == AvatarViewState.Ready);
					this.bottomGradient.AddToClassList(FullOpacityClass);
					ReScan();
				},
				SelectedPartChanged = SelectedPartChanged,
				FiltersOverlayToggled = ReScan,
				RenameButtonClicked = ShowRenameCurrentPresetDialog,
				DeleteButtonClicked = ShowDeleteCurrentPresetDialog
			};
			this.contentScrollView.Root.AssertQ<ContentFilter>("Filter").StyleSheet = this.contentFilterStyleSheet;
		}

		private void LoadAvatarView() {
			// The avatar-view callbacks mirror the content ones: they track avatarViewState and
			// route equip and buy actions back into this screen.
			this.avatarView = new AvatarView(root.AssertQ("AvatarView")) {
				LoadingAvatar = () => {
					this.avatarViewState = AvatarViewState.Loading;
					UpdateLoading();
					avatarView.ShowPartDetails(false);
				},
				AvatarLoaded = () => {
					this.avatarViewState = AvatarViewState.Ready;
					UpdateLoading();
					avatarView.ShowPartDetails(this.contentViewState == ContentViewState.ShowingParts);
					ReScan();
				},
				IsFavouriteChanged = () => contentScrollView.RefreshCurrentTileIsFavourite(),
				EquipPart = SaveChanges,
				BuyPart = PurchasePart
			};
		}

		private void ShowRenameCurrentPresetDialog() {
			InputFieldDialog inputFieldDialog = new(
				I18n.Get("GarageRenameCurrentPresetDialogTittle"),
				I18n.Get("GarageRenameCurrentPresetDialogDescription"),
				I18n.Get("GarageRenameCurrentPresetDialogButtonConfirm").ToUpper(),
				RenameCurrentPreset
			);

			ShowDialog(inputFieldDialog);
		}
		
		/// <summary>
		/// Changes only the title, then saves the whole preset through the same path as equipping.
		/// </summary>
		private void RenameCurrentPreset(string name) {
			this.currentPreset.Title = name;
			SaveChangesAsync().AsyncCall();
		}

		private void ShowDeleteCurrentPresetDialog() {
			SimpleUitkDialog deleteDialog = new(
				I18n.Get("GarageDeleteCurrentPresetDialogTitle"),
				I18n.Get("GarageDeleteCurrentPresetDialogText", currentPreset.Title),
				new SimpleUitkDialog.ButtonDefinition(
					SimpleUitkDialog.ButtonStyle.Danger,
					I18n.Get("GarageDeleteCurrentPresetDialogButtonConfirm"),
					DeleteCurrentPreset
				),
				new SimpleUitkDialog.ButtonDefinition(
					SimpleUitkDialog.ButtonStyle.Alternative,
					I18n.Get("GarageDeleteCurrentPresetDialogButtonCancel")
				)
			);
			ShowDialog(deleteDialog, true);
		}
		
		/// <summary>
		/// A preset without an Id was never created on the backend, so there is nothing to delete
		/// there. Either way the user is sent back to the presets screen.
		/// </summary>
		private void DeleteCurrentPreset() {
			if (!string.IsNullOrEmpty(currentPreset.Id)) {
				this.avatarInfoManager.DeleteCustomUserAvatarPreset(currentPreset.Id).AsyncCall();
			}
			
			ShowPresetsScreen();
		}

		/// <summary>
		/// Both colour controls start hidden; SetColorPickers shows at most one of them for the
		/// selected part.
		/// </summary>
		private void LoadColorPickers() {
			this.colorPicker = new ColorPicker(root.AssertQ("ColorPicker")) {
				SelectedColorChanged = SelectedColorChanged
			};
			this.colorPicker.SetDisplay(false);

			this.colorSlider = root.AssertQ<ColorSlider>("ColorSlider");
			this.colorSlider.SelectedColorChanged = SelectedColorChanged;
			this.colorSlider.SetDisplay(false);
		}

		/// <summary>
		/// The preview always shows the colour, but only owned parts keep it for saving, so
		/// previewing colours on unowned parts changes nothing that is stored.
		/// </summary>
		private void SelectedColorChanged(AvatarPartItem part, Color color) {
			this.avatarView.SetColor(part.Category, color);
			if (part.Owned) {
				this.selectedPartColor = color;
			}
		}

		/// <summary>
		/// An automatic selection only focuses the camera, since the avatar already wears that
		/// part. A user selection loads the part onto the avatar.
		/// </summary>
		private void SelectedPartChanged(AvatarPartItem part, bool selectedAutomatically) {
			if (part == null) return;
			this.currentlySelectedPart = part;
			SetColorPickers(part);
			if (selectedAutomatically) {
				avatarView.FocusPart(part);
			}
			else {
				this.avatarView.ChangePart(part).AsyncCall();
			}
		}
		
		private void HideColorPickers() {
			this.colorSlider.SetDisplay(false);
			this.colorPicker.SetDisplay(false);
		}

		/// <summary>
		/// First defaults the colour to the part's first available colour, or white. Pickers are
		/// hidden when the part has one colour or none, or when the preset has nothing equipped in
		/// that category. If the preset already has this exact part, its saved colour is used
		/// instead. Example: with three colours and the same part saved in red, the picker opens on
		/// red.
		/// </summary>
		private void SetColorPickers(AvatarPartItem part) {
			this.selectedPartColor = part?.AvailableColors?.Colors?.FirstOrDefault()?.ToUnityColor() ?? Color.white; // Expected until changed by user
			if (part?.AvailableColors?.Colors == null || part.AvailableColors.Colors.Count <= 1) {
				HideColorPickers();
				return;
			}
			
			// Is equipped part?
			AvatarPart equippedPart = this.currentPreset.Parts?.FirstOrDefault(p => p.Category == part.Category);
			if (equippedPart == null) {
				HideColorPickers();
				return;
			}

			if (equippedPart.Id == part.Id) {
				this.selectedPartColor = equippedPart?.Color?.ToUnityColor() ?? Color.white;
			}
			this.avatarView.SetColor(part.Category, selectedPartColor.Value);
			
			// Gradient colour sets use the slider and discrete sets use the picker, so only one is
			// visible at a time.
			if (part.AvailableColors.IsGradient) {
				this.colorPicker.SetDisplay(false);
				this.colorSlider.Set(part, selectedPartColor.Value);
				this.colorSlider.SetDisplay(true);
			}
			else {
				this.colorSlider.SetDisplay(false);
				this.colorPicker.Set(part, selectedPartColor.Value);
				this.colorPicker.SetDisplay(true);
			}
			ReScan();
		}

		/// <summary>
		/// Priority order: content loading shows a full-screen spinner and hides both panels;
		/// otherwise avatar loading shows a spinner only over the avatar; otherwise everything is
		/// visible and the menu buttons are updated.
		/// </summary>
		private void UpdateLoading() {
			if (this.contentViewState == ContentViewState.LoadingCategories || this.contentViewState == ContentViewState.LoadingParts) {
				ShowFullScreenLoading();
				this.contentScrollView.SetDisplay(false);
				this.avatarView.Root.visible = false;
			}
			else if (this.avatarViewState == AvatarViewState.Loading) {
				ShowAvatarLoading();
				this.contentScrollView.SetDisplay(true);
				this.avatarView.Root.visible = false;
			}
			else {
				this.loadingSpinner.SetDisplay(false);
				this.contentScrollView.SetDisplay(true);
				this.avatarView.Root.visible = true;
				UpdateMenuButtons();
			}
		}

		/// <summary>
		/// The category menu appears only while parts are shown; the section buttons appear only in
		/// category mode.
		/// </summary>
		private void UpdateMenuButtons() {
			if (this.contentViewState == ContentViewState.LoadingCategories || this.contentViewState == ContentViewState.ShowingCategories) {
				this.menuView.SetDisplay(false);
				this.garageSectionButtons.SetDisplay(true);
			}
			else {
				this.menuView.SetDisplay(true);
				this.garageSectionButtons.SetDisplay(false);
			}
		}

		private void ShowFullScreenLoading() {
			// One spinner element is shared, and adding it to a container moves it there from its
			// previous parent.
			this.contentContainer.Add(this.loadingSpinner);
			this.loadingSpinner.SetDisplay(true);
		}

		private void ShowAvatarLoading() {
			this.avatarContainer.Add(this.loadingSpinner);
			this.loadingSpinner.SetDisplay(true);
		}

		/// <summary>
		/// For example, a root 1344 wide gives a gradient 2688 wide with margins of -1344 on each
		/// side, which centres it on the screen. The back button sits 40 down when the height is
		/// 1080 or more, otherwise 10.
		/// </summary>
		private void GeometryChanged(GeometryChangedEvent evt) {
			this.backButton.style.top = root.resolvedStyle.height >= 1080 ? 40 : 10;
			var width = root.resolvedStyle.width * 2;
			this.bottomGradient.style.width = width;
			this.bottomGradient.style.marginLeft = -width / 2;
			this.bottomGradient.style.marginRight = -width / 2;
		}

		#endregion

		#region Navigation

		/// <summary>
		/// Does nothing when the category is unchanged. Otherwise it first undoes any unequipped
		/// preview in the old category, then updates whichever of the two views did not raise the
		/// change, so neither view re-triggers the other.
		/// </summary>
		private void SelectedCategoryChanged(string categoryId, object sender) {
			if (this.selectedCategoryId != categoryId) {
				CheckResetNonEquippedPart();
				if (sender != this.contentScrollView) {
					this.contentScrollView.SetSelectedCategory(categoryId).AsyncCall();
				}
				if (sender != this.menuView) {
					this.menuView.SetSelectedCategory(categoryId);
				}
				this.selectedCategoryId = categoryId;
				ReScan();
			}
		}

		/// <summary>
		/// Runs only when leaving a category that has an equipped part and a different part is
		/// being previewed; in that case the avatar is reloaded from the preset, which drops the
		/// preview.
		/// </summary>
		private void CheckResetNonEquippedPart() {
			if (string.IsNullOrEmpty(this.selectedCategoryId)) return;
			// Is equipped in preset
			AvatarPart equippedPart = this.currentPreset?.Parts?.FirstOrDefault(p => p.Category == this.selectedCategoryId);
			if (equippedPart == null) return;
			if (this.currentlySelectedPart?.Id == equippedPart.Id) return;
			UserAvatarSetup setupToLoad = new UserAvatarSetupBuilder()
				.WithGaragePreset(this.currentPreset)
				.Build();
			this.avatarView.LoadAvatar(setupToLoad);
		}

		/// <summary>
		/// In category mode back closes the screen; in parts mode it returns to the categories,
		/// asking about equipping first if needed.
		/// </summary>
		private void BackButtonClicked() {
			if (this.contentViewState == ContentViewState.LoadingCategories || this.contentViewState == ContentViewState.ShowingCategories) {
				Close();
			}
			else if (ShouldShowEquipConfirmationDialog()) {
				ShowEquipConfirmationDialog(LoadCategoriesWithCurrentParts);
			}
			else {
				LoadCategoriesWithCurrentParts();
			}
		}

		/// <summary>
		/// Asks only when an owned part is selected and no part with its Id is already in the
		/// preset; unowned parts never trigger the dialog.
		/// </summary>
		private bool ShouldShowEquipConfirmationDialog() {
			if (this.currentlySelectedPart == null) return false;
			if (!this.currentlySelectedPart.Owned) return false;
			AvatarPart equippedPart = this.currentPreset.Parts.FirstOrDefault(p => p.Id.Equals(this.currentlySelectedPart.Id));
			return equippedPart == null;
		}

		/// <summary>
		/// Confirm equips the part and then continues; cancel only continues. The caller's
		/// navigation therefore happens on either choice.
		/// </summary>
		private void ShowEquipConfirmationDialog(Action loadContentAction) {
			SimpleUitkDialog equipDialog = new(
				I18n.Get("GarageConfirmEquipDialogTitle"),
				I18n.Get("GarageConfirmEquipDialogText", currentlySelectedPart.Title),
				new SimpleUitkDialog.ButtonDefinition(
					SimpleUitkDialog.ButtonStyle.Highlight,
					I18n.Get("GarageConfirmEquipDialogButtonConfirm"),
					() => {
						SaveChanges(currentlySelectedPart);
						loadContentAction?.Invoke();
					}
				),
				new SimpleUitkDialog.ButtonDefinition(
					SimpleUitkDialog.ButtonStyle.Alternative,
					I18n.Get("GarageConfirmEquipDialogButtonCancel"),
					loadContentAction
				)
			);
			ShowDialog(equipDialog, true);
		}
		
		/// <summary>
		/// Clearing selectedCategoryId makes the next category pick count as a change, and skips
		/// the reset check in CheckResetNonEquippedPart.
		/// </summary>
		private void LoadCategoriesWithCurrentParts() {
			this.contentScrollView.LoadCategoriesWithCurrentParts();
			UserAvatarSetup avatarSetup = new UserAvatarSetupBuilder()
				.WithChangedParts(currentPreset.Parts)
				.Build();
			this.avatarView.LoadAvatar(avatarSetup);
			this.selectedCategoryId = null;	
		}

		/// <summary>
		/// The content view's up target is chosen from menuView.ShowingButtons at the time
		/// navigation is set up.
		/// </summary>
		protected override void SetUpNavigation(UitkNavigation navigation) {
			base.SetUpNavigation(navigation);

			navigation.Default = backButton;

			// Back Button
			backButton.Navigation(navigation)
				.Down(menuView, garageSectionButtons, contentScrollView)
				.Right(contentScrollView);

			// Categories Menu
			menuView.AutoNestedNavigation(navigation, backButton, default, default, contentScrollView);

			// Garage Section Buttons
			garageSectionButtons.AutoNestedNavigation(navigation, backButton, default, default, contentScrollView);

			// Content Scroll View
			contentScrollView.SetNavigation(navigation, backButton, default, this.menuView.ShowingButtons ? menuView : backButton, avatarView);

			// Avatar View
			avatarView.AutoNestedNavigation(navigation, UitkNavigationExtensions.OneOf(colorPicker, colorSlider), default, contentScrollView, UitkNavigationExtensions.OneOf(colorPicker, colorSlider));

			// ColorPicker View
			colorPicker.AutoNestedNavigation(navigation, default, avatarView, contentScrollView, contentScrollView);

			// ColorSlider View
			colorSlider.NavigationElement.Navigation(navigation)
				.Down(avatarView)
				.Left(contentScrollView)
				.Right(contentScrollView);
		}

		/// <summary>
		/// The avatar camera is closed before the base close runs.
		/// </summary>
		public override void Close() {
			this.avatarView.CloseAvatarCamera();
			base.Close();
		}

		#endregion

		#region Data management

		/// <summary>
		/// Colour precedence: the selected colour, then the part's first available colour, then
		/// white. The part replaces whatever the preset held in memory before the save starts.
		/// </summary>
		private void SaveChanges(AvatarPartItem part) {
			AvatarPart equippedPart = new() {
				Id = part.Id,
				Category = part.Category,
				Color = selectedPartColor?.ToUnityColorString() ?? part?.AvailableColors?.Colors?.FirstOrDefault() ?? Colors.White.ToUnityColorString()
			};

			this.currentPreset.ReplacePart(equippedPart);
			SaveChangesAsync().AsyncCall();
		}

		/// <summary>
		/// The preset is saved first so that a newly created preset has an Id before the setup save
		/// writes it as PresetId. The rescan waits 100 ms, letting the views refresh before focus
		/// targets are gathered again.
		/// </summary>
		private async Task SaveChangesAsync() {
			await SaveChangesToCurrentPresetAsync();
			if (this.isCurrentPresetSelected) {
				await SaveChangesToCurrentSetupAsync();
			}
			this.root.schedule.Execute(() => ReScan()).StartingIn(100);
		}
		
		/// <summary>
		/// An empty Id means create; the returned Id is stored so later saves update the same
		/// preset. A Done message with the preset parts and no previous setup is published
		/// afterwards either way.
		/// </summary>
		private async Task SaveChangesToCurrentPresetAsync() {
			// Create new preset on the backend if need
			if (string.IsNullOrEmpty(this.currentPreset.Id)) {
				string id = await this.avatarInfoManager.CreateCustomUserAvatarPreset(
					this.currentPreset.Title,
					this.currentPreset.Parts,
					this.currentPreset.OriginalPresetId
				);
				this.currentPreset.Id = id;
			}
			else {
				await this.avatarInfoManager.UpdateCustomUserAvatarPreset(
					this.currentPreset.Id,
					this.currentPreset.Title,
					this.currentPreset.Parts,
					this.currentPreset.OriginalPresetId
				);
			}
			
			// Publish changed/equipped user avatar setup
			UserAvatarSetupChangedMessage preEquippedMessage = new UserAvatarSetupChangedMessage(new UserAvatarSetupBuilder().WithChangedParts(this.currentPreset.Parts).Build(), null,
				UserAvatarSetupChangedMessage.Status.Done);
			this.messenger.PublishOnUIThread(preEquippedMessage);
			
			contentScrollView.SetCurrentPreset(this.currentPreset, this.isCurrentPresetSelected);
		}
		
		/// <summary>
		/// Publishes Started before the backend call, then Done with the returned setup or Failed
		/// with the locally built one. Listeners receive the setup from before the change in each
		/// message.
		/// </summary>
		private async Task SaveChangesToCurrentSetupAsync() {
			UserAvatarSetup initialSetup = await this.avatarInfoManager.GetCurrentUserAvatarSetupAsync();
			initialSetup.PresetId = this.currentPreset.Id;
			UserAvatarSetupBuilder userAvatarSetupBuilder = new(initialSetup);
			
			// Prepare new setup based on preset changes
			foreach (AvatarPart part in this.currentPreset.Parts) {
				// Each preset part is deep-copied into the new setup, replacing the matching part
				// of the equipped setup.
				userAvatarSetupBuilder.WithChangedPart(part.DeepCopy());
			}
			UserAvatarSetup newSetup = userAvatarSetupBuilder.Build();

			// Publish new setup and wait for inventory update finished
			UserAvatarSetupChangedMessage message = new UserAvatarSetupChangedMessage(
				newSetup,
				initialSetup,
				UserAvatarSetupChangedMessage.Status.Started
			);
			this.messenger.PublishOnUIThread(message);

			// Save changes on backed and publish final state
			try {
				newSetup = await this.avatarInfoManager.SetCurrentAvatarSetupAsync(newSetup);
				message = new UserAvatarSetupChangedMessage(
					newSetup,
					initialSetup,
					UserAvatarSetupChangedMessage.Status.Done
				);
				this.messenger.PublishOnUIThread(message);
			}
			catch {
				message = new UserAvatarSetupChangedMessage(
					newSetup,
					initialSetup,
					UserAvatarSetupChangedMessage.Status.Failed
				);
				this.messenger.PublishOnUIThread(message);
			}
		}

		/// <summary>
		/// Categories of type "avatar" and the ids "head" and "hair" are skipped; every other
		/// category is kept.
		/// </summary>
		public static bool SkipCategory(AvatarCategoryData category) {
			if (category.CategoryType == "avatar") {
				return true;
			}

			if (category.Id == "head" || category.Id == "hair") {
				return true;
			}

			return false;
		}

		#endregion

		#region IHandlers

		/// <summary>
		/// The label shows the new amount from the message, with the same formatting as the initial
		/// balance.
		/// </summary>
		void IHandle<CoinsUpdatedMessage>.Handle(CoinsUpdatedMessage message) {
			SetCoinsAmount(message.NewAmount);
		}

		#endregion
	}
}
