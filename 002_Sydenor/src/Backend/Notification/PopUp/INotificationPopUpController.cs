/*
 * Contract for supplying the next pop-up to show as a PopUpViewModel.
 */
namespace Sydenor.Backend.Notification.PopUp
{
    public interface INotificationPopUpController
    {
        PopUpViewModel GetNextPopUp();
    }
}
