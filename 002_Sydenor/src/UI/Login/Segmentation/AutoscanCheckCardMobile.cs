/*
 * Sets the mobile card sizes, which are smaller throughout: a 60 square badge, font size 19, a 252
 * by 200 image, a 24 label font ceiling and a 344 wrap width. With these values the badge sits at
 * 200 + 40 = 240 and the label at 240 + 60 + 24 = 324.
 */
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public class AutoscanCheckCardMobile : AutoscanCheckCardBase
    {
        private const int LeftIconSize = 60;
        private const int RightIconSize = 60;


        protected override int GetFontSize()
        {
            return 19;
        }

        protected override Vector2 GetLeftIconSize()
        {
            return new Vector2(LeftIconSize, LeftIconSize);
        }

        protected override Vector2 GetRightIconSize()
        {
            return new Vector2(RightIconSize, RightIconSize);
        }

        protected override float AnswerLabelFontSize => 24f;
        
        protected override Vector2 CardImageSize => new Vector2(252, 200);
        
        protected override float AnswerLabelTrimSize => 344f;
    }
}
