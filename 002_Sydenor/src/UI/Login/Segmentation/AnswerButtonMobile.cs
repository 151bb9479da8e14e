/*
 * Sets the mobile answer button sizes: a 60 high button with a 30 square icon and font size 19 for
 * the label.
 */
namespace Sydenor.UI.Login.Segmentation
{
    public class AnswerButtonMobile : AnswerButtonBase
    {
        private const int ViewHeight = 60;
        private const int IconSize = 30;

        protected override int GetFontSize()
        {
            return 19;
        }

        protected override int GetIconSize()
        {
            return IconSize;
        }

        protected override int GetViewHeight()
        {
            return ViewHeight;
        }
    }
}
