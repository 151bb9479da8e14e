/*
 * Sets the desktop answer button sizes: an 80 high button with a 40 square icon and font size 25
 * for the label.
 */
namespace Sydenor.UI.Login.Segmentation
{
    public class AnswerButtonDesktop : AnswerButtonBase
    {
        private const int ViewHeight = 80;
        private const int IconSize = 40;

        protected override int GetFontSize()
        {
            return 25;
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
