/*
 * Immutable description of one tutorial stage: which tutorial to run, the screen type that must be
 * current for it, and a navigation target screen type that defaults to None when omitted.
 */
namespace Sydenor.UI.Tutorial.NewUserTutorial {
    public class NewUserTutorialModel {
        public NewUserTutorialType TutorialType { get; }
        public TutorialScreenType RequiredScreenType { get; }
        public TutorialScreenType NavigateToScreenType { get; }

        public NewUserTutorialModel(NewUserTutorialType tutorialType, TutorialScreenType requiredScreenType, TutorialScreenType navigateToScreenType = TutorialScreenType.None) {
            TutorialType = tutorialType;
            RequiredScreenType = requiredScreenType;
            NavigateToScreenType = navigateToScreenType;
        }
    }
}
