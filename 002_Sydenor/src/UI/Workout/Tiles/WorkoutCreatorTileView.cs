/*
 * Draws a tile that sends the user to workout creation on the riders portal. Set fills the title,
 * description and upper-case link text from the container's view model and sets the click handler.
 * On click, if the external browser cannot be used, a QR dialog is dispatched instead. Otherwise
 * the tile opens an authenticated URL and falls back to the public URL if that fails. The URL
 * provider is resolved in Awake, and the background texture is shared through a static field.
 * Layout stacks the description and link text under the title, with an icon to the right of the
 * link.
 */
using ArApp.Bff.Model;
using Caliburn.Micro;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Workout.Common;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.UIToolkit.Search.WorkoutSearch;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using System;
using Sydenor.Backend.Settings;
using UnityEngine;

namespace Sydenor.UI.Workout.Tiles {
    public class WorkoutCreatorTileView : AdvancedTileView, ISettableTile<WorkoutCreatorTileContainer> {
        #region Constants
        private const float Inset = 48f;
        private const float VerticalSpacing = 18f;
        private const float LinkIconSpacing = 8;

        #endregion

        #region Fields / UI
        private UIRawImageView background;

        /// <summary>
        /// Shared by all instances and loaded lazily by InitTexture.
        /// </summary>
        private static Texture2D backgroundTexture;

        private const string BackgroundImagePath = "Images/Design3/Tiles/workout-creator-tile-background";

        private UILabel description;
        protected UILabel linkText;
        private UIImage linkIcon;

        private SydenorUrlProvider urlProvider;
        #endregion

        public WorkoutCreatorTileContainer Data {
            get => base.Data as WorkoutCreatorTileContainer;
            // The setter is private, so the data can only change through Set.
            private set => base.Data = value;
        }

        #region Functions

        public void Set(WorkoutCreatorTileContainer dataContainer, UnitSystem unitSystem) {
            Data = dataContainer;
            WorkoutCreatorTileViewModel data = Data?.Data;

            // A null container or view model leaves the text and the click handler as they were;
            // before the first successful Set no click handler is assigned here.
            if (data == null) {
                return;
            }

            SetTitle(data.Title);
            OnButtonClick = ShowWorkoutCreation;

            description.Text = data.Description;
            // ToUpperInvariant gives the same casing whatever the device culture is.
            linkText.Text = data.LinkText.ToUpperInvariant();
            NeedsLayoutChildren = true;
        }
        #endregion

        protected override void Awake() {
            base.Awake();

            // Resolved in Awake, so the provider is there before any click can use it.
            urlProvider = IoC.Get<SydenorUrlProvider>();
        }

        /// <summary>
        /// async void lets it serve as the click handler; the caller does not wait for the URL to
        /// be fetched or opened.
        /// </summary>
        private async void ShowWorkoutCreation() {
            if (!AppConfig.CanUseExternalBrowser) {
                var dialog = Create<QRDialog>();
                // The QR view model is set inside the callback handed to the command, not before
                // the dispatch.
                UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(dialog, () => {
                    dialog.SetData(QRDialogViewModelFactory.CreateWorkoutCreator(urlProvider));
                }));
                return;
            }

            try {
                // OpenUrl is inside the try as well, so a failure to fetch or to open the
                // authenticated URL leads to the public URL.
                UIUtils.OpenUrl(await urlProvider.GetAuthUrl(RidersPortalAuthUrl.WorkoutCreate));
            } catch {
                UIUtils.OpenUrl(urlProvider.GetPublicUrl(RidersPortalAuthUrl.WorkoutCreate.ToPublic()));
            }
        }

        #region UI Lifecycle

        protected override void Initialize() {
            base.Initialize();

            InitTexture();

            background = Create<UIRawImageView>(transform, "background");
            background.Texture = backgroundTexture;
            // Moved to the first sibling so that it is drawn behind the labels and icon created
            // after it.
            background.SetAsFirstSibling();

            description = LabelFactory.Design3.Create(transform, "description", LabelStyles.Text20Bold, Colors.Design3.Text.Muted);
            description.EnableWordWrapping = true;

            linkText = LabelFactory.Design3.Create(transform, "linkText", LabelStyles.Buttons.TextLinkBold, Colors.Design3.Link.Rest, string.Empty);
            linkIcon = Create<UIImage>(transform, "linkIcon");
            linkIcon.Size = new Vector2(32, 32);
            linkIcon.Sprite = Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-new-window");
            linkIcon.Color = Colors.Design3.Link.Rest;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            // With no title the description starts at 48 plus 18, so at 66; with a title whose
            // bottom is 100 it starts at 118.
            var y = (titleLabel != null ? titleLabel.Bottom : Inset) + VerticalSpacing;
            description.Left = Inset;
            description.Top = y;
            description.TrimSize(Width - 2 * Inset);

            linkText.TrimSize();
            // Since the description's Top is y, this equals its bottom plus 18.
            linkText.Top = y + description.Height + VerticalSpacing;
            linkText.Left = Inset;

            linkIcon.CenterY = linkText.CenterY;
            // The icon is 8 units to the right of the trimmed link text and centred on it
            // vertically.
            linkIcon.Left = linkText.Right + LinkIconSpacing;
        }

        protected override void LayoutBackground() {
            background.Position = Vector2.zero;
            background.Size = Size;
        }

        /// <summary>
        /// Loads the texture only while the shared field is null.
        /// </summary>
        private static void InitTexture() {
            if (backgroundTexture == null) {
                backgroundTexture = Resources.Load<Texture2D>(BackgroundImagePath);
            }
        }

        #endregion
    }
}
