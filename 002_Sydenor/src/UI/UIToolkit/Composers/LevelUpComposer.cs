/*
 * Renders a level-up share image: the caller's screenshot becomes the background and a full-size
 * level badge shows the new career level. CreateImage waits for the badge to report that its image
 * has loaded, then hands off to the base Compose, which captures the panel's render target. When
 * input is missing, or the badge takes longer than five seconds, the panel is closed and null is
 * returned.
 */
using System.Threading.Tasks;
using Sydenor.Backend.Career.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Career;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Composers
{
    public class LevelUpComposer : UitkComposer
    {
        private const int LoadTimeoutMilliseconds = 5000;

        private VisualElement background;
        private LevelBadge levelBadge;

        public override void Init()
        {
            base.Init();
            background = root.AssertQ("Background");
            levelBadge = root.AssertQ<LevelBadge>("LevelBadge");
            levelBadge.Variant = LevelBadge.BadgeVariant.FullSize; 
        }
        
        public async Task<Texture2D> CreateImage(Texture2D screenshot, CareerLevelViewModel newCareerLevel)
        {
            if (screenshot == null || newCareerLevel == null)
            {
                Close();
                return null;
            }

            background.style.backgroundImage = new StyleBackground(screenshot);

            var tcs = new TaskCompletionSource<bool>();
            // Subscribed before SetLevel so that a load reported during that call still completes
            // the wait.
            levelBadge.ImageLoaded += () => tcs.SetResult(true);
            levelBadge.SetLevel(newCareerLevel);

            // Only true is ever set; if the badge image has not loaded within five seconds, no
            // image is produced and the panel is closed.
            if (await Task.WhenAny(tcs.Task, Task.Delay(LoadTimeoutMilliseconds)) == tcs.Task)
            {
                return await Compose();
            }

            log.Error("Image loading failed.");
            Close();
            return null;
        }
    }
}
