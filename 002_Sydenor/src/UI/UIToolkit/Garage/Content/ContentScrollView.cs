/*
 * Shows a preset's avatar setup as a scrollable list of category tiles, and swaps to that
 * category's part tiles, with a selection and filters, when a category is clicked.
 * SetCurrentPreset stores the preset and, while no category is open,
 * LoadCategoriesWithCurrentParts rebuilds the view. ReloadCurrentSetup merges the preset's parts
 * over the user's current setup into currentSetupPartsByCategory, which both the category list and
 * SetSelectedCategory read. selectedCategoryId decides which view a reload returns to, and null or
 * empty means the category list. Hosts follow progress through the public Action fields, and a
 * finished save message triggers a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Scrollers;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Garage.Tiles;
using Sydenor.UI.UserProfile.AvatarSetup;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage.Content
{
  public class ContentScrollView: UitkTemplateScript, IHandle<UserAvatarSetupChangedMessage>
  {
    private readonly VisualTreeAsset categoryTileTemplate;
    private readonly VisualTreeAsset partTileTemplate;
    private readonly ScrollView scrollView;
    private readonly VisualElement header;
    private readonly Label title;
    private readonly ContentFilter filter;
    private readonly VisualElement content;
    private readonly ToggleButton favouriteFilter;
    private readonly Button renameButton;
    private readonly Button deleteButton;
    private readonly IAvatarInfoManager avatarInfoManager;
    private readonly IUserAvatarManager userAvatarManager;

    private string selectedCategoryId;
    private string selectedPartId;

    /// <summary>
    /// The part each shown category resolves to after the preset is applied. It is rebuilt on every
    /// reload and read for the category tiles, the starting selection and the equipped mark.
    /// </summary>
    private readonly Dictionary<AvatarCategoryData, AvatarPartItem> currentSetupPartsByCategory = new ();
    /// <summary>
    /// Caches owned plus purchasable parts per category id. ShowParts fills it, and each reload
    /// clears it, so a saved setup fetches fresh lists.
    /// </summary>
    private readonly Dictionary<string, List<AvatarPartItem>> categoryParts = new ();
    /// <summary>
    /// Tiles of the open category, used for filtering, moving the selection and refreshing the
    /// favourite mark.
    /// </summary>
    private readonly List<PartTile> partTiles = new ();

    private AvatarGaragePresetData currentPreset;
    /// <summary>
    /// When true, the category view keeps the delete button hidden.
    /// </summary>
    private bool isCurrentPresetEquipped;

    public Action LoadingCategories;
    public Action CategoriesLoaded;
    public Action<string> LoadingParts;
    public Action PartsLoaded;
    public Action<AvatarPartItem, bool> SelectedPartChanged;
    public Action DeleteButtonClicked;
    public Action RenameButtonClicked;
    public Action FiltersOverlayToggled;

    public ContentScrollView(VisualElement root, VisualTreeAsset categoryTileTemplate, VisualTreeAsset partTileTemplate) : base(root)
    {
      this.categoryTileTemplate = categoryTileTemplate;
      this.partTileTemplate = partTileTemplate;

      avatarInfoManager = IoC.Get<IAvatarInfoManager>();
      userAvatarManager = IoC.Get<IUserAvatarManager>();

      scrollView = root.AssertQ<ScrollView>("ScrollView");
      header = scrollView.AssertQ<VisualElement>("Header");
      title = header.AssertQ<Label>("Title");

      var buttonsContainer = header.AssertQ<VisualElement>("ButtonsContainer");
      renameButton = buttonsContainer.AssertQ<Button>("RenameButton");
      renameButton.clicked += () => RenameButtonClicked?.Invoke();
      
      deleteButton = buttonsContainer.AssertQ<Button>("DeleteButton");
      deleteButton.clicked += () => DeleteButtonClicked?.Invoke();
      deleteButton.SetDisplay(false);
      
      filter = buttonsContainer.AssertQ<ContentFilter>("Filter");
      filter.OverlayToggled += () => FiltersOverlayToggled?.Invoke();
      // Any change to the filter buttons re-evaluates the display of every current part tile.
      filter.FiltersChanged = FilterTiles;

      // Created once and added again by SetupFilters each time a category opens.
      favouriteFilter = new ToggleButton();
      favouriteFilter.Set(I18n.Get("GarageFilterFavorites"), "Images/Design3/Garage/Icons/icon-heart-outline");
      filter.SetDisplay(false);
      
      content = scrollView.AssertQ<VisualElement>("Content");

      // On mobile the rename title is hidden and the rename button loses its horizontal padding.
      if (Platform.IsMobile)
      {
        var renameTitle = root.AssertQ<VisualElement>("RenameTitle");
        renameTitle?.SetDisplay(false);
        var renameButton = root.AssertQ<VisualElement>("RenameButton");
        renameButton.style.paddingLeft = 0;
        renameButton.style.paddingRight = 0;
      }
    }
    
    public void SetCurrentPreset(AvatarGaragePresetData preset, bool isCurrentPresetEquipped = false)
    {
      currentPreset = preset;
      this.isCurrentPresetEquipped = isCurrentPresetEquipped;
      
      // A preset change redraws only while the category list is showing. With a category open, the
      // parts view stays as it is.
      if (string.IsNullOrEmpty(selectedCategoryId))
      {
        LoadCategoriesWithCurrentParts();
      }
    }
    
    /// <summary>
    /// Callers cannot await this method; CategoriesLoaded signals that the reload has finished.
    /// </summary>
    public async void LoadCategoriesWithCurrentParts()
    {
      // Cleared first so that ReloadCurrentSetup ends in ShowCategories rather than reopening a
      // category.
      selectedCategoryId = null;

      title.text = currentPreset?.Title?.ToUpper();
      renameButton.SetDisplay(true);
      deleteButton.SetDisplay(!isCurrentPresetEquipped);
      
      LoadingCategories?.Invoke();
      filter.SetDisplay(false);
      
      await ReloadCurrentSetup();
      
      CategoriesLoaded?.Invoke();
    }
    
    private async Task ReloadCurrentSetup()
    {
      categoryParts.Clear();

      var categories = await avatarInfoManager.GetAllAvatarCategoryAsync();
      // Each await is followed by an IsDetached check, so a view removed in the meantime stops
      // before touching elements. Empty categories or a null setup end the reload without
      // redrawing.
      if (IsDetached || categories.IsNullOrEmpty()) return;
      var currentSetup = await userAvatarManager.GetCurrentUserAvatarSetupAsync();
      if (IsDetached || currentSetup == null) return;

      // Each preset part is passed to WithChangedPart on a builder seeded with the current setup,
      // and the categories are matched against the built result.
      var builder = new UserAvatarSetupBuilder(currentSetup);
      foreach (var part in currentPreset.Parts)
      {
        builder.WithChangedPart(part);
      }

      currentSetup = builder.Build();
      
      currentSetupPartsByCategory.Clear();
      foreach (var category in categories)
      {
        if (GarageScreen.SkipCategory(category)) continue;

        // Takes the first setup part whose category matches. A category with no item returned, or
        // reached after detaching, gets no entry and so no tile.
        var part = await userAvatarManager.GetAvatarPartItemById(currentSetup.Parts.FirstOrDefault(p => p.Category == category.Id)?.Id);
        if (!IsDetached && part != null)
        {
          currentSetupPartsByCategory[category] = part;
        }
      }
      
      // A reload keeps an open category open, rebuilding its parts from the refreshed mapping.
      if (string.IsNullOrEmpty(selectedCategoryId))
      {
        ShowCategories();
      }
      else
      {
        SetSelectedCategory(selectedCategoryId).AsyncCall();
      }
    }

    public async Task SetSelectedCategory(string categoryId)
    {
      selectedCategoryId = categoryId;
      LoadingParts?.Invoke(categoryId);

      // With no mapped categories, the call stops after announcing LoadingParts and leaves rename
      // and delete as they were.
      if (currentSetupPartsByCategory.IsNullOrEmpty()) return;
      
      renameButton.SetDisplay(false);
      deleteButton.SetDisplay(false);
      var category = currentSetupPartsByCategory.Keys.FirstOrDefault(c => c.Id == categoryId);
      if (category == null) return;
      // An opened category starts with the merged setup's part as its selection.
      selectedPartId = currentSetupPartsByCategory[category].Id;
      await ShowParts(category);
      if (IsDetached) return;

      SetupFilters(categoryId);

      PartsLoaded?.Invoke();
    }
    
    public void RefreshCurrentTileIsFavourite()
    {
      // Only the tile of the selected part is refreshed; nothing happens if that part is not in
      // the open category.
      var tile = partTiles?.FirstOrDefault(p => p.Part.Id.Equals(selectedPartId));
      if (tile == null) return;
      
      tile.RefreshIsFavourite();
    }

    private void SetupFilters(string categoryId)
    {
      filter.RemoveFilters();
      filter.AddButton(favouriteFilter, t => t.Part.IsFavourite);

      // Only the frame category gets the two radio filters, and the road filter matches both the
      // road and gravel subcategories.
      if (categoryId == "frame")
      {
        var roadFilter = new ToggleButton();
        roadFilter.Set(I18n.Get("GarageFilterRoad"), "Images/Design3/Garage/Icons/icon-frame");
        roadFilter.IsRadioButton = true;
        filter.AddButton(roadFilter, t => t.Part.Subcategory == "road" || t.Part.Subcategory == "gravel");
        
        var ttFilter = new ToggleButton();
        ttFilter.Set(I18n.Get("GarageFilterTriathlonTT"), "Images/Design3/Garage/Icons/icon-frame");
        ttFilter.IsRadioButton = true;
        filter.AddButton(ttFilter, t => t.Part.Subcategory == "timetrial");
      }
      
      filter.SetDisplay(true);
    }

    private void FilterTiles()
    {
      if (partTiles.IsNullOrEmpty()) return;

      partTiles.ForEach(tile => tile.SetDisplay(filter.SatisfiesFilters(tile)));
    }

    private async Task ShowParts(AvatarCategoryData category)
    {
      title.text = category.Title.ToUpper();

      AvatarPartItem currentPart = null;
      PartTile selectedTile = null;

      List<AvatarPartItem> parts;
      // Cached lists are reused, so reopening a category between reloads makes no manager calls.
      if (categoryParts.ContainsKey(category.Id))
      {
        parts = categoryParts[category.Id];
      }
      else
      {
        parts = await userAvatarManager.GetUserCategoryPartsAsync(category.Id);
        if (IsDetached) return;

        var purchasableParts = await userAvatarManager.GetUserCategoryPurchasableParts(category.Id);
        if (IsDetached) return;

        // Purchasable parts are appended after the owned ones, and that combined list is cached,
        // so owned parts always come first in the tiles.
        parts.AddRange(purchasableParts);
        categoryParts[category.Id] = parts;
      }
      
      content.Clear();
      partTiles.Clear();
      foreach (var part in parts)
      {
        var tile = new PartTile(partTileTemplate.CloneTree());
        if (selectedPartId == part.Id)
        {
          selectedTile = tile;
          currentPart = part;
        }

        // The last argument is true only for the merged setup's part, which can differ from the
        // highlighted selection once the user clicks another tile.
        tile.Set(() => UpdateSelectedPart(part), part, currentSetupPartsByCategory[category].Id == part.Id);
        tile.SetSelected(part.Id == selectedPartId);
        
        partTiles.Add(tile);
        content.Add(tile.Root);
      }
      
      // Deferred by 100 ms on the scroll view's scheduler, so the newly added tiles have been laid
      // out before scrolling.
      scrollView.schedule.Execute(() =>
      {
        // If the content was rebuilt within the delay, for example by another category, the old
        // tile is no longer a child and the scroll is skipped.
        if (content.Children().Contains(selectedTile?.Root))
        {
          scrollView.ScrollToWithMargin(selectedTile?.Root ?? content, new Vector2(16, 16), new Vector2(16, 16));
        }
        
        // Fires even when selectedPartId matched no tile, in which case currentPart is null. The
        // true flag here, against false in UpdateSelectedPart, marks a selection made by opening
        // the category.
        SelectedPartChanged?.Invoke(currentPart, true);
      }).StartingIn(100);
    }

    private void UpdateSelectedPart(AvatarPartItem part)
    {
      // A click on the already selected tile does nothing and raises no event.
      if (selectedPartId == part.Id) return;
      
      PartTile prevSelectedPart = null;
      PartTile newSelectedPart = null;
      foreach (PartTile t in partTiles)
      {
        if (t.Part.Id == selectedPartId) prevSelectedPart = t;
        if (t.Part.Id == part.Id) newSelectedPart = t;
        // A single pass stops as soon as both the old and the new tile are found.
        if (newSelectedPart != null && prevSelectedPart != null) break;
      }
      
      prevSelectedPart?.SetSelected(false);
      
      newSelectedPart?.SetSelected(true);
      
      selectedPartId = part.Id;
      SelectedPartChanged?.Invoke(part, false);
    }

    private void ShowCategories()
    {
      // Empty rather than null; both count as "no category open" for the IsNullOrEmpty checks.
      selectedCategoryId = string.Empty;
      content.Clear();

      // Tiles follow the dictionary's key order, and a click opens that category through
      // SetSelectedCategory.
      for (int i = 0; i < currentSetupPartsByCategory.Count; i++)
      {
        var category = currentSetupPartsByCategory.Keys.ElementAt(i);
        var selectedPart = currentSetupPartsByCategory[category];
        var tile = new CategoryTile(categoryTileTemplate.CloneTree());
        tile.Set(() => SetSelectedCategory(category.Id).AsyncCall(), category.Title, selectedPart);
        content.Add(tile.Root);
      }
    }

    public void SetNavigation(UitkNavigation navigation, UitkNavigation.NavTarget up = default, UitkNavigation.NavTarget down = default, UitkNavigation.NavTarget left = default, UitkNavigation.NavTarget right = default)
    {
      // While the filter overlay is open, it takes all navigation, and the up, down, left and
      // right targets are ignored.
      if (filter.OverlayDisplayed)
      {
        filter.SetNavigation(navigation);
        return;
      }
      
      AutoNestedNavigation(navigation, up, down, left, right);
    }

    void IHandle<UserAvatarSetupChangedMessage>.Handle(UserAvatarSetupChangedMessage message)
    {
      if (IsDetached) return;
      
      // Only a finished save reloads, which refetches part lists and redraws whichever view is
      // showing.
      if (message.SavingStatus == UserAvatarSetupChangedMessage.Status.Done)
      {
        ReloadCurrentSetup().AsyncCall();
      }
    }
  }
}
