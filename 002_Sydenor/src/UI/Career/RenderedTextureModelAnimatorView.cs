/*
 * Renders a 3D model prefab offscreen into a RenderTexture and shows that texture in a raw image
 * view. A subclass calls Setup once. Setup builds a separate root hierarchy (container) holding a
 * rotated model holder, the lights and a camera. Every piece is limited to one layer, so the
 * camera and lights affect only the model. Animation calls are forwarded to the model's
 * AnimatedModelComponent, and OnDestroy frees the texture and the whole hierarchy.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Career
{
    /// <summary>
    /// A FOV of zero or less makes Setup use an orthographic camera instead of a perspective one.
    /// </summary>
    public readonly struct CameraSetup
    {
        public readonly float FOV;
        public readonly Vector3 Position;
        public readonly Vector3 Rotation;

        public CameraSetup(float fov, Vector3 position, Vector3 rotation)
        {
            FOV = fov;
            Position = position;
            Rotation = rotation;
        }
    }
    
    public readonly struct LightSetup
    {
        public readonly LightType Type;
        public readonly float Intensity;
        public readonly Vector3 Position;
        public readonly Vector3 Rotation;

        public LightSetup(LightType type, float intensity, Vector3 position, Vector3 rotation)
        {
            Type = type;
            Intensity = intensity;
            Position = position;
            Rotation = rotation;
        }
    }
    
    public class RenderedTextureModelAnimatorView : UIRawImageView
    {
        AnimatedModelComponent animatedModel;
        
        Camera camera;
        Transform container;
        Light[] lights;
        Transform modelContainer;
        Transform modelTransform;
        RenderTexture renderTexture;

        /// <summary>
        /// The container is a root GameObject that is not a child of this view. It would outlive
        /// the view if it were not destroyed here.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (renderTexture)
                renderTexture.Release();
            
            if (container)
                Destroy(container.gameObject);
        }

        /// <summary>
        /// Returns before creating anything if the prefab cannot be loaded from Resources.
        /// PlayAnimation and GetCurrentAnimationLength depend on a model having been loaded here.
        /// </summary>
        protected void Setup(string name, string modelPath, Vector2Int textureSize, Vector3 position, Vector3 modelRotation, int layer,
            CameraSetup cameraSetup, params LightSetup[] lightSetups)
        {
            // Recurses through every descendant so that the whole instantiated model matches the
            // layer-only culling masks.
            void SetLayer(Transform parentTransform)
            {
                parentTransform.gameObject.layer = layer;
                
                foreach (Transform transform in parentTransform)
                    SetLayer(transform);
            }
            
            var modelGo = Resources.Load<GameObject>(modelPath);
            if (!modelGo)
                return;

            // Uses a 16-bit depth buffer and the ARGB32 format. The alpha channel lets the
            // transparent clear color show through the image.
            renderTexture = new RenderTexture(textureSize.x, textureSize.y, 16, RenderTextureFormat.ARGB32)
            {
                antiAliasing = 2
            };
            renderTexture.Create();
            
            Texture = renderTexture;
            
            container = new GameObject(name).transform;
            container.localPosition = position;
            
            // The model sits in its own child holder, so modelRotation is applied without touching
            // the prefab's own transform.
            modelContainer = new GameObject(name).transform;
            modelContainer.SetParent(container, false);
            modelContainer.localRotation = Quaternion.Euler(modelRotation);
            
            lights = new Light[lightSetups.Length];
            for (var i = 0; i < lightSetups.Length; i++)
            {
                var lightSetup = lightSetups[i];
                var light = new GameObject("Light " + i).AddComponent<Light>();
                var lightTransform = light.transform;
                lightTransform.SetParent(container);
                // Converts the layer number into a bit mask. For example, layer 8 gives 256, so
                // the light affects only objects on layer 8.
                light.cullingMask = 1 << layer;
                light.type = lightSetup.Type;
                light.intensity = lightSetup.Intensity;
                lightTransform.localPosition = lightSetup.Position;
                light.transform.localRotation = Quaternion.Euler(lightSetup.Rotation);
                
                lights[i] = light;
            }

            camera = new GameObject("Camera").AddComponent<Camera>();
            var cameraTransform = camera.transform;
            cameraTransform.SetParent(container);
            
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = Color.clear;
            camera.cullingMask = 1 << layer;

            camera.orthographic = cameraSetup.FOV <= 0;
            if (!camera.orthographic)
                camera.fieldOfView = cameraSetup.FOV;
            
            cameraTransform.localPosition = cameraSetup.Position;
            cameraTransform.localRotation = Quaternion.Euler(cameraSetup.Rotation);

            // The camera draws into the texture rather than to the screen.
            camera.targetTexture = renderTexture;
            
            modelTransform = Instantiate(modelGo, modelContainer).GetComponent<Transform>();
            SetLayer(modelTransform);
            animatedModel = modelTransform.GetComponent<AnimatedModelComponent>();

            // Turns off raycasting on both the view and the inner RawImage so the picture does not
            // block input.
            RaycastTarget = false;
            RawImage.RawImageComponent.raycastTarget = false;
        }
        
        public void PlayAnimation(int id) => animatedModel.Play(id);
        public float GetCurrentAnimationLength() => animatedModel.GetCurrentAnimationLength();
    }
}
