/*
 * Renders a rider avatar off-screen into a RenderTexture and shows that texture either through a
 * child UIRawImage or through a UI Toolkit Image placed into a given VisualElement. Initialize
 * builds a parentless container holding a camera that sees only layer 9, plus a directional light;
 * Setup moves the loaded model into that container and creates the texture on first use. The
 * Resize methods recreate the texture whenever the requested size changes. Each LateUpdate either
 * advances a rotation angle (idle spin or pointer drag), or, after StopAtPoseAndZoom has stored
 * the camera pose, eases the camera toward one body or bike part until ResetCamera restores it.
 * OnEnable and OnDisable swap the global skybox and ambient intensity, and carry animator
 * parameters across deactivation.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.Utils;
using PeldaRia.AR;
using PeldaRia.Assetbundles;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.UI;
using Caliburn.Micro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Pointer = UnityEngine.InputSystem.Pointer;
using Platform = PeldaRia.UI.Util.Platform;
using NLog;

namespace Sydenor.UI.Common.Models
{
    public class RenderedRiderModelView : RiderModelView
    {
        /// <summary>
        /// True from the end of CreateRenderTexture until DestroyRenderTexture clears the field.
        /// </summary>
        public bool RenderTextureReady => renderTexture != null;
        public IBuildConfig BuildConfig { get; private set; }

        private readonly static NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Degrees per second of idle spin, and also the constant term of the zoom-mode return step
        /// in LateUpdate.
        /// </summary>
        private const float RotationSpeed = 20;
        /// <summary>
        /// Scales the zoom-mode return step, which is deltaTime * (1/1.8) * (|rotation| + 20); at
        /// rotation 100 and deltaTime 0.02 that is about 1.33 degrees.
        /// </summary>
        private const float RotationSpeedFast = 1f / 1.8f;
        private const string PathToReflectionMap = "Garage/GarageSkybox";
        /// <summary>
        /// Upper bound for each texture side after desktop doubling and aspect scaling.
        /// </summary>
        private const int MaxTextureSize = 2048;

        private static RenderedRiderModelView instance;
        /// <summary>
        /// Created lazily and reused. Unity's overloaded null check also treats a destroyed
        /// instance as null, so a new one is built after either Destroy method or any other
        /// destruction.
        /// </summary>
        public static RenderedRiderModelView SharedInstance
        {
            get
            {
                if (instance == null)
                {
                    instance = Create<RenderedRiderModelView>();
                    instance.name = "RenderedRiderModelView_SharedInstance";
                }

                return instance;
            }
        }

        private Transform renderRiderToTextureContainer;
        private CharacterMainSkeleton skeleton;
        private Camera renderCamera;
        private Light lightMain;
        /// <summary>
        /// UI Toolkit image made by SetRenderTargetToVisualElement; once it exists, its resolved
        /// size drives AutoResize.
        /// </summary>
        private Image renderedUIImage;
        private RenderTexture renderTexture;
        private Material cachedUnitySkybox;

        private UIRawImage rawImage;
        private float rotation;
        private Vector2 lastPointerPosition;
        /// <summary>
        /// Set at each press: true only when that press began inside rawImage, which lets a drag
        /// turn the rider instead of the idle spin.
        /// </summary>
        private bool overrideRotation;
        /// <summary>
        /// Animator parameters captured in OnDisable and written back in OnEnable.
        /// </summary>
        private AnimatorRefresher.AnimatorParamData cachedAnimationData;

        private Vector3 originalCameraPosition;
        private Quaternion originalCameraRotation;
        /// <summary>
        /// True while a part zoom is active. LateUpdate then steers the angle and skips pointer and
        /// idle rotation. StoreCameraState sets it, and ResetCamera clears it.
        /// </summary>
        private bool hasStoredCameraState;

        private const float FocusSpeed = 1.65f;
        /// <summary>
        /// Null when no zoom is active, which makes FitVirtualSpaceInView return at once.
        /// </summary>
        private PartViewData desiredView;

        /// <summary>
        /// Used below both as the camera culling mask (1 &lt;&lt; 9) and as the light's rendering
        /// layer mask.
        /// </summary>
        protected override int Layer => 9;

        /// <summary>
        /// Raised at the end of every CreateRenderTexture, so resizes fire it again with a new
        /// texture.
        /// </summary>
        public Action OnRenderTextureReady;

        protected override void Initialize()
        {
            base.Initialize();
            BuildConfig = IoC.Get<IBuildConfig>();
            // A new GameObject always has a Transform. With no parent, the container sits 100
            // units along negative x in world space.
            renderRiderToTextureContainer = new GameObject("renderRiderToTextureContainer").GetComponent<Transform>();
            renderRiderToTextureContainer.localPosition = Vector3.left * 100;

            renderCamera = new GameObject("renderCamera").AddComponent<Camera>();
            renderCamera.cullingMask = 1 << Layer;
            renderCamera.nearClipPlane = 0.05f;
            renderCamera.farClipPlane = 10f;
            renderCamera.depth = 24;
            // A clear colour with zero alpha leaves the texture transparent wherever the rider is
            // not drawn.
            renderCamera.backgroundColor = Color.clear;
            renderCamera.clearFlags = CameraClearFlags.SolidColor;
            // Kept inactive until CreateRenderTexture gives it a target.
            renderCamera.gameObject.SetActive(false);

            var cameraTransform = renderCamera.transform;
            // Passing false for worldPositionStays makes the pose below relative to the container.
            cameraTransform.SetParent(renderRiderToTextureContainer, false);

            cameraTransform.localPosition = new Vector3(1.956f, 1.399f, -0.251f);
            cameraTransform.localRotation = Quaternion.Euler(13.942f, -74.796f, -1.939f);

            var lightPositioner = new GameObject("Light");
            lightPositioner.transform.parent = renderRiderToTextureContainer;

            lightMain = new GameObject("lightMain").AddComponent<Light>();
            lightMain.type = LightType.Directional;
            lightMain.intensity = 1.2f;
            lightMain.shadowStrength = 0.8f;
            lightMain.color = ColorUtils.FromHex("C6C496");
            lightMain.shadows = LightShadows.Soft;
            lightMain.renderingLayerMask = 1 << Layer;

            lightMain.transform.parent = lightPositioner.transform;
            // Sets a world-space rotation, so the light's direction does not depend on the
            // container.
            lightMain.transform.rotation = Quaternion.Euler(25.8f, -62.5f, 0f);

            // Default display surface. LayoutChildren sizes it, and SetRenderTargetToVisualElement
            // disables it.
            rawImage = Create<UIRawImage>(transform, "rawImage");
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (renderRiderToTextureContainer != null)
            {
                renderRiderToTextureContainer.gameObject.SetActive(true);
            }

            // After the container is active again, restores the parameters saved in OnDisable onto
            // the first Animator under it, then has ARAvatarSetup reset its animator.
            if (cachedAnimationData != null)
            {
                var animator = renderRiderToTextureContainer.GetComponentInChildren<Animator>();
                cachedAnimationData.Write(animator);
                renderRiderToTextureContainer.GetComponentInChildren<ARAvatarSetup>().ResetAnimator();
            }

            // Saves the scene skybox for OnDisable and swaps in the garage material. The "as" cast
            // yields null if the resource is not a Material. UpdateEnvironment recomputes ambient
            // lighting from the new skybox, and the probe bake refreshes reflections.
            cachedUnitySkybox = RenderSettings.skybox;
            RenderSettings.skybox = Resources.Load(PathToReflectionMap) as Material;
            RenderSettings.ambientIntensity = 1.1f;
            DynamicGI.UpdateEnvironment();
            ReflectionProbeUpdater.Instance.Bake();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (renderRiderToTextureContainer != null)
            {
                // Store animation data before disabling
                var animator = renderRiderToTextureContainer.GetComponentInChildren<Animator>();
                if (animator)
                {
                    // Keeps the animator's state through deactivation; the parameters are also
                    // copied out as a fallback for OnEnable.
                    animator.keepAnimatorStateOnDisable = true;
                    cachedAnimationData = new AnimatorRefresher.AnimatorParamData();
                    cachedAnimationData.Read(animator);
                }

                renderRiderToTextureContainer.gameObject.SetActive(false);
            }

            // Puts back the saved skybox, but sets ambient intensity to a fixed 1.0 rather than to
            // any earlier value.
            RenderSettings.skybox = cachedUnitySkybox;
            RenderSettings.ambientIntensity = 1.0f;
            DynamicGI.UpdateEnvironment();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The container has no parent, so it is not destroyed with this object and must be
            // destroyed here along with the texture.
            DestroyRenderTexture();
            if (renderRiderToTextureContainer != null)
            {
                Destroy(renderRiderToTextureContainer.gameObject);
            }
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame; the static reference is cleared at once,
        /// so the next SharedInstance access creates a new view.
        /// </summary>
        public static void DestroySharedInstance()
        {
            if (instance != null)
            {
                Destroy(instance.gameObject);
                instance = null;
            }
        }

        /// <summary>
        /// Same as DestroySharedInstance, but the object is destroyed immediately.
        /// </summary>
        public static void DestroySharedInstanceImmediate()
        {
            if (instance != null)
            {
                DestroyImmediate(instance.gameObject);
                instance = null;
            }
        }

        /// <summary>
        /// After the base view loads the model, places it at the container origin with the fixed 55
        /// degree yaw. It resets animator speed to 1, which undoes a StopAtPose freeze. The texture
        /// is created from the base view's Width and Height only if none exists yet.
        /// </summary>
        public override async Task Setup(UserAvatarSetup setup, CancellationToken ct = default)
        {
            await base.Setup(setup, ct);
            if (ct.IsCancellationRequested) return;

            if (model)
            {
                model.transform.parent = renderRiderToTextureContainer;
                model.transform.localRotation = GetModelRotation();
                model.transform.localScale = Vector3.one;
                model.transform.localPosition = Vector3.zero;

                model.GetComponentInChildren<ARAvatarSetup>().GarageAvatar = true;
                model.GetComponent<Animator>().speed = 1f;
            }

            if (renderTexture == null)
            {
                CreateRenderTexture(Width, Height);
            }
        }

        /// <summary>
        /// Falls back to 512x512 when there is no UI Toolkit image or its layout is not yet
        /// resolved (width NaN). Otherwise it recreates the texture only when the resolved size
        /// differs from currentSize.
        /// </summary>
        public void AutoResize()
        {
            if (renderedUIImage == null || float.IsNaN(renderedUIImage.resolvedStyle.width))
            {
                Resize(512f, 512f);
                return;
            }
            if (renderedUIImage.resolvedStyle.width == currentSize.x && renderedUIImage.resolvedStyle.height == currentSize.y) return;
            currentSize = new Vector2(renderedUIImage.resolvedStyle.width, renderedUIImage.resolvedStyle.height);
            Size = new Vector2(currentSize.x, currentSize.y);
            CreateRenderTexture(currentSize.x, currentSize.y);
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Last requested logical size, starting at (0,0). A request for the same size returns
        /// early, so the texture is not rebuilt needlessly.
        /// </summary>
        private Vector2 currentSize;
        public void Resize(float width, float height)
        {
            if (width == currentSize.x && height == currentSize.y) return;
            currentSize = new Vector2(width, height);
            Size = new Vector2(width, height);
            CreateRenderTexture(width, height);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Fills the view with rawImage and centres it, with SetNativeAspect applied.
            rawImage.Size = Size;
            rawImage.SetNativeAspect();
            rawImage.Center = Size / 2;
        }

        /// <summary>
        /// Always replaces the previous texture. Desktop doubles the size; when the long side
        /// exceeds 2048, only the short side is rescaled here, and the clamp below caps the long
        /// side. Example: desktop 1200x800 becomes 2400x1600; the landscape branch sets height to
        /// 1600/2400*2048 ≈ 1365.3, and the clamp gives 2048x1365. Equal sides take the portrait
        /// branch.
        /// </summary>
        private void CreateRenderTexture(float textureWidth, float textureHeight)
        {
            DestroyRenderTexture();

            if (Platform.IsDesktop)
            {
                // Use super sampling for better quality on desktop
                textureWidth *= 2;
                textureHeight *= 2;
            }

            // Resize based on aspect ratio
            if (textureWidth > textureHeight)
            {
                // Landscape
                if (textureWidth > MaxTextureSize)
                {
                    textureHeight = (textureHeight / textureWidth) * MaxTextureSize;
                }
            }
            else
            {
                // Portrait
                if (textureHeight > MaxTextureSize)
                {
                    textureWidth = (textureWidth / textureHeight) * MaxTextureSize;
                }
            }

            // Clamp to max texture size
            var width = Mathf.RoundToInt(Mathf.Clamp(textureWidth, 1, MaxTextureSize));
            var height = Mathf.RoundToInt(Mathf.Clamp(textureHeight, 1, MaxTextureSize));

            Log.Info($"Creating RenderTexture in {nameof(RenderedRiderModelView)} with size: {width}x{height}...");

            // 24-bit depth buffer, 4x MSAA on desktop and 2x elsewhere, no mipmaps.
            renderTexture = new RenderTexture(
                width: width,
                height: height,
                depth: 24,
                format: RenderTextureFormat.ARGB32,
                readWrite: RenderTextureReadWrite.Default
            )
            {
                antiAliasing = Platform.IsDesktop ? 4 : 2,
                useMipMap = false,
                autoGenerateMips = false
            };

            renderCamera.targetTexture = renderTexture;
            renderCamera.gameObject.SetActive(true);

            // Only rawImage is pointed at the new texture here; renderedUIImage receives it
            // through SetRenderTargetToVisualElement.
            rawImage.Texture = renderTexture;

            OnRenderTextureReady?.Invoke();
        }

        private void DestroyRenderTexture()
        {
            // Detaches and disables the camera before the texture is released, so it no longer
            // renders into that texture.
            if (renderCamera != null)
            {
                renderCamera.targetTexture = null;
                renderCamera.gameObject.SetActive(false);
            }

            if (renderTexture != null)
            {
                renderTexture.Release();
                renderTexture = null;
            }
        }

        /// <summary>
        /// Does nothing until a texture exists. If the UI Toolkit image already exists, only its
        /// texture is replaced and it stays in its current parent. On first use, it creates a
        /// full-size ScaleToFit image, hides rawImage, and replaces all children of the element
        /// with the image.
        /// </summary>
        public void SetRenderTargetToVisualElement(VisualElement element)
        {
            if (renderTexture == null || element == null) return;

            if (renderedUIImage != null)
            {
                renderedUIImage.image = renderTexture;
                return;
            }

            renderedUIImage = new Image
            {
                image = renderTexture,
                scaleMode = ScaleMode.ScaleToFit,
                name = "RenderedImage"
            };
            renderedUIImage.style.width = new StyleLength(Length.Percent(100f));
            renderedUIImage.style.height = new StyleLength(Length.Percent(100f));

            if (rawImage != null)
            {
                rawImage.enabled = false;
            }

            element.Clear();
            element.Add(renderedUIImage);
        }

        /// <summary>
        /// Needs a loaded model and camera. It finds the skeleton on first call and picks framing
        /// data for the part. It then resets the ease-in and records the pre-zoom camera pose. The
        /// initial step starts here, and LateUpdate continues it every frame.
        /// </summary>
        public void StopAtPoseAndZoom(string partName)
        {
            if (model == null || renderCamera == null) return;

            if (skeleton == null)
            {
                skeleton = renderRiderToTextureContainer.GetComponentInChildren<CharacterMainSkeleton>();
            }

            this.desiredView = GetPartBone(partName);

            // Start the slow start
            slowStart = 0f;

            rotation = CleanupAngle(rotation);
            // Sign and size of a sideways detour, taken from where the angle sits relative to -40.
            // Rotation 100 gives clampRotation 140 and 140/150 ≈ 0.93, which is below 1, so there
            // is no detour. Rotation 120 gives 160 and ≈1.07, so the camera detours on the
            // positive side.
            var clampRotation = CleanupAngle(rotation + 40);
            desiredView.RotationSign = clampRotation > 0 ? 1 : -1;
            var angle = Mathf.Abs(clampRotation) / 150f;
            if (angle >= 1)
            {
                desiredView.RotationLerp = angle;
            }
            else { desiredView.RotationLerp = 0; }

            // Store original camera state
            StoreCameraState();

            // Now fit to desired view
            FitVirtualSpaceInView(desiredView, renderCamera);
        }

        /// <summary>
        /// Finds a clip whose name contains "stand_beside_left" (any case) and plays that state on
        /// layer 0 at normalized time 1/length, which is one second into the clip. For a 4 s clip
        /// that is 0.25. Update(0) applies the pose at once, and speed 0 holds it until Setup sets
        /// speed back to 1.
        /// </summary>
        public void StopAtPose()
        {
            var animator = model.GetComponent<Animator>();
            var clip = animator.runtimeAnimatorController.animationClips.FirstOrDefault(c => c.name.Contains("stand_beside_left", StringComparison.OrdinalIgnoreCase));
            if (clip == null) return;
            animator.Play("Stand_Beside_Left", 0, 1 / clip.length);
            animator.Update(0);
            animator.speed = 0;
        }

        /// <summary>
        /// C# % keeps the sign, so results lie in (-360, 180]: 370 becomes 10, 270 becomes -90, and
        /// -270 stays -270.
        /// </summary>
        private float CleanupAngle(float angle)
        {
            angle %= 360;
            if (angle > 180)
            {
                angle -= 360;
            }

            return angle;
        }

        /// <summary>
        /// Returns the first entry, in array order, that occurs in input (ordinal, case-sensitive),
        /// or null when none does. Array order decides between categories that contain one another.
        /// </summary>
        public string FindMatchingSubstring(string[] substrings, string input)
        {
            foreach (var substring in substrings)
            {
                if (input.Contains(substring))
                    return substring;
            }

            return null;
        }

        /// <summary>
        /// Maps a part name to framing data: the bone to aim at, the world-space offset from it,
        /// the extent to fit, and a look direction. LookVector is in the root bone's local space
        /// and is converted to world space. A name with no known category frames the whole rider
        /// from the root bone's up direction.
        /// </summary>
        private PartViewData GetPartBone(string partName)
        {
            var fullString = FindMatchingSubstring(AvatarConstants.AllCategoriesStrings, partName);

            var data = new PartViewData();

            if (fullString == null)
            {
                // Default
                data.ForwardVector = skeleton.RootBoneCharacter.up;
                data.Bone = skeleton.RootBoneCharacter;
                data.Size = new Vector2(1.5f, 1.5f);
                data.PositionOffset = new Vector3(0, 1f, 0);
                data.LookVector = Vector3.up;
                return data;
            }

            var typeEnum = AvatarConstants.StringToPartType(fullString);

            switch (typeEnum)
            {
                case PartType.BodyType:
                    data.Bone = skeleton.RootBoneCharacter;
                    data.Size = new Vector2(1.5f, 1.5f);
                    data.PositionOffset = new Vector3(0, 1f, 0);
                    data.LookVector = new Vector3(-1, 1, 0).normalized;
                    break;
                case PartType.Frame:
                    data.Bone = skeleton.RootBoneBike;
                    data.Size = new Vector2(0.75f, 0.6f);
                    data.PositionOffset = new Vector3(0, 0.7f, 0.15f);
                    data.LookVector = new Vector3(-1, 0.5f, -0.4f).normalized;
                    break;
                case PartType.Wheels:
                    data.Bone = skeleton.BonesBike[skeleton.frontWheelIndex];
                    data.Size = new Vector2(0.63f, 0.63f);
                    data.PositionOffset = new Vector3(0, 0, -0.07f);
                    data.LookVector = new Vector3(-0.7f, 0.7f, -0.4f).normalized;
                    break;
                case PartType.Jersey:
                    data.Bone = skeleton.BonesCharacter[skeleton.pelvisIndex];
                    data.Size = new Vector2(1f, 1f);
                    data.PositionOffset = new Vector3(0, 0.5f, 0f);
                    data.LookVector = new Vector3(-1, 0.45f, 0).normalized;
                    break;
                case PartType.Bibs:
                    data.Bone = skeleton.BonesCharacter[skeleton.pelvisIndex];
                    data.Size = new Vector2(0.7f, 0.7f);
                    data.PositionOffset = new Vector3(0, 0f, 0f);
                    data.LookVector = new Vector3(-1.2f, 0.45f, 0).normalized;
                    break;
                case PartType.Hair:
                    data.Bone = skeleton.BonesCharacter[skeleton.headIndex];
                    data.Size = new Vector2(0.45f, 0.45f);
                    data.PositionOffset = new Vector3(0f, 0f, 0f);
                    data.LookVector = new Vector3(-1f, 1f, -1).normalized;
                    break;
                case PartType.Helmet:
                    data.Bone = skeleton.BonesCharacter[skeleton.headIndex];
                    data.Size = new Vector2(0.42f, 0.42f);
                    data.PositionOffset = new Vector3(0f, 0f, 0f);
                    data.LookVector = new Vector3(-1f, 1f, -0.4f).normalized;
                    break;
                case PartType.Glasses:
                    data.Bone = skeleton.BonesCharacter[skeleton.headIndex];
                    data.Size = new Vector2(0.355f, 0.355f);
                    data.PositionOffset = new Vector3(0f, 0f, 0f);
                    data.LookVector = new Vector3(-1f, 0.7f, -0.3f).normalized;
                    break;
                case PartType.Shoes:
                    data.Bone = skeleton.BonesCharacter[skeleton.footIndex];
                    data.Size = new Vector2(0.45f, 0.45f);
                    data.PositionOffset = new Vector3(0.1f, 0.2f, 0f);
                    data.LookVector = new Vector3(0.05f, 1f, 0).normalized;
                    break;
                case PartType.Socks:
                    data.Bone = skeleton.BonesCharacter[skeleton.footIndex];
                    data.Size = new Vector2(0.4f, 0.4f);
                    data.PositionOffset = new Vector3(0f, 0.15f, 0f);
                    data.LookVector = new Vector3(-0.3f, 1f, 0).normalized;
                    break;
                case PartType.Watch:
                    data.Bone = skeleton.BonesCharacter[skeleton.handIndex];
                    data.Size = new Vector2(0.3f, 0.3f);
                    data.PositionOffset = new Vector3(0, 0, 0);
                    data.LookVector = new Vector3(-0.2f, 1, -0.6f).normalized;
                    break;
                case PartType.Gloves:
                    data.Bone = skeleton.BonesCharacter[skeleton.handIndex];
                    data.Size = new Vector2(0.4f, 0.4f);
                    data.PositionOffset = new Vector3(0, 0, 0);
                    data.LookVector = new Vector3(-0.6f, 1, -0.3f).normalized;
                    break;
                default:
                    data.Bone = skeleton.RootBoneCharacter;
                    data.Size = new Vector2(1.5f, 1.5f);
                    data.PositionOffset = new Vector3(0, 1f, 0);
                    data.LookVector = new Vector3(0, 1, 0).normalized;
                    break;
            }

            // Converting through the root bone makes the camera's approach direction follow the
            // rider's orientation.
            data.ForwardVector = skeleton.RootBoneCharacter.TransformDirection(data.LookVector);

            return data;
        }

        /// <summary>
        /// Bone plus PositionOffset is the aim point, and Size is the width and height to keep in
        /// frame. ForwardVector is the world direction from camera to target, and LookVector is its
        /// local form. RotationLerp is the remaining detour amount and counts down each frame.
        /// </summary>
        private class PartViewData
        {
            public Transform Bone;
            public Vector3 PositionOffset;
            public Vector2 Size;
            public Vector3 ForwardVector;
            public Vector3 LookVector;
            public float RotationSign;
            public float RotationLerp;
        }

        /// <summary>
        /// Recomputes the world direction after the rider's root bone may have turned.
        /// </summary>
        private void UpdateLookAngle()
        {
            desiredView.ForwardVector = skeleton.RootBoneCharacter.TransformDirection(desiredView.LookVector);
        }

        /// <summary>
        /// Computes the distance at which Size fits in both field-of-view axes, scales it by
        /// padding, and moves the camera one eased step toward that spot behind the target.
        /// Example: 60 degree vertical FOV, aspect 1, Size 0.45 gives 0.225/tan(30°) ≈ 0.39, and
        /// with 1.6 padding about 0.62 units.
        /// </summary>
        private void FitVirtualSpaceInView(PartViewData data, Camera cam, float padding = 1.6f)
        {
            if (data == null || cam == null) return;

            // Now find the best rotation to fit everything in frame
            float distVertical = Mathf.Deg2Rad * cam.fieldOfView;
            // Calculate Horizontal FoV
            float cameraHorizontalFov = 2f * Mathf.Atan(Mathf.Tan(distVertical / 2f) * cam.aspect);

            // Calculate required distance for vertical
            float distRequiredVertical = (data.Size.y / 2f) / Mathf.Tan(distVertical / 2f);
            // Calculate required distance for horizontal
            float distRequiredHorizontal = (data.Size.x / 2f) / Mathf.Tan(cameraHorizontalFov / 2f);

            // Take the maximum distance
            float maxDist = Mathf.Max(distRequiredVertical, distRequiredHorizontal);

            // Add padding
            float finalDist = maxDist * padding;

            Vector3 targetPosition = data.Bone.position + data.PositionOffset;

            // Initial slow start => Generates a S shape movement
            if (slowStart < 1)
            {
                // slowStart climbs from 0 to 1 over one second of frame time. Both lerp rates
                // start at zero and speed up, which gives the S-shaped motion.
                slowStart = Mathf.Min(1, slowStart + Time.deltaTime);
            }

            var rotation = Quaternion.LookRotation(targetPosition - cam.transform.position);
            cam.transform.rotation = Quaternion.Lerp(cam.transform.rotation, rotation, Time.deltaTime * FocusSpeed * slowStart);

            if (desiredView.RotationLerp <= 0)
            {
                cam.transform.position = Vector3.Lerp(cam.transform.position, targetPosition - data.ForwardVector * (finalDist), Time.deltaTime * FocusSpeed * slowStart);
                return;
            }
            // Calculate the rotation effectively applying a gradual reach (ease in)
            Vector3 applyRotationOffset = new Vector3(data.RotationSign, 0, 1) * Mathf.Min(1, desiredView.RotationLerp);
            desiredView.RotationLerp -= Time.unscaledDeltaTime * slowStart;
            cam.transform.position = Vector3.Lerp(cam.transform.position, targetPosition - data.ForwardVector * (finalDist) + applyRotationOffset, Time.deltaTime * FocusSpeed * slowStart);
        }

        private void StoreCameraState()
        {
            // Only the first call records anything, so a second zoom keeps the pose from before
            // the first.
            if (hasStoredCameraState) return;

            originalCameraPosition = renderCamera.transform.position;
            originalCameraRotation = renderCamera.transform.rotation;
            hasStoredCameraState = true;
        }

        /// <summary>
        /// No-op when not zoomed. Otherwise it clears the target so fitting stops, snaps the camera
        /// back, and re-enables spin and drag.
        /// </summary>
        public void ResetCamera()
        {
            if (!hasStoredCameraState) return;
            desiredView = null;
            renderCamera.transform.SetPositionAndRotation(originalCameraPosition, originalCameraRotation);
            hasStoredCameraState = false;
        }

        private float slowStart = 0f;

        /// <summary>
        /// Needs a pointer device. A new press records its position and decides whether dragging
        /// applies.
        /// </summary>
        protected void LateUpdate()
        {
            if (Pointer.current == null) return;

            if (Pointer.current.press.wasPressedThisFrame)
            {
                lastPointerPosition = Pointer.current.position.ReadValue();
                CheckIfMouseClickIsInRectangle();
            }

            if (hasStoredCameraState)
            {
                // In zoom mode, moves the angle toward -40 (where rotation + 40 is zero) by the
                // shorter way around, with a step that grows with |rotation|. Example: 150 rises
                // past 180, wraps to about -180, then rises to -40. The 0 caps stop it from
                // crossing zero in the same step.
                rotation = CleanupAngle(rotation);
                var clampRotation = CleanupAngle(rotation + 40);
                var rotationIncrement = Time.deltaTime * RotationSpeedFast * (Mathf.Abs(rotation) + RotationSpeed);

                if (clampRotation < 0)
                {
                    if (rotation < 0) rotation = Mathf.Min(0, rotation + rotationIncrement);
                    else rotation += rotationIncrement;
                    UpdateLookAngle();
                }
                else if (clampRotation > 0)
                {
                    if (rotation > 0) rotation = Mathf.Max(0, rotation - rotationIncrement);
                    else rotation -= rotationIncrement;
                    UpdateLookAngle();
                }
            }

            // Runs every frame; it returns at once when no zoom target is set.
            FitVirtualSpaceInView(desiredView, renderCamera);

            if (hasStoredCameraState) return;

            // Rotate rider
            if (overrideRotation && Pointer.current.press.isPressed)
            {
                var currentPointerPosition = Pointer.current.position.ReadValue();
                var delta = currentPointerPosition - lastPointerPosition;
                lastPointerPosition = currentPointerPosition;
                // One unit of angle per pixel of horizontal drag; dragging right lowers the angle.
                rotation -= delta.x;
            }
            else
            {
                rotation += Time.deltaTime * RotationSpeed;
            }
        }

        private void CheckIfMouseClickIsInRectangle()
        {
            // A null camera makes this a plain screen-space test of rawImage's rectangle.
            overrideRotation = RectTransformUtility.RectangleContainsScreenPoint(rawImage.RectTransform, lastPointerPosition, null);
        }

        protected override Quaternion GetModelRotation()
        {
            // RiderModelView reapplies this rotation every FixedUpdate.
            return Quaternion.Euler(0, 55f, 0);
        }

        /// <summary>
        /// ReadPixels copies from RenderTexture.active, so the view's texture is made active for
        /// the copy and the previous one is restored afterwards. Apply uploads the copied pixels.
        /// The caller receives a new Texture2D, or null when no texture exists.
        /// </summary>
        public Texture2D SaveRenderTextureSnapshot()
        {
            if (renderTexture == null)
            {
                Debug.LogWarning("RenderTexture is null, cannot save snapshot.");
                return null;
            }

            // Store the current active render texture
            var previousActiveRenderTexture = RenderTexture.active;

            // Set the active render texture to our target texture to read from it
            RenderTexture.active = renderTexture;

            // Create a new Texture2D to store the render texture data
            var snapshot = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGBA32, false);

            // Read the pixels from the render texture into the Texture2D
            snapshot.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            snapshot.Apply();

            // Restore the previous active render texture
            RenderTexture.active = previousActiveRenderTexture;

            return snapshot;
        }
    }
}
