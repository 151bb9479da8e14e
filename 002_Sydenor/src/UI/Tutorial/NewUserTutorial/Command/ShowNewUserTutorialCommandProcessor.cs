/*
 * Handles ShowNewUserTutorialCommand by building a NewUserTutorialScreen from the tutorial's view
 * model, wiring its two end events and pushing it onto the screen stack. The complete event closes
 * the screen, returns to the dashboard home tab and then runs the command's callback. The finish
 * event closes it and moves on to the screen named by NavigateToScreenType. With no screen on top,
 * the command is dropped with a warning.
 */
#nullable enable

using Sydenor.Backend.ContentProvider;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.AppCommand;
using PeldaRia.Logging;
using PeldaRia.UI;
using NLog;

namespace Sydenor.UI.Tutorial.NewUserTutorial.Command
{
    public class ShowNewUserTutorialCommandProcessor : AppCommandProcessorBase<ShowNewUserTutorialCommand>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        public override void Process(ShowNewUserTutorialCommand command)
        {
            // With no top screen the command is ignored: no tutorial screen is created and
            // TutorialCompleted is never invoked.
            if (Screens.TopScreen == null)
            {
                Log.Warn("Unable to process tutorial command: No capable screen found!");
                return;
            }
            
            ProcessShowCommand(command);
        }

        private void ProcessShowCommand(ShowNewUserTutorialCommand showCommand)
        {
            var tutorialScreen = UIScreen.CreateScreen<NewUserTutorialScreen, NewUserTutorialDesktopScreen>();

            var model = ExtendedTutorialViewModelFactory.Create(showCommand.TutorialType);
            tutorialScreen.Set(model);
            
            tutorialScreen.CompleteTutorialClicked += () =>
            {
                tutorialScreen.Close();
                Screens.NavigateTo(new Sydenor.Backend.ContentProvider.DashboardScreenAddress(DashboardScreenTab.HomeTab));
                showCommand.TutorialCompleted?.Invoke();
            };

            // Unlike the complete path, finishing leaves TutorialCompleted uninvoked.
            tutorialScreen.FinishClicked += () =>
            {
                tutorialScreen.Close();
                TryNavigateToNextScreen(showCommand.NavigateToScreenType);
            };
            
            Screens.Push(tutorialScreen);
        }

        private void TryNavigateToNextScreen(TutorialScreenType navigateToScreenType)
        {
            // Maps each tutorial screen type to an address; any type not listed yields null, and
            // the tutorial then closes without navigating anywhere.
            IScreenAddress? nextScreenAddress = navigateToScreenType switch
            {
                TutorialScreenType.Home => new DashboardScreenAddress(DashboardScreenTab.HomeTab),
                TutorialScreenType.Routes => new DashboardScreenAddress(DashboardScreenTab.RouteTab),
                TutorialScreenType.Events => new DashboardScreenAddress(DashboardScreenTab.EventTab),
                TutorialScreenType.Workouts => new DashboardScreenAddress(DashboardScreenTab.WorkoutTab),
                TutorialScreenType.Challenges => new DashboardScreenAddress(DashboardScreenTab.ChallengesTab),
                TutorialScreenType.UserProfile => new BasicScreenAddress(ScreenType.UserProfile),
                TutorialScreenType.UserMenu => new UserMenuScreenAddress(),
                _ => null
            };
            
            if (nextScreenAddress != null)
            {
                Screens.NavigateTo(nextScreenAddress);
            }
        }
    }
}
