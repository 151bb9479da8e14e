/*
 * Hands out the next pop-up view model to display.
 */
namespace Sydenor.UI.Notification.PopUp
{
    public interface INotificationPopUpController
    {
        PopUpViewModel GetNextPopUp();
    }
}
