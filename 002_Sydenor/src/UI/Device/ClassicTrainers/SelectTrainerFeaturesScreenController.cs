/*
 * Loads classic-trainer parameter records asynchronously on Start, keeps those matching the brand
 * and name of the helper given through SetTrainer, and derives the trainer's resistance levels
 * from them. It fills the features list (resistance level when any level exists, then wheel size)
 * and, whenever a feature row is chosen, fills the values list with that feature's options and
 * preselects the helper's current value. Picking a value writes it to both the feature row and the
 * helper, and once every required value is set the screen's continue button is enabled. Continue
 * stores the matching record in the helper and passes it to OkAction; back invokes CancelAction.
 * SetTrainer must run before Start, since loading reads the helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Tire;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.UI;
using PeldaRia.UI.ListView;


namespace Sydenor.UI.Device.ClassicTrainers
{
    public class SelectTrainerFeaturesScreenController : AppScreenController
    {
        private TrainerManager trainerManager;
        private List<ClassicTrainerParameters> trainers;
        private ClassicTrainerHelper trainerHelper;
        private SelectTrainerFeaturesScreen screen;
        public Action<ClassicTrainerHelper> OkAction;
        public Action CancelAction;
        /// <summary>
        /// Starts as WheelSize and becomes ResistanceLevel in SetFeaturesList when the trainer has
        /// levels.
        /// </summary>
        public TrainerFeatureType SelectedFeatureType { get; private set; } = TrainerFeatureType.WheelSize;

        /// <summary>
        /// Set to null by SetResistanceLevels when the trainer has no levels; before loading
        /// completes it is an empty list, which still counts as supported.
        /// </summary>
        private List<string> resistanceLevels = new List<string>();

        protected override void Awake()
        {
            base.Awake();
            trainerManager = Caliburn.Micro.IoC.Get<TrainerManager>();
            screen = GetComponent<SelectTrainerFeaturesScreen>();
        }

        protected override void Start()
        {
            base.Start();
            LoadTrainers();
        }

        /// <summary>
        /// async void, so every failure is caught here; the toast's retry button re-enters this
        /// same method.
        /// </summary>
        private async void LoadTrainers()
        {
            screen.SetProgress(true);

            try
            {
                var parameters = await trainerManager.GetClassicTrainersParametersAsync();

                // The component may be destroyed while the request is pending; stop before
                // touching the lists.
                if (IsDestroyed)
                {
                    return;
                }

                trainers = parameters.Where(data => data.IsClassicTrainer && data.Name == trainerHelper.Name && data.Brand == trainerHelper.Brand).ToList();

                // No record for this brand and name: log it and leave through CancelAction.
                if (trainers.Count == 0)
                {
                    log.Error("Trainer {Brand} {Name} not found", trainerHelper.Brand, trainerHelper.Name);
                    NavigateBack();
                    return;
                }

                // Levels must be resolved first because SetFeaturesList checks
                // ResistanceLevelSupported; row 0 is then the resistance-level row when levels
                // exist, otherwise the wheel-size row.
                SetResistanceLevels();
                SetFeaturesList();
                FeatureSelectionChanged(0, 0);
            }
            catch (Exception e)
            {
                log.Error("Trainers load failed", e);
                
                var toast = new Toast(I18n.Settings.Get("classicTrainersSynchronizationFailed", true), Common.Styles.ToastStyle.Error);
                toast.AddButton(new SimpleUitkDialog.ButtonDefinition(
                    SimpleUitkDialog.ButtonStyle.Highlight,
                    I18n.General.Get("tryAgainButton", true),
                    LoadTrainers,
                    true));
                
                toast.Show();
            }
            finally
            {
                // Runs on success, failure and the early returns, so the indicator is always
                // hidden once this attempt ends.
                screen.SetProgress(false);
            }
        }

        public bool ResistanceLevelSupported => resistanceLevels != null;
        private void CheckAndPerformAllFeaturesSelected()
        {
            // Example: levels ["1","2"], no level chosen and a tire size set keeps continue
            // disabled; a trainer without levels needs only a tire size.
            if ((!ResistanceLevelSupported || !String.IsNullOrEmpty(trainerHelper.ResistanceLevel)) && trainerHelper.TireSize != null)
            {
                screen.FeaturesSelected();
            }
        }

        private void SetFeaturesList()
        {
            var features = new List<TrainerFeature>();

            if (ResistanceLevelSupported)
            {
                var resistanceLevelSetting = new TrainerFeature(TrainerFeatureType.ResistanceLevel, I18n.Settings.Get("classicTrainersResistanceLevel", true), trainerHelper.ResistanceLevel);
                features.Add(resistanceLevelSetting);
                SelectedFeatureType = TrainerFeatureType.ResistanceLevel;
            }

            // The value is null while no tire size has been chosen.
            var wheelSizeSetting = new TrainerFeature(TrainerFeatureType.WheelSize, I18n.Settings.Get("classicTrainersWheelSize", true), trainerHelper.TireSize?.Name);
            features.Add(wheelSizeSetting);

            (screen.FeaturesListView.DataSource as FeaturesListViewDataSource).Data = features;
            
            CheckAndPerformAllFeaturesSelected();
        }

        private void SetLevelsListValues()
        {
            int valueIndex;
            if (SelectedFeatureType == TrainerFeatureType.ResistanceLevel)
            {
                (screen.LevelsListView.DataSource as LevelsListViewDataSource).Data = resistanceLevels;
                // -1 when the helper has no level or its level is not in the list, which deselects
                // every row below.
                valueIndex = GetPreselectedResistanceLevel(resistanceLevels);
            }
            else
            {
                // Wheel-size options are the TireSizeHelper names in their defined order.
                var tireSizes = TireSizeHelper.TireSizes.Select(ts => ts.Name).ToList();
                (screen.LevelsListView.DataSource as LevelsListViewDataSource).Data = tireSizes;
                valueIndex = GetPreselectedWheelSize(tireSizes);
            }
            
            // Selection is set before ReloadData so the rows are rebuilt with the new highlight.
            if (valueIndex >= 0)
            {
                screen.LevelsListView.SelectItem(new ListViewPath(0, valueIndex));
            }
            else
            {
                screen.LevelsListView.DeselectAllItems();
            }
            screen.LevelsListView.ReloadData();
        }

        public void NavigateBack()
        {
            CancelAction?.Invoke();
        }

        public void Continue()
        {
            // First record whose brand and name match and, when the trainer has levels, whose
            // level equals the chosen one; null if none matches.
            trainerHelper.ClassicTrainerParameters = trainers.FirstOrDefault(data => data.Brand == trainerHelper.Brand && data.Name == trainerHelper.Name && (resistanceLevels == null || data.ResistanceLevel == trainerHelper.ResistanceLevel));
            OkAction?.Invoke(trainerHelper);
        }
        
        private List<string> GetTrainerResistanceLevels()
        {
            // Sorted with the default string comparison, so ["3","1","10"] becomes ["1","10","3"];
            // duplicates are kept, and the result is null when trainers has not been loaded.
            return trainers?.Where(t => t.ResistanceLevel != null).OrderBy(t => t.ResistanceLevel).Select(t => t.ResistanceLevel).ToList();
        }
        
        public void SetTrainer(ClassicTrainerHelper trainerHelper)
        {
            this.trainerHelper = trainerHelper;
            // The title reads "Brand Name", joined by one space.
            screen.SetSelectedTrainerName($"{trainerHelper.Brand} {trainerHelper.Name}");
        }
        
        private void SetResistanceLevels()
        {
            var resistanceLevelsList = GetTrainerResistanceLevels();
            // An empty level list is stored as null, which marks resistance level as unsupported.
            resistanceLevels = resistanceLevelsList.Any() ? resistanceLevelsList : null;
            // A level already on the helper is kept; otherwise a trainer with exactly one level,
            // e.g. ["5"], gets "5" preselected.
            if (trainerHelper.ResistanceLevel == null)
            {
                if (resistanceLevels?.Count == 1)
                {
                    trainerHelper.ResistanceLevel = resistanceLevels[0];
                }
            }
        }
        
        public void FeatureValueSelectionChanged(int section, int row)
        {
            // row indexes the values list, whose data is either the resistance levels or the
            // tire-size names depending on SelectedFeatureType.
            var itemValue = (screen.LevelsListView.DataSource as LevelsListViewDataSource).Data[row];
            var data = (screen.FeaturesListView.DataSource as FeaturesListViewDataSource).Data;
            
            if (SelectedFeatureType == TrainerFeatureType.ResistanceLevel)
            {
                var feature = data.FirstOrDefault(feature => feature.TrainerFeatureType == TrainerFeatureType.ResistanceLevel);
                if (feature != null)
                {
                    feature.SelectedValue = itemValue;
                }

                trainerHelper.ResistanceLevel = itemValue;
            }
            else
            {
                // The only other feature row is wheel size.
                var feature = data.FirstOrDefault(feature => feature.TrainerFeatureType != TrainerFeatureType.ResistanceLevel);
                if (feature != null)
                {
                    feature.SelectedValue = itemValue;
                }

                // Names are matched ignoring case; TireSize becomes null when no size has that
                // name.
                trainerHelper.TireSize = TireSizeHelper.TireSizes.FirstOrDefault(size => size.Name.Equals(itemValue, StringComparison.OrdinalIgnoreCase));
            }

            // Both lists are reloaded so the feature row shows the new value and the values list
            // shows the new selection.
            screen.FeaturesListView.ReloadData();
            screen.LevelsListView.ReloadData();
            
            CheckAndPerformAllFeaturesSelected();
        }
        
        public void FeatureSelectionChanged(int section, int row)
        {
            // row indexes the features list data, whose order is set in SetFeaturesList.
            var feature = (screen.FeaturesListView.DataSource as FeaturesListViewDataSource).Data[row];
            
            SelectedFeatureType = feature.TrainerFeatureType;
            screen.SetSelectedFeature(feature.FeatureName);
            
            screen.FeaturesListView.ReloadData();
            SetLevelsListValues();
        }

        private int GetPreselectedResistanceLevel(List<string> levels)
        {
            if (trainerHelper.ResistanceLevel == null)
            {
                return -1;
            }

            // -1 when the stored level is not among the loaded levels.
            return levels.IndexOf(trainerHelper.ResistanceLevel);
        }

        private int GetPreselectedWheelSize(List<string> tireSizes)
        {
            if (trainerHelper.TireSize == null)
            {
                return -1;
            }
            
            return tireSizes.IndexOf(trainerHelper.TireSize.Name);
        }
        
    }
}
