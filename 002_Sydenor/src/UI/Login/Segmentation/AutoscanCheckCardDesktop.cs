/*
 * Sets the desktop card sizes: a 72 square numbered badge and font size 25. It keeps the base 352
 * by 280 image, the 28 label font ceiling and the 472 wrap width.
 */
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public class AutoscanCheckCardDesktop : AutoscanCheckCardBase
    {
        private const int LeftIconSize = 72;
        private const int RightIconSize = 72;

        protected override int GetFontSize()
        {
            return 25;
        }

        protected override Vector2 GetLeftIconSize()
        {
            return new Vector2(LeftIconSize, LeftIconSize);
        }

        protected override Vector2 GetRightIconSize()
        {
            return new Vector2(RightIconSize, RightIconSize);
        }
    }
}
