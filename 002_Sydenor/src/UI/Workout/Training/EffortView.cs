/*
 * Draws a vertical effort gauge: a 40 × 320 bar whose centre line marks 100 % of target, with a
 * label that slides up or down to show the ratio of actual to target. EffortViewController, added
 * in Awake, feeds UpdateEffort and SetCurrentIntervalColor. The view stays invisible until the
 * first colour arrives.
 */
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
    public class EffortView : UIRect
    {
        private const float ViewWidth = 40;
        private const float ViewHeight = 320;
        /// <summary>
        /// Effort range the bar covers; values outside it pin the label at the top or bottom edge.
        /// </summary>
        public const float EffortMax = 1.2f;
        public const float EffortMin = 0.8f;
        
        public EffortViewController Controller { get; private set; }
        
        private UIImage background;
        private UIImage foregroundTop;
        private UIImage foregroundBottom;
        private EffortViewLabel effortLabel;

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<EffortViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            background = UIRect.Create<UIImage>(transform);
            background.Size = new Vector2(ViewWidth, ViewHeight);
            background.Color = Colors.Workouts.White;
            background.name = "background";
            
            foregroundTop = UIRect.Create<UIImage>(background.transform);
            foregroundTop.Size = new Vector2(ViewWidth, 2);
            foregroundTop.name = "foregroundTop";
            
            foregroundBottom = UIRect.Create<UIImage>(background.transform);
            foregroundBottom.Size = new Vector2(ViewWidth, ViewHeight / 2);
            foregroundBottom.name = "foregroundBottom";

            effortLabel = UIRect.Create<EffortViewLabel>(transform);
            effortLabel.Position = new Vector2(22, 0);
            effortLabel.name = "effortLabel";
            
            Size = background.Size;

            // Starts fully transparent; SetCurrentIntervalColor fades it in.
            Alpha = 0;
            
            UpdateEffort(1, 1);
        }

        public void SetCurrentIntervalColor(Color color)
        {
            Color colorTransparent = color;
            // The lower fill uses the interval colour at 24 % opacity, while the centre line keeps
            // it opaque.
            colorTransparent.a = .24f;
            foregroundTop.Color = color;
            foregroundBottom.Color = colorTransparent;

            // Fades in over half a second, only while alpha is still zero.
            if (Alpha == 0)
            {
                SetAlphaAnimated(1, .5f);
            }
        }
        
        public void UpdateEffort(float target, float actual)
        {
            // A zero target gives effort 0, which shows 0 % and pins the label at the bottom.
            float effort = target == 0 ? 0 : actual / target;

            effortLabel.SetEffort(effort);
            effortLabel.TrimSize();

            // The label text uses the unclamped value, so it can read 150 % while sitting at the
            // top.
            effort = Mathf.Clamp(effort, EffortMin, EffortMax);
            float range = EffortMax - EffortMin;
            // Maps 0.8–1.2 onto 320–0 px, with higher effort placed higher. For example, 1.1 gives
            // 160 − 0.1 / 0.4 × 320 = 80.
            float position = ViewHeight / 2f - (effort - 1) / range * ViewHeight;

            Vector2 pos = effortLabel.Position;
            effortLabel.SetPositionAnimated(new Vector2(pos.x, position), 1.5f);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The 2 px line sits at half height, the 100 % level, and the translucent fill starts
            // just below it.
            foregroundTop.Top = ViewHeight / 2;
            foregroundBottom.Top = foregroundTop.Bottom;
        }
    }
}
