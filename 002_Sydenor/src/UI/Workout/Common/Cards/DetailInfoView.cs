/*
 * Sets up a fixed 203 by 108 panel with a deep indigo background. Only the height is public; the
 * width is visible to subclasses.
 */
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.Cards
{
    public class DetailInfoView : UIView
    {
        public const float ViewHeight = 108f;
        
        protected const float ViewWidth = 203f;
        
        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(ViewWidth, ViewHeight);
            BackgroundColor = Colors.Design3.NonContextual.DeepIndigo.Default;
        }
    }
}
