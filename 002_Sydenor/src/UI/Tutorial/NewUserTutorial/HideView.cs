/*
 * Tutorial parts that can be hidden; Title is value 0.
 */
namespace Sydenor.UI.Tutorial.NewUserTutorial
{
    public enum HideView
    {
        Title,
        Description,
        NextButton,
        FakeButton
    }
}
