/*
 * Creates each rating dialog and shows it by dispatching a ShowDialogCommand; the feedback dialog
 * is first given the rating chosen in the stars dialog.
 */
using Sydenor.UI.Common.Dialog.Command;
using PeldaRia.UI;

namespace Sydenor.UI.Common.Dialog.Rating
{
    public static class RatingDialogFactory
    {
        public static void ShowRatingStarsDialog()
        {
            var dialog = UIRect.Create<RatingStarsDialog>();

            Show(dialog);
        }

        public static void ShowFeedbackDialog(int rating)
        {
            var dialog = UIRect.Create<RatingFeedbackDialog>();
            // Set before showing; the dialog reads Rating only when one of its buttons is pressed.
            dialog.Rating = rating;

            Show(dialog);
        }

        public static void ShowFinishDialog()
        {
            var dialog = UIRect.Create<RatingFinishDialog>();

            Show(dialog);
        }

        static void Show(Design3Dialog dialog)
        {
            UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(dialog));
        }
    }
}
