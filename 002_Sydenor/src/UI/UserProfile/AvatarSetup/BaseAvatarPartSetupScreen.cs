/*
 * Provides a generic list screen for choosing one avatar part of type T, with an avatar preview, a
 * vertical color slider and purchase dialogs. The screen is its own list data source and passes
 * user actions (item selection, color changes, purchases, retries) to a controller that the
 * subclass creates in Awake. The controller sends results back through ReloadData,
 * SetSelectedItem, the SetModelPart methods and the color slider setters. The avatar, list and
 * slider are shown or hidden again whenever the loading indicator or error view appears or goes
 * away, and either one hides all of them. Passing null data shows an error view whose button
 * removes it and asks the controller to retry.
 */
using Sydenor.Backend.Translation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.Analytics;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Sys.RemoteAnalytics.Model;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.UserProfile.AvatarSetup.Common;
using Sydenor.UI.UserProfile.AvatarSetup.ColorSlider;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    /// <summary>
    /// Subclasses supply the controller and the selected-label text, and may replace the color
    /// slider, the item binding and the analytics ids.
    /// </summary>
    public abstract class BaseAvatarPartSetupScreen<T> : BaseAvatarSetupScreen, IListViewDataSource where T : IAvatarSetupListData
    {
        protected UIColorSlider colorSlider;
        protected ErrorView errorView;

        /// <summary>
        /// Row of the current selection in the single section; -1 means no selection, and then
        /// ScrollToSelectedItem does nothing.
        /// </summary>
        private int selectedIndex = -1;
        
        protected abstract string SelectedItemText { get; }
        /// <summary>
        /// Null means loading failed, in which case ReloadData shows the error view; row counts and
        /// item binding read this list by row index.
        /// </summary>
        protected List<T> Data { get; private set; }

        /// <summary>
        /// Null if the content view is not a UIListView; CreateContentView here always builds one.
        /// </summary>
        public UIListView ListView => contentScrollView as UIListView;

        public BaseAvatarPartSetupScreenController<T> Controller { get; protected set; }

        protected abstract BaseAvatarPartSetupScreenController<T> CreateController();

        protected virtual UIColorSlider CreateColorSlider()
        {
            return UIRect.Create<AvatarSetupColorSlider>(transform);
        }

        #region UIView overrides

        protected override void Awake()
        {
            base.Awake();
            
            // Created in Awake so the controller exists before Initialize wires the slider's
            // ColorChanged callback to it.
            Controller = CreateController();
        }
        
        protected override void Initialize()
        {
            base.Initialize();
            
            colorSlider = CreateColorSlider();
            colorSlider.name = "colorSlider";

            // User moves on the slider go straight to the controller; SetColorSelectorValue
            // detaches this callback for a moment so changes made in code do not come back as user
            // input.
            colorSlider.ColorChanged = Controller.SelectedColorChanged;
            colorSlider.Direction = Slider.Direction.TopToBottom;
            colorSlider.BackgroundThickness = 16;
            colorSlider.HandleSize = 40;
            colorSlider.SetColors(Color.black);
            // Starts hidden; SetColorSliderVisibility decides later whether it is shown.
            colorSlider.Active = false;
        }

        protected override UIScrollView CreateContentView()
        {
            var listView = UIRect.Create<UIListView>(transform);
            listView.name = "list";
            // The screen answers all section, row, header and item queries itself through the data
            // source region below.
            listView.DataSource = this;
            listView.OnItemSelected.AddListener(OnItemSelected);
            listView.AllowsSelection = true;
            listView.AllowsMultipleSelection = false;
            
            // Removes the list's vertical scroll bar object, so the list is shown without one.
            GameObject.Destroy(listView.VerticalScrollBar.gameObject);
            return listView;
        }

        #endregion

        #region Set

        public virtual void ShowCoinsNeededDialog()
        {
            var coinsNeededDialog = UIRect.Create<Design3Dialog>();
            coinsNeededDialog.SetTitle(I18n.Other.Get("profileMoreCoinsNeededHeader"));
            coinsNeededDialog.SetMessage(I18n.Other.Get("profileMoreCoinsDescription"));
            coinsNeededDialog.AddCancelButton(I18n.General.Get("closeButton"));
            coinsNeededDialog.SetCancellable();
            coinsNeededDialog.ShowDialog();
        }

        /// <summary>
        /// The buy button first hides the dialog, then awaits the controller's purchase and shows a
        /// success or failure toast depending on the returned bool.
        /// </summary>
        public virtual void ShowConfirmPurchaseDialog(AvatarPartItem part)
        {
            var confirmPurchaseDialog = UIRect.Create<Design3Dialog>();
            confirmPurchaseDialog.SetTitle(I18n.Other.Get("profileConfirmPurchaseHeader"));
            confirmPurchaseDialog.SetMessage(string.Format(I18n.Other.Get("profileConfirmPurchaseDescription", part.Price.Value)));
            confirmPurchaseDialog.AddCancelButton(I18n.General.Get("cancelButton"));

            var buyButton = confirmPurchaseDialog.AddButton(I18n.Other.Get("profileConfirmPurchaseButton"),
                action: null, id: "confirmPurchase");
            buyButton.AsyncAction = async () =>
            {
                confirmPurchaseDialog.HideDialog();

                var purchased = await Controller.ConfirmPurchasePart(part);
                if (purchased)
                {
                    var successToast = new Toast(I18n.General.Get("purchaseSuccessful"),
                        ToastStyle.Success);
                    successToast.Show();
                }
                else
                {
                    var failToast = new Toast(I18n.General.Get("purchaseFailed"),
                        ToastStyle.Error);
                    failToast.Show();
                }
            };

            buyButton.Spinner();

            confirmPurchaseDialog.SetCancellable();
            confirmPurchaseDialog.ShowDialog();
        }

        public override void SetFullScreenAvatarView(bool fullScreen)
        {
            base.SetFullScreenAvatarView(fullScreen);

            // Full-screen mode is one of the slider's visibility conditions, so visibility is
            // checked again after the base call updates isFullScreenAvatarView.
            SetColorSliderVisibility();
        }

        public void SetColorSliderSelectedColor(Color color)
        {
            // Ignored while the slider is hidden, so a color pushed during loading, an error or
            // full-screen mode is not applied to it.
            if (!colorSlider.Active)
            {
                return;
            }
            
            SetColorSelectorValue(color);
        }

        /// <summary>
        /// With gradient true the colors go to SetGradient, otherwise to SetColors.
        /// </summary>
        public void SetColorSliderColors(Color[] colors, bool gradient)
        {
            if (gradient)
            {
                colorSlider.SetGradient(colors);
            }
            else
            {
                colorSlider.SetColors(colors);
            }
        }
        public void SetColorSliderVisibility()
        {
            // Shown only when the controller allows color changes, the avatar is not full screen,
            // and neither a loading indicator nor an error view exists; if any one of these fails,
            // the slider is hidden.
            colorSlider.Active =
                Controller.AllowsColorChange &&
                !isFullScreenAvatarView &&
                loadingIndicatorView == null &&
                errorView == null;
        }

        #endregion

        /// <summary>
        /// Records the row even when Data is empty, then reports the item's Id to the controller;
        /// section is not used because the list has one section.
        /// </summary>
        public virtual void OnItemSelected(int section, int row)
        {
            selectedIndex = row;
            
            if (Data.IsNullOrEmpty())
            {
                return;
            }

            var item = Data[row];
            Controller.SelectedItemChanged(item.Id);
        }

        public async Task SetModelPart(string category, string gender, string partId, Color color)
        {
            await avatarView.SetupModelPart(category, gender, partId, color);
        }

        public void SetModelPartColor(string category, Color color)
        {
            avatarView.SetModelPartColor(category, color);
        }

        public void SetBodyColoredPartsColor(Color color)
        {
            avatarView.SetBodyColoredPartsColor(color);
        }

        /// <summary>
        /// Content id for analytics is the row item's ToString(), or empty when Data is null, the
        /// item is null or the row is past the end; with 3 items, rowIndex 3 gives an empty string.
        /// </summary>
        protected virtual string GetSelectedItemContentId(int section, int rowIndex)
        {
            if (Data == null || Data.Count <= rowIndex)
            {
                return string.Empty;
            }
            
            return Data[rowIndex]?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// The id puts the controller's category, passed through TextUtils.FirstCharToUpper,
        /// between "Select" and "_SelectItem", so each part category reports its own id.
        /// </summary>
        protected virtual AnalyticsComponentButtonId GetListAnalyticsId()
        {
            return new AnalyticsComponentButtonId("Select" + 
                                                  TextUtils.FirstCharToUpper(Controller.CategoryId) + "_SelectItem",
                                                  "BaseAvatarSetupScreen_ContentListView");
        }
        
        public void ScrollToSelectedItem()
        {
            if (selectedIndex == -1)
            {
                return;
            }

            // Section is always 0 because GetSectionCount returns 1.
            var listViewPath = new ListViewPath(0, selectedIndex);
            ListView.ScrollToPath(listViewPath, 0.5f, false);
        }

        public void SetColorSelectorValue(Color color)
        {
            if (colorSlider == null)
            {
                return;
            }
            
            // Saves and clears the callback so that setting ColorValue below does not call
            // Controller.SelectedColorChanged, then restores it so user input still works; layout
            // and the background texture are updated before the value is set.
            var tmpColorChanged = colorSlider.ColorChanged;
            colorSlider.ColorChanged = null;
            colorSlider.LayoutChildrenIfNeeded();
            colorSlider.UpdateBackgroundTextureIfNeeded();
            colorSlider.ColorValue = color;
            colorSlider.ColorChanged = tmpColorChanged;
        }

        public virtual void ReloadData(List<T> data)
        {
            // Data is stored even when null, so GetRowCount returns 0 and GetItem returns null
            // while the error view is shown.
            Data = data;

            if (data == null)
            {
                ShowErrorView();
                return;
            }

            // The error view is hidden before the reload so the list is visible again when its
            // rows are rebuilt.
            HideErrorView();
            ListView.ReloadData();
        }

        /// <summary>
        /// -1 clears every selection; any other index selects that row in section 0 and is kept for
        /// ScrollToSelectedItem.
        /// </summary>
        public void SetSelectedItem(int index)
        {
            selectedIndex = index;
            if (index == -1)
            {
                ListView.DeselectAllItems();
                return;
            }
            
            var listViewPath = new ListViewPath(0, index);
            ListView.SelectItem(listViewPath);
        }

        public override void ShowLoadingIndicator(string message = null, Action cancelAction = null)
        {
            base.ShowLoadingIndicator(message, cancelAction);
            
            // Showing the loading indicator hides the avatar, list and slider; hiding it shows
            // them again unless an error view exists.
            UpdateContentVisibility();
        }

        public override void HideLoadingIndicator()
        {
            base.HideLoadingIndicator();
            
            UpdateContentVisibility();
        }

        /// <summary>
        /// Returns early if an error view already exists, so repeated null reloads create only one.
        /// Its button removes the view and then calls OnTryAgainButtonClick.
        /// </summary>
        protected virtual void ShowErrorView()
        {
            if (errorView != null)
            {
                return;
            }

            errorView = UIRect.Create<ErrorView>(transform);
            errorView.SetButtonAction(() =>
            {
                HideErrorView();
                OnTryAgainButtonClick();
            });

            errorView.TrimSize();

            UpdateContentVisibility();

            // Marks the layout as dirty so LayoutChildren centers the new error view.
            NeedsLayoutChildren = true;
        }

        protected virtual void HideErrorView()
        {
            if (errorView != null)
            {
                // Destroying the view and nulling the field is what makes UpdateContentVisibility
                // and SetColorSliderVisibility treat the error as gone.
                Destroy(errorView.gameObject);
                errorView = null;
            }
            
            UpdateContentVisibility();
            
            NeedsLayoutChildren = true;
        }

        protected virtual void OnTryAgainButtonClick()
        {
            Controller.RetryLoadData();
        }

        /// <summary>
        /// The one place where content visibility is worked out from the loading indicator and the
        /// error view.
        /// </summary>
        private void UpdateContentVisibility()
        {
            var hidden = loadingIndicatorView != null || errorView != null;
            avatarView.Hidden = hidden;
            ListView.Hidden = hidden;
            
            SetColorSliderVisibility();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (colorSlider != null)
            {
                // The slider spans the avatar's height, starts at its top, and is centered
                // horizontally on the back button.
                colorSlider.Length = avatarView.Height;
                colorSlider.Top = avatarView.Top;
                colorSlider.CenterX = backButton.CenterX;
            }

            if (errorView != null)
            {
                errorView.Center = Size / 2;
            }
        }

        /// <summary>
        /// Ties the list's interaction analytics to this screen's button id and to
        /// GetSelectedItemContentId for the content of each row.
        /// </summary>
        protected global::PeldaRia.UI.Analytics.Basic.InteractionAnalyticsEventDataCollector InitListViewAnalytics()
        {
            return (contentScrollView as UIListView)
                .GetListInteractionAnalytics()
                .Init(GetListAnalyticsId(), GetSelectedItemContentId);
        }

        #region UIListViewDataSource

        /// <summary>
        /// Returns a new empty placeholder rect, which together with GetHeaderHeight's fixed 192
        /// leaves space above the rows.
        /// </summary>
        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = false;
			
            var header = UIRect.Create<UIRect>();
            header.name = "dummyHeader";
			                
            return header;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 192;   
        }

        /// <summary>
        /// Reuses an item recycled under "PartListItem" or creates one; the selected label is set
        /// only when an item is created. Every call binds the fields, selection state and buy
        /// action again for the given row.
        /// </summary>
        public virtual UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            if (Data.IsNullOrEmpty()) return null;
			
            var item = listView.GetRecycledItem("PartListItem") as PartListViewItem;
            if (item == null)
            {
                item = UIRect.Create<PartListViewItem>();
                item.RecycleId = "PartListItem";
                item.AutoDestroy = true;

                item.SetSelectedLabel(SelectedItemText);
            }
            
            var path = new ListViewPath(section, row);

            SetItem(item, Data[row]);
            item.SetSelected(listView.IsItemSelected(path));
            // The buy button passes this row's data to Controller.InitPurchasePart.
            item.SetBuyButtonAction(Controller.InitPurchasePart, Data[row]);
		    
            return item;
        }

        public virtual float GetItemHeight(UIListView listView, int section, int row)
        {
            return 200;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return Data?.Count ?? 0;
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        /// <summary>
        /// Refreshes only an item that is visible at this path; rows off screen are bound by
        /// GetItem when they come into view.
        /// </summary>
        public virtual void UpdateItem(UIListView listView, int section, int row)
        {
            var path = new ListViewPath(section, row);
            
            var item = listView.GetVisibleItem(path) as PartListViewItem;
            if (item != null)
            {
                SetItem(item, Data[row]);
                item.SetSelected(listView.IsItemSelected(path));
                item.SetBuyButtonAction(Controller.InitPurchasePart, Data[row]);
            }
        }

        #endregion

        /// <summary>
        /// Copies the display fields common to every IAvatarSetupListData item onto a list item.
        /// </summary>
        protected void SetItem(PartListViewItem item, IAvatarSetupListData data)
        {
            item.SetImage(data.IconUrl);
            item.SetTitle(data.Title);
            item.SetDescription(data.Description);
            item.SetOwned(data.Owned);
            item.SetPrice(data.Price);
        }
    }
}
