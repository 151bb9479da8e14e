/*
 * Carries the request to show a new-user tutorial: which tutorial to build, which screen to open
 * when it finishes, and an optional callback that ShowNewUserTutorialCommandProcessor invokes only
 * on the tutorial's complete event.
 */
#nullable enable

using System;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Sys.AppCommand;

namespace Sydenor.UI.Tutorial.NewUserTutorial.Command
{
    public class ShowNewUserTutorialCommand : IAppCommand
    {
        public NewUserTutorialType TutorialType { get; }
        public TutorialScreenType NavigateToScreenType { get; }
        public Action? TutorialCompleted { get; }

        public ShowNewUserTutorialCommand(NewUserTutorialType tutorialType, TutorialScreenType navigateToScreenType, Action? tutorialFinished = null)
        {
            TutorialType = tutorialType;
            NavigateToScreenType = navigateToScreenType;
            TutorialCompleted = tutorialFinished;
        }
    }
}
