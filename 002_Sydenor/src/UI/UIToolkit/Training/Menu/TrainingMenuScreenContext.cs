/*
 * Describes which training-menu entries exist and how each behaves, as a set of per-entry
 * descriptors that a menu screen can read. Plain buttons carry a click action, optional
 * replacement text, an enable check and a new-item check. Toggles carry a getter and setter pair
 * for their boolean state, plus an enable check. Every entry starts as a hidden descriptor, so a
 * caller shows one by assigning a new instance built with display set to true.
 */
using System;

namespace Sydenor.UI.UIToolkit.Training.Menu
{
    public class TrainingMenuScreenContext
    {
        /// <summary>
        /// Display has a private setter, so an entry cannot be revealed in place; the whole
        /// descriptor must be swapped for one constructed with display: true.
        /// </summary>
        public TrainingMenuScreenContextButton SettingsButton { get; set; } = new(display: false);
        public TrainingMenuScreenContextButton PauseButton { get; set; } = new(display: false);
        public TrainingMenuScreenContextButton ResumeButton { get; set; } = new(display: false);
        public TrainingMenuScreenContextButton EndButton { get; set; } = new(display: false);
        public TrainingMenuScreenContextButton SensorsButton { get; set; } = new(display: false);
        public TrainingMenuScreenContextButton FindRiderButton { get; set; } = new(display: false);
        public TrainingMenuScreenContextButton CustomizeButton { get; set; } = new(display: false);

        public TrainingMenuScreenContextButton EditPacePartners { get; set; } = new(display: false);

        public TrainingMenuScreenContextToggleButton HideInterfaceToggle { get; set; } = new(display: false);
        public TrainingMenuScreenContextToggleButton FocusModeToggle { get; set; } = new(display: false);
        public TrainingMenuScreenContextToggleButton DetailedStatsToggle { get; set; } = new(display: false);
        public TrainingMenuScreenContextToggleButton FollowFirstRiderToggle { get; set; } = new(display: false);
        public TrainingMenuScreenContextToggleButton MapViewKeepNorthUpToggle { get; set; } = new(display: false);
    }

    public class TrainingMenuScreenContextToggleButton
    {
        public TrainingMenuScreenContextToggleButton(bool display = true)
        {
            Display = display;
        }
        /// <summary>
        /// GetValue reads the current state and SetValue writes a new one; both start null and are
        /// left to the caller to supply.
        /// </summary>
        public Func<bool> GetValue { get; set; }
        public Action<bool> SetValue { get; set; }
        public bool Display { get; private set; }
        public Func<bool> Enable  { get; set; }
    }

    public class TrainingMenuScreenContextButton
    {
        public TrainingMenuScreenContextButton(bool display = true, Action onClick = null)
        {
            Display = display;
            OnClick = onClick;
        }

        public Action OnClick { get; set; }
        public string OverrideText { get; set; }
        public bool Display { get; private set; }
        public Func<bool> Enable { get; set; }

        public Func<bool> ShowNewIndicator { get; set; }
    }
}
