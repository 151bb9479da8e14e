/*
 * Builds the level-up animated model view: after the base view initializes, it passes the model's
 * name and resource path, an 800 by 800 render size, the model's placement, a camera setup and two
 * directional light setups to Setup.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Sydenor.UI.Career {
    public class LevelUpRenderedTextureModelAnimatorView : RenderedTextureModelAnimatorView {
        #region View lifecycle
        protected override void Initialize()
        {
            base.Initialize();
            Setup("LevelUp Animated Model", "AnimatedObjects/LevelUp/LevelUp", new Vector2Int(800, 800), 
        new Vector3(-150, 0, 0), new Vector3(0, 90, 0), 23, 
        new CameraSetup(60f, new Vector3(2.61f, -0.295f, 0), new Vector3(0, 270, 0)),
        new LightSetup(LightType.Directional, 1f, new Vector3(1f, 10f, -1f), 
            new Vector3(34.012104f, 278.27997f, 280.0625f)),
        new LightSetup(LightType.Directional, 0f, new Vector3(1f, 10f, -1f),
            new Vector3(60f, 260f, 260f))
    );
        }
        #endregion
    }
}
