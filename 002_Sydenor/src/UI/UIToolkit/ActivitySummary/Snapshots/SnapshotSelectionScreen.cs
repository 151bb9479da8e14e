/*
 * An overlay screen that lists remote snapshot images as focusable tiles. The user toggles tiles
 * on and off, up to a maximum count, and the numbers on the tiles show the order of selection. On
 * confirm, the ordered selection goes out through SelectionChanged. LoadViews has to run before
 * Set, because Set uses imageList and confirmButton. Set builds the tiles and the starting
 * selection, each toggle changes selectedImages and then calls UpdateSelection to refresh the
 * icons and the confirm label. When there are many images, Update switches images that lie far off
 * screen to ResourceSavingMode.
 */
using Sydenor.Backend.Activity;
using Sydenor.Backend.Snapshots.Model;
using Sydenor.Backend.Translation;

using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.Common.Styles;

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Scroller = UnityEngine.UIElements.Scroller;

namespace Sydenor.UI.UIToolkit.ActivitySummary.Snapshots
{
    public class SnapshotSelectionScreen : UitkScreen, IScaling<DashboardScaling>
    {
        /// <summary>
        /// Holds the image element of each tile so Update can switch their modes; Set clears it and
        /// fills it again.
        /// </summary>
        private readonly List<ResourceSavingBasicRemoteImage> imagesInList = new List<ResourceSavingBasicRemoteImage>();
        /// <summary>
        /// Up to 10 images stay in normal mode; above that, Set starts every image in saving mode
        /// and Update adjusts them each frame.
        /// </summary>
        private const int MaxUnoptimizedImageCount = 10;
        /// <summary>
        /// How many pixels past the left or right edge of root an image must be before it counts as
        /// hidden.
        /// </summary>
        private const float ImagesHidingMargin = 500f;

        private const string SnapshotClassName = "snapshot";
        
        public override string AnalyticName => "activity-summary/snapshot-selection";
        public Action<IReadOnlyList<string>> SelectionChanged { get; set; }

        [SerializeField] private VisualTreeAsset snapshotTemplate;
        
        /// <summary>
        /// Names of the selected images in selection order, and that order gives the numbers on the
        /// tiles. It stays null until Set is called.
        /// </summary>
        private List<string> selectedImages;
        
        private Button closeButton;
        private VisualElement imageList;
        private Button confirmButton;

        protected override void Awake()
        {
            base.Awake();

            IsOverlayScreen = true;
        }
        
        protected override void Update() 
        {
            // With 10 or fewer images nothing is changed here, so each image keeps the mode Set
            // gave it.
            if (imagesInList.Count > MaxUnoptimizedImageCount)
            {
                foreach (var image in imagesInList)
                {
                    var layout = image.worldBound;

                    // Example with a root width of 1000: an image with xMin 1600 (more than 1500)
                    // or xMax -600 (less than -500) saves resources, while any image that overlaps
                    // the range -500 to 1500 stays in full mode.
                    var shouldBeOptimized = layout.xMax < -ImagesHidingMargin ||
                                            layout.xMin > root.layout.width + ImagesHidingMargin;
                    
                    image.ResourceSavingMode = shouldBeOptimized;
                }
            }
        }
        
        protected override void LoadViews()
        {
            base.LoadViews();
            
            closeButton = root.AssertQ<Button>("CloseButton");
            closeButton.clicked += Close;

            imageList = root.AssertQ("ImageList");
            // Takes the first horizontal Unity scroller under root out of the hierarchy, so it is
            // no longer shown.
            var horizontalScroller = root.Q<Scroller>(null, "unity-scroller--horizontal");
            horizontalScroller.RemoveFromHierarchy();
            
            confirmButton = root.AssertQ<Button>("ConfirmButton");
            confirmButton.clicked += SaveAndClose;
        }

        protected override void SetUpNavigation(UitkNavigation navigation)
        {
            navigation.Default = closeButton;

            closeButton.Navigation(navigation)
                .Down(imageList)
                .Left(imageList)
                .Right(imageList);

            confirmButton.Navigation(navigation)
                .Up(imageList)
                .Left(imageList)
                .Right(imageList);

            // Only focusable elements are picked up, which takes in the tiles that Set marks
            // focusable, in tree order, which is the order of the list.
            var selectableImages = imageList.Query().Where(x => x.focusable).ToList();

            for (var i = 0; i < selectableImages.Count; i++)
            {
                var navigationSetup = selectableImages[i].Navigation(navigation);
                navigationSetup.Up(closeButton)
                    .Down(confirmButton);

                // The first tile gets no Left link and the last gets no Right link, so focus stops
                // at the ends of the row.
                if (i > 0)
                {
                    navigationSetup.Left(selectableImages[i - 1]);
                }

                if (i < selectableImages.Count - 1)
                {
                    navigationSetup.Right(selectableImages[i + 1]);
                }
            }
        }

        public override void OnEscape()
        {
            Close();
        }

        public void Set(IEnumerable<RemoteStorageMediaInfo> imageInfos, IEnumerable<string> selected)
        {
            imageList.Clear();
            imagesInList.Clear();

            // ToList makes a new list, so toggling later never changes the sequence the caller
            // passed in.
            selectedImages = selected.ToList();
            
            foreach (var imageInfo in imageInfos)
            {
                var image = snapshotTemplate.CloneTree();
                // The tile's name is the key for its selection; the click handler and
                // UpdateSelection both read image.name.
                image.name = imageInfo.Name;
                image.AddToClassList(SnapshotClassName);
                image.focusable = true;
                
                var imageVE = image.AssertQ<ResourceSavingBasicRemoteImage>("Image");

                // Above the limit every new image starts in saving mode, and the next Update turns
                // full mode back on for the images that are in view.
                if (imageInfos.Count() > MaxUnoptimizedImageCount)
                {
                    imageVE.ResourceSavingMode = true;
                }
                
                imageVE.Url = imageInfo.Url;
                imagesInList.Add(imageVE);

                image.Clicked(() => ToggleImageSelection(image.name));
                imageList.Add(image);
            }
            
            // Shows the selection passed in before any click happens.
            UpdateSelection();
            ReScan();
        }

        private void UpdateSelection()
        {
            var items = imageList.Query<VisualElement>(null, SnapshotClassName);

            foreach (var image in items.ToList())
            {
                var selectIcon = image.AssertQ("SelectIcon");
                var deselectIcon = image.AssertQ("DeselectIcon");

                if (selectedImages.Contains(image.name))
                {
                    selectIcon.style.display = DisplayStyle.Flex;
                    deselectIcon.style.display = DisplayStyle.None;

                    // The number shown is the position plus one: with selection ["b","a"], tile b
                    // shows 1 and tile a shows 2.
                    selectIcon.AssertQ<Label>("Order").text = $"{selectedImages.IndexOf(image.name) + 1}";
                }
                else
                {
                    selectIcon.style.display = DisplayStyle.None;
                    deselectIcon.style.display = DisplayStyle.Flex;
                }

                // Adding a child that the list already holds moves it to the end, and doing that
                // for each tile in order keeps the order the same.
                imageList.Add(image);
            }

            confirmButton.text = I18n.Get("SumScreenSnapshotsConfirm", selectedImages.Count).ToUpper();
        }

        private void ToggleImageSelection(string imageName)
        {
            // A selected image is removed, and the images after it move up one number; otherwise
            // the image is added at the end if the cap has room. At the cap a toast is shown and
            // the method returns before the analytics event and the refresh.
            if (selectedImages.Contains(imageName))
            {
                selectedImages.Remove(imageName);
            }
            else if (selectedImages.Count < ActivityConstants.MaxSnapshotsSelectionCount)
            {
                selectedImages.Add(imageName);
            }
            else
            {
                var toast = new Toast(I18n.Get("SumScreenMaxSnapshotsReached"), ToastStyle.Info.With(iconPath: "Images/Design3/Toast/icon-snapshot"));
                toast.Show();

                return;
            }
            
            $"{AnalyticName}/snapshot".Fire($"snapshot/{imageName}/selection_{(selectedImages.Contains(imageName) ? "on" : "off")}");
            UpdateSelection();
        }

        private void SaveAndClose()
        {
            // If Set was never called the list is null, so confirm only closes the screen.
            if (selectedImages is not null)
            {
                // The handler gets the screen's own list and not a copy.
                SelectionChanged?.Invoke(selectedImages);
            }
            
            Close();
        }
    }
}
