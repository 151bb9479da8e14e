/*
 * Shared screen for picking an avatar part from one category. The list is backed by AvatarPartItem
 * data from SelectPartScreenController, and rows for parts with physical properties use
 * FrameListViewItem with a buy button. A PartDetailsView layered over the avatar view shows the
 * selected part's properties and purchase action. Set must run before data loads, because it
 * passes the category and the skip flag to the controller. PreviewItem is a separate path that
 * shows a single item in full-screen view.
 */
using Sydenor.Backend.Translation;
using System.Linq;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.UserProfile.AvatarSetup.Common;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup.Part
{
    public class SelectPartScreenBase : BaseAvatarPartSetupScreen<AvatarPartItem>
    {
        protected PartDetailsView partDetailsView;

        /// <summary>
        /// Upper-cased title, or an empty string when the title label has no text.
        /// </summary>
        public override string DisplayName { get => (titleLabel.Text ?? string.Empty).ToUpper(); }
        protected override string SelectedItemText { get => I18n.Other.Get("avatarSetupLabelSelected"); }

        protected override BaseAvatarPartSetupScreenController<AvatarPartItem> CreateController()
        {
            return this.AddComponent<SelectPartScreenController>();
        }

        public SelectPartScreenController Controller { get => base.Controller as SelectPartScreenController; }

        protected override void Initialize()
        {
            base.Initialize();
            partDetailsView = UIRect.Create<PartDetailsView>(avatarView.transform);
            partDetailsView.name = "partDetailsView";
            partDetailsView.Hidden = true;
            // The details view's help button opens the bike parameters dialog. The desktop
            // override also rebuilds navigation after it opens.
            partDetailsView.HelpButtonAction = ShowBikeParametersDialog;
        }

        protected virtual void ShowBikeParametersDialog()
        {
            var dialog = UIRect.Create<BikeParametersDialog>();
            dialog.AddCancelButton(I18n.General.Get("closeButton"), null);
            dialog.SetCancellable();
            dialog.SetPreferredSize();
            dialog.ShowDialog();
        }

        /// <summary>
        /// Configures the controller first, so a later LoadData sees the right category and skip
        /// flag.
        /// </summary>
        public void Set(string category, string title, bool shouldSkipLoadingItems = false)
        {
            Controller.Initialize(category, shouldSkipLoadingItems);
            titleLabel.Text = title.ToUpper();
            InitListViewAnalytics();
        }

        public override void ReloadData(System.Collections.Generic.List<AvatarPartItem> data)
        {
            // With skipping on, incoming data never reaches the list. Together with LoadData
            // returning early, the list stays unfilled, for example for PreviewItem use.
            if (Controller.SkipLoadingItems)
            {
                return;
            }
            base.ReloadData(data);
        }

        public override void SetFullScreenAvatarView(bool fullScreen)
        {
            base.SetFullScreenAvatarView(fullScreen);
            partDetailsView.Fullscreen = fullScreen;
            partDetailsView.SetBackgroundColor(avatarView.BackgroundColor);
        }

        protected override string GetSelectedItemContentId(int section, int rowIndex)
        {
            // Returns an empty string for a missing list, an out-of-range row or a null entry,
            // instead of throwing.
            if (Data is null || Data.Count <= rowIndex)
            {
                return string.Empty;
            }
            return Data[rowIndex]?.Id ?? string.Empty;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            partDetailsView.Size = avatarView.Size;
        }

        public async void PreviewItem(AvatarPartItem previewItem, CancellationToken ct = default)
        {
            // Before any await, the screen goes full-screen with the loading indicator in front.
            // SetAsLastSibling puts the indicator last among its siblings so it draws above the
            // avatar view.
            forceCloseScreen = true;
            ShowLoadingIndicator();
            SetFullScreenAvatarView(true);
            loadingIndicatorView.SetAsLastSibling();

            var currentGender = await Controller.GetCurrentUserAvatarGender();
            // When the current avatar gender's Code differs from the item's Gender, the item is
            // fetched again by Id from the controller before it is applied to the model.
            if (currentGender.Code != previewItem.Gender)
            {
                previewItem = await Controller.GetAvatarPartItemById(previewItem.Id);
            }

            await avatarView.SetupModel(Controller.GetCurrentUserAvatarSetup());
            // The current setup is applied first and the previewed part second, in white, with the
            // token passed to the part load. The full-screen button is then hidden.
            await avatarView.SetupModelPart(previewItem.Category, previewItem.Gender, previewItem.Id, Color.white, ct);
            avatarView.ShowFullScreenButton(false);
            if (previewItem.HasPhysicalProperties)
            {
                partDetailsView.Hidden = false;
                partDetailsView.Set(previewItem, Controller.InitPurchasePart);
            }
            else
            {
                partDetailsView.Hidden = true;
            }

            HideLoadingIndicator();
        }

        public override UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            if (Data.IsNullOrEmpty())
            {
                return null;
            }

            AvatarPartItem part = Data[row];
            if (!part.HasPhysicalProperties)
            {
                return base.GetItem(listView, section, row);
            }

            // Reuses a recycled frame row when one exists. Otherwise it creates one tagged with
            // the same recycle id and marked AutoDestroy.
            FrameListViewItem result = listView.GetRecycledItem("FrameListItem") as FrameListViewItem;
            if (result == null)
            {
                result = UIRect.Create<FrameListViewItem>();
                result.RecycleId = "FrameListItem";
                result.AutoDestroy = true;
            }

            SetItem(result, part);
            result.SetPart(part);
            result.SetSelectedLabel(SelectedItemText);
            ListViewPath path = new ListViewPath(section, row);
            // The selection border follows the list view's own selection state for this path.
            result.SetSelected(listView.IsItemSelected(path));
            result.SetBuyButtonAction(Controller.InitPurchasePart, part);

            return result;
        }

        public override void UpdateItem(UIListView listView, int section, int row)
        {
            if (Data.IsNullOrEmpty() || row < 0 || row >= Data.Count)
            {
                return;
            }

            AvatarPartItem part = Data[row];
            if (!part.HasPhysicalProperties)
            {
                base.UpdateItem(listView, section, row);
                return;
            }

            // Only a currently visible frame row is refreshed. Off-screen rows get their data when
            // GetItem builds them.
            FrameListViewItem item = listView.GetVisibleItem(new ListViewPath(section, row)) as FrameListViewItem;
            if (item != null)
            {
                ListViewPath path = new ListViewPath(section, row);
                item.SetSelected(listView.IsItemSelected(path));
                SetItem(item, part);
                item.SetPart(part);
                item.SetBuyButtonAction(Controller.InitPurchasePart, part);
            }
        }

        public override float GetItemHeight(UIListView listView, int section, int row)
        {
            // Every row is 252 px, frame rows and base rows alike.
            return 252f;
        }

        public override void OnItemSelected(int section, int row)
        {
            // Applies the chosen part to the model and updates the details panel. An unowned part
            // also switches to full-screen view.
            base.OnItemSelected(section, row);
            if (!Data.IsNullOrEmpty())
            {
                AvatarPartItem item = Data[row];

                Controller.SetPartToModel(item);
                SetModelPropertiesDetail(item);
                if (!item.Owned)
                {
                    SetFullScreenAvatarView(true);
                }
            }
        }

        public void SetModelPropertiesDetail(AvatarPartItem part)
        {
            // Returns early once the screen is destroyed, since the controller calls this after
            // its awaits.
            if (IsDestroyed())
            {
                return;
            }

            // A null part or one without physical properties hides the details panel. This
            // includes no match for the current id in LoadData.
            if (part == null || !part.HasPhysicalProperties)
            {
                partDetailsView.Hidden = true;
                return;
            }
            partDetailsView.Set(part, Controller.InitPurchasePart);
            partDetailsView.SetBackgroundColor(avatarView.BackgroundColor);
            partDetailsView.Hidden = false;
            partDetailsView.NeedsLayoutChildren = true;
        }
    }
}
