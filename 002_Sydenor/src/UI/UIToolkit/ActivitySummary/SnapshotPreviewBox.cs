/*
 * Shows a preview row of selected activity snapshots and opens a selection screen where the user
 * can change which snapshots are chosen. The public Set clears any old preview images, shows a
 * loading state and starts the fetch without awaiting it. The fetched view model goes to the
 * private Set overload, which picks one of three displays: no uploads, uploads with none selected,
 * or the image preview. The `snapshots` view model is shared with the selection screen, and
 * changes made there come back through UpdateSelectedImages. UpdateSelectedImages and the button
 * handler read `snapshots` directly, so they assume a fetch has already succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.Snapshots.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.ActivitySummary.Snapshots;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using static Sydenor.UI.UIToolkit.Common.UitkNavigation;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.ActivitySummary
{
  public class SnapshotPreviewBox : UitkTemplateScript
  {
    private const string SnapshotPlaceholderImagePath = "Images/Design3/ActivitySummary/snapshot-placeholder";
    private const string SnapshotClassName            = "snapshot";
    private const float  DefaultImageHeight           = 320;
    private const int    ImagePreviewCount            = 4;

    /// <summary>
    /// Static, so every instance shares one texture; the first constructor loads it and each
    /// preview image uses it as its starting background.
    /// </summary>
    private static Texture2D snapshotPlaceholderTexture;

    private readonly VisualElement snapshotPreviewLine;
    private readonly VisualElement infoLine;
    private readonly VisualElement widgetPlaceholder;
    private readonly VisualElement imagePlaceholder;
    private readonly VisualElement imageShade;
    private readonly Label         imageCountLabel;
    private readonly Button        selectImagesButton;
    private readonly LoadingSpinner loadingOverlay;

    private readonly Action<IReadOnlyList<string>> onSelectSnapshots;

    private ActivitySummarySnapshotsViewModel snapshots;

    /// <summary>
    /// Stays null until the select button is first clicked, which is why UpdateSelectedImages
    /// invokes it with `?.`; once set, it sends the current uploads and selection back to the open
    /// selection screen.
    /// </summary>
    private Action updateSnapshotSelectionScreen;

    /// <summary>
    /// Once this is true, the public Set refuses to fetch again, so a later refresh cannot
    /// overwrite what the user chose.
    /// </summary>
    public bool UserChangedSelection { get; private set; }

    /// <summary>
    /// Each read returns a new list, which is empty before any data has loaded.
    /// </summary>
    public List<string> SelectedSnapshots => snapshots?.SelectedMedia?.ToList() ?? new List<string>();
    public NavTarget NavigationTarget => UitkNavigationExtensions.OneOf(new VisualElement[] { Root, selectImagesButton });

    public SnapshotPreviewBox(VisualElement root, Action<IReadOnlyList<string>> onSelectSnapshots) : base(root)
    {
      if(snapshotPlaceholderTexture is null)
        snapshotPlaceholderTexture = Resources.Load<Texture2D>(SnapshotPlaceholderImagePath);

      snapshotPreviewLine = root.AssertQ("ImagePreview");
      infoLine            = root.AssertQ("InfoLine");
      widgetPlaceholder   = root.AssertQ("WidgetPlaceholder");
      imagePlaceholder    = root.AssertQ("ImagePlaceholder");
      imageShade          = root.AssertQ("Shade");
      imageCountLabel     = root.AssertQ<Label>("ImageCountLabel");
      selectImagesButton  = root.AssertQ<Button>("SelectSnapshotsButton");
      loadingOverlay      = root.AssertQ<LoadingSpinner>("LoadingOverlay");

      selectImagesButton.clicked  += OnSelectImagesButtonClicked;

      this.onSelectSnapshots = onSelectSnapshots;
    }

    public void Set(Func<Task<ActivitySummarySnapshotsViewModel>> snapshotFetchFunc)
    {
      if(UserChangedSelection)
      {
        Log.Warn("Trying to refresh snapshots after user has made its selection!");
        return;
      }

      // ToArray copies the matching children first, because removing elements while enumerating
      // Children() would change the collection being read; only elements with the snapshot class
      // are removed, so the static placeholder and shade stay.
      snapshotPreviewLine.Children()
                         .Where(x => x.ClassListContains(SnapshotClassName))
                         .ToArray()
                         .ForEach(x => x.RemoveFromHierarchy());

      SetStateLoading();

      // Fire-and-forget: Set returns while the loading state is still showing, and LoadSnapshots
      // updates the view when the fetch finishes.
      LoadSnapshots(snapshotFetchFunc).AsyncCall();
    }

    private async Task LoadSnapshots(Func<Task<ActivitySummarySnapshotsViewModel>> snapshotFetchFunc)
    {
      try
      {
        Set(await snapshotFetchFunc.Invoke());
      }
      catch (Exception e)
      {
        // A failed fetch hides the whole box instead of leaving the spinner running.
        Log.Warn(e, "Snapshots fetch has failed!");
        SetDisplay(false);
      }
    }

    private void Set(ActivitySummarySnapshotsViewModel uploadedSnapshots)
    {
      snapshots = uploadedSnapshots;
      // The order of checks matters: with no uploads the widget placeholder is shown, and with
      // uploads but nothing selected the info line shows the empty-count text.
      if(snapshots.UploadedImages.IsNullOrEmpty())
      {
        SetStateNoImages();
        return;
      }

      if(!snapshots.HasSelected)
      {
        SetStateNoSelectedImages();
        return;
      }
      
      // Turns the selected names back into media entries that carry the URLs.
      SetNormalState(snapshots.GetByName(snapshots.SelectedMedia.ToArray()));
    }

    public void UpdateSelectedImages(IEnumerable<string> selection)
    {
      // Returns early if the set is unchanged, so confirming the same selection does not set
      // UserChangedSelection.
      if(snapshots.SelectedMedia.SetEquals(selection))
        return;

      UserChangedSelection = true;
      snapshots.SelectOnly(selection);
      
      snapshotPreviewLine.Children()
                         .Where(x => x.ClassListContains(SnapshotClassName))
                         .ToArray()
                         .ForEach(x => x.RemoveFromHierarchy());
      
      // Renders again through the private Set, which switches to the no-selection state if the
      // user cleared every snapshot.
      Set(snapshots);
      updateSnapshotSelectionScreen?.Invoke();
    }

    private void SetStateLoading()
    {
      widgetPlaceholder.SetDisplay(true);
      snapshotPreviewLine.SetDisplay(false);
      infoLine.SetDisplay(false);
      // The root can take focus only in the states where the select button is hidden, so
      // NavigationTarget can still land on the box.
      Root.focusable = true;
      loadingOverlay.SetDisplay(true);
    }

    private void SetStateNoImages()
    {
      widgetPlaceholder.SetDisplay(true);
      snapshotPreviewLine.SetDisplay(false);
      infoLine.SetDisplay(false);
      Root.focusable = true;
      loadingOverlay.SetDisplay(false);
    }
    
    private void SetStateNoSelectedImages()
    {
      widgetPlaceholder.SetDisplay(false);
      snapshotPreviewLine.SetDisplay(false);
      infoLine.SetDisplay(true);
      imageCountLabel.text = I18n.Get("SumScreenSnapshotsEmptyCount");
      Root.focusable = false;
      loadingOverlay.SetDisplay(false);
    }

    private void SetNormalState(IReadOnlyCollection<RemoteStorageMediaInfo> selectedImages)
    {
      widgetPlaceholder.SetDisplay(false);
      snapshotPreviewLine.SetDisplay(true);
      infoLine.SetDisplay(true);
      Root.focusable = false;
      
      snapshotPreviewLine.Children()
                         .Where(x => x.ClassListContains(SnapshotClassName))
                         .ToList()
                         .ForEach(x => x.RemoveFromHierarchy());
      
      // At most four images are built, but the count label uses the full count: with 6 selected, 4
      // images show and the label reports 6.
      foreach (var image in selectedImages.Take(ImagePreviewCount))
      {
        BasicRemoteImage imageElement = new BasicRemoteImage
                                        {
                                          name        = image.Name,
                                          ScaleMode   = BasicRemoteImage.ScalingMode.DynamicWidth
                                        };
        imageElement.AddToClassList(SnapshotClassName);
        imageElement.style.height = DefaultImageHeight;
        imageElement.style.backgroundImage = snapshotPlaceholderTexture;
        imageElement.Url = image.Url;

        snapshotPreviewLine.Add(imageElement);
      }

      // A single image is shown with the placeholder beside it, and more than one image gets the
      // shade; BringToFront keeps both of them above the image elements just added.
      bool singleImage = selectedImages.Count == 1;
      
      imagePlaceholder.SetDisplay(singleImage);
      imagePlaceholder.BringToFront();
      imageShade.SetDisplay(!singleImage);
      imageShade.BringToFront();
      
      imageCountLabel.text = I18n.Get("SumScreenSnapshotsCount", selectedImages.Count);
      loadingOverlay.SetDisplay(false);
    }
    
    private void OnSelectImagesButtonClicked()
    {
      SnapshotSelectionScreen screen = UitkScreensManager.Instance.InstantiateScreen<SnapshotSelectionScreen>();
      updateSnapshotSelectionScreen = () => screen.Set(snapshots.UploadedImages, snapshots.SelectedMedia);
      updateSnapshotSelectionScreen();
      // Multicast handlers run in the order they were added, so the preview updates before the
      // external onSelectSnapshots callback runs.
      screen.SelectionChanged += UpdateSelectedImages;
      screen.SelectionChanged += onSelectSnapshots;
      Screens.Push(screen);
    }
  }
}
