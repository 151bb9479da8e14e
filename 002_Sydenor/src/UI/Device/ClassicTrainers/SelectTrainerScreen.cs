/*
 * Lets the user pick a classic trainer in two steps: first a brand list, then a list of that
 * brand's trainer names. Initialize builds both lists and starts LoadTrainers. LoadTrainers
 * fetches trainer parameters from TrainerManager, keeps only classic trainers and fills the brand
 * list with their distinct, sorted brands. Selecting a brand filters the stored parameters into
 * the second list. Selecting a trainer passes the brand selected at that moment and the trainer
 * name to TrainerSelected. A failed load shows an error toast whose retry button runs LoadTrainers
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Device.ClassicTrainers
{
    /// <summary>
    /// Classic trainer choice: brands on the left, the chosen brand's trainers on the right. Picking
    /// a trainer hands its brand and name to TrainerSelected.
    /// </summary>
    public class SelectTrainerScreen : BaseScreen
    {
        private DevicesTitleView titleView;
        private UIListView brandsListView;
        private UIListView trainersListView;
        private UIWaitingIndicatorView waitingIndicator;
        /// <summary>
        /// Parameters from the last successful load, which ShowTrainers filters by brand. The list
        /// stays empty until a load succeeds, so brand rows can't exist before it is filled.
        /// </summary>
        private List<ClassicTrainerParameters> trainers = new();

        public Action<string, string> TrainerSelected { get; set; }

        public static SelectTrainerScreen CreateScreen(Action<string, string> trainerSelected)
        {
            var screen = CreateScreen<SelectTrainerScreen, SelectTrainerScreen>();
            screen.TrainerSelected = trainerSelected;
            return screen;
        }

        protected override void Initialize()
        {
            base.Initialize();
            CreateBackgroundImage();
            CloseOnEscape = true;

            titleView = UIRect.Create<DevicesTitleView>(transform, "titleView");
            titleView.CloseButtonAction = Close;
            titleView.SetTitle(I18n.Settings.Get("classicTrainersSetupTrainer", true));

            brandsListView = CreateList("brandsListView", new BrandsListViewDataSource(), new Vector4(16, 0, 0, 16));
            brandsListView.OnItemSelected.AddListener((_, row) => ShowTrainers(row));
            trainersListView = CreateList("trainersListView", new TrainersListViewDataSource(), new Vector4(0, 16, 16, 0));
            // The brand is read back from the brand list's current selection when a trainer is
            // picked, so it is null if no brand row is selected then.
            trainersListView.OnItemSelected.AddListener((_, row) =>
                TrainerSelected?.Invoke(SelectedBrand, ((TrainersListViewDataSource)trainersListView.DataSource).Data[row]));

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>("waitingIndicator");
            // The indicator covers the brand list, the list that the load fills.
            waitingIndicator.SetTarget(brandsListView);
            LoadTrainers();
        }

        private UIListView CreateList(string name, IListViewDataSource dataSource, Vector4 cornerRadius)
        {
            var list = UIRect.Create<UIListView>(transform, name);
            // Both lists are 447 wide, and their height is 466 on mobile and 616 elsewhere.
            list.Size = new Vector2(447, global::PeldaRia.UI.Util.Platform.IsMobile ? 466 : 616);
            list.CornerRadius = cornerRadius;
            list.BackgroundColor = Colors.White25;
            list.DataSource = dataSource;
            list.SetScrollbarThickness(6f);
            ScrollViewFactory.SetStyle(list);
            return list;
        }

        private string SelectedBrand
        {
            get
            {
                var brands = ((BrandsListViewDataSource)brandsListView.DataSource).Data;
                // Scans the rows of section 0 for the first selected one. The default of -1 keeps
                // "nothing selected" apart from row 0, and -1 makes the property return null.
                var row = Enumerable.Range(0, brands.Count).FirstOrDefault(r => brandsListView.IsItemSelected(new ListViewPath(0, r)), -1);
                return row < 0 ? null : brands[row];
            }
        }

        /// <summary>
        /// async void so it can also serve as the toast's retry callback; all exceptions are caught inside.
        /// </summary>
        private async void LoadTrainers()
        {
            waitingIndicator.Show();
            try
            {
                var parameters = await IoC.Get<TrainerManager>().GetClassicTrainersParametersAsync();
                // A destroyed Unity object compares equal to null, so this stops if the screen was
                // closed while the fetch was awaited.
                if (this == null)
                {
                    return;
                }

                // Brands are distinct and in the default string order, e.g. loaded brands B, A, B
                // give the rows A, B.
                trainers = parameters.Where(p => p.IsClassicTrainer).ToList();
                ((BrandsListViewDataSource)brandsListView.DataSource).Data = trainers.Select(p => p.Brand).Distinct().OrderBy(b => b).ToList();
                brandsListView.ReloadData();
            }
            catch (Exception e)
            {
                log.Error(e, "Trainers load failed");
                var toast = new Toast(I18n.Settings.Get("classicTrainersSynchronizationFailed", true), Common.Styles.ToastStyle.Error);
                toast.AddButton(new UIToolkit.Common.Dialogs.SimpleUitkDialog.ButtonDefinition(
                    UIToolkit.Common.Dialogs.SimpleUitkDialog.ButtonStyle.Highlight, I18n.General.Get("tryAgainButton", true), LoadTrainers, true));
                toast.Show();
            }
            finally
            {
                // The indicator is hidden after both success and failure, but it is not touched
                // once the screen has been destroyed.
                if (this != null)
                {
                    waitingIndicator.Hide();
                }
            }
        }

        private void ShowTrainers(int brandRow)
        {
            var brand = ((BrandsListViewDataSource)brandsListView.DataSource).Data[brandRow];
            // The trainer selection is cleared before the data is swapped, so a row index chosen
            // under the previous brand is not left selected in the new list.
            trainersListView.DeselectAllItems();
            ((TrainersListViewDataSource)trainersListView.DataSource).Data = trainers.Where(p => p.Brand == brand).Select(p => p.Name).Distinct().ToList();
            trainersListView.ReloadData();
            // The brand list is reloaded as well, so its rows are rebuilt after the selection
            // changed.
            brandsListView.ReloadData();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Brands end at the horizontal centre and trainers start there, both under the title.
            brandsListView.Layout(0.5f, 0f, 1f, 0f, 0f, titleView.GetHeight(), 0f, 0f);
            trainersListView.Layout(0.5f, 0f, 0f, 0f, 0f, titleView.GetHeight(), 0f, 0f);
        }
    }
}
