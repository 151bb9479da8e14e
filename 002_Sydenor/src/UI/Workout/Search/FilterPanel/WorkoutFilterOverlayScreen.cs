/*
 * Overlay screen for the workout filter panel: SetFilterData passes the data and setup on to the
 * panel, and when the base screen raises FilterSubmitted, the panel's current filter data goes to
 * the optional OnFilterChanged callback.
 */
using System;
using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.Workout.Search;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Search.FilterPanel;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using static Sydenor.Backend.Translation.I18n;

namespace Sydenor.UI.Workout.Search.FilterPanel
{
    public class WorkoutFilterOverlayScreen : FilterOverlayScreen<WorkoutFilterPanelView>
    {
        public Action<WorkoutFilterData> OnFilterChanged;

        public void SetFilterData(WorkoutFilterData data, WorkoutFilterSetup setup)
        {
            filtersPanelView.SetData(data, setup);
        }
        
        protected override void Initialize()
        {
            base.Initialize();
            FilterSubmitted += () => OnFilterChanged?.Invoke(filtersPanelView.FilterData);
        }
    }
}
