/*
 * Derives the app state from two forced flags and the top screen. The top screen arrives through
 * TopScreenChanged messages from the event aggregator. Other code forces InTraining or Busy, for
 * example while startup screens load. Any screen other than the dashboard reads as Busy. The
 * dashboard reads as Idle only when it shows no dialog.
 */
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Dashboard;

namespace Sydenor.UI.Sys.StateMachine
{
    [UsedImplicitly]
    public class AppStateMachine : IHandle<TopScreenChanged>, IAppStateMachine
    {
        private IScreen currentTopScreen;
        private AppState screenDefaultState;
        private bool isForcedTraining;
        private bool isForcedBusy;

        public AppStateMachine(IEventAggregator messenger)
        {
            messenger.Subscribe(this);
        }

        public void ForceTraining()
        {
            // The flags are booleans, not counters: one EaseBusy clears the flag however many
            // ForceBusy calls came before it.
            isForcedTraining = true;
        }

        public void EaseTraining()
        {
            isForcedTraining = false;
        }

        public void ForceBusy()
        {
            isForcedBusy = true;
        }

        public void EaseBusy()
        {
            isForcedBusy = false;
        }

        /// <summary>
        /// Checks run in order: forced training, forced busy, no top screen yet, a non-dashboard
        /// screen, then the dashboard's dialogs. Example: a dashboard BaseScreen with an active
        /// dialog gives Busy, and the same screen without one gives Idle.
        /// </summary>
        public AppState GetCurrentState()
        {
            if (isForcedTraining)
            {
                return AppState.InTraining;
            }

            if (isForcedBusy)
            {
                return AppState.Busy;
            }

            if (currentTopScreen == null)
            {
                return AppState.Busy;
            }

            if (screenDefaultState != AppState.Unspecified)
            {
                return screenDefaultState;
            }

            // Idle unless the top screen is a BaseScreen with an active dialog or a UitkScreen
            // whose CurrentDialog is set.
            if (currentTopScreen is not BaseScreen {HasActiveDialog: true} &&
                currentTopScreen is not UitkScreen {CurrentDialog: not null})
            {
                return AppState.Idle;
            }

            return AppState.Busy;
        }

        public void Handle(TopScreenChanged message)
        {
            currentTopScreen = message.Screen;
            // Only the dashboard leaves its state to its dialogs; any other screen on top is Busy, so the startup
            // screens, pop-ups and pending links wait until the user is back on the dashboard.
            screenDefaultState = message.Screen is DashboardContentScreen ? AppState.Unspecified : AppState.Busy;
        }
    }
}
