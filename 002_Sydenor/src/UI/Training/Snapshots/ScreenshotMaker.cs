/*
 * Captures the view of the AR video camera into a Texture2D sized for sharing, with rider labels
 * hidden during the render. The camera is found by object name in Start, so TakeScreenshot returns
 * null before Start runs or when no such object exists. TakeScreenshot works out the target size
 * and hides the labels. It then renders through CaptureScreenshot and Capture, restores the
 * labels, and finally validates the texture. Capture draws the camera into a render texture and
 * reads the pixels back into a new texture.
 */
using Sydenor.UI.Training.AR;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.UI.Training.Snapshots
{
    public class ScreenshotMaker : MonoBehaviour
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private const int MaxScreenshotHeight = 900;

        private Camera arCamera;

        private void Start()
        {
            this.arCamera = GameObject.Find("VideoCamera")?.GetComponent<Camera>();
        }

       public Texture2D TakeScreenshot(TrainingARController arController)
       {
            if (this.arCamera == null)
            {
                Log.Warn("Cannot take screenshot, AR camera not available!");
                return null;
            }

            // The current forced visibility, which may be null, is saved so it can be restored
            // after the capture. Meanwhile the labels are forced hidden so they stay out of the
            // image.
            bool? title_visible = arController?.ForceRiderLabelsVisibility;
            arController?.ForceUpdateRiderTitles(false);

            // This would take screenshot matching AR camera detected resolution (unscaled)
            Vector2Int targetResolution = new Vector2Int(this.arCamera.pixelWidth, this.arCamera.pixelHeight);

            // But clamp it to sane resolution for sharing
            if (targetResolution.y > MaxScreenshotHeight)
            {
                // (MaxScreenshotHeight / curr_y) * curr_x
                targetResolution = new Vector2Int((int)(((float)targetResolution.x * MaxScreenshotHeight) / targetResolution.y), MaxScreenshotHeight);
            }

            // For example, a 1920x1080 camera exceeds the 900 limit and becomes (1920*900)/1080 =
            // 1600, giving a 1600x900 capture. The aspect ratio is kept, and the int cast
            // truncates any fractional width.
            Texture2D screenshot = this.CaptureScreenshot(this.arCamera, targetResolution.x, targetResolution.y);

            arController?.ForceUpdateRiderTitles(title_visible);

            if (!this.IsCapturedTextureValid(screenshot, targetResolution.x, targetResolution.y))
            {
                Log.Warn("Screenshot taken is not valid, ignoring!");
                // A rejected texture is destroyed here because the caller receives null and could
                // not free it.
                Destroy(screenshot);
                return null;
            }

            return screenshot;
        }

       private Texture2D CaptureScreenshot(Camera targetCamera, int width, int height)
        {
            Log.Info("Capturing screenshot, camera {CameraName}", targetCamera.name);
            return Capture(targetCamera, width, height);
            
        }

        /// <summary>
        /// If the camera already renders into a texture, that texture's size must equal the
        /// requested size or null is returned. Otherwise a temporary render texture with a 24-bit
        /// depth buffer is created and destroyed after the read.
        /// </summary>
        public static Texture2D Capture(Camera targetCamera, int width, int height)
        {
            bool bTargetCameraHasTargetTexture = targetCamera.targetTexture != null;

            // If target camera has target texture already we cannot do any kind of suitable screenshot resizing
            // and should go along with already set rendering output resolution by setted render texture
            RenderTexture atArgs = bTargetCameraHasTargetTexture
                ? targetCamera.targetTexture
                : new RenderTexture(width, height, 24);

            if (bTargetCameraHasTargetTexture && (atArgs.width != width || atArgs.height != height))
            {
                Log.Warn("{MakerName}.{MethodName} fail: target render texture dimensions differ from specified parameters!", nameof(ScreenshotMaker), nameof(Capture));
                return null;
            }

            Texture2D resultTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);

            // Destination rect is always whole texture dimensions(in current state)
            Rect targetRect = new Rect(0, 0, width, height);

            targetCamera.targetTexture = atArgs;
            // ReadPixels reads from the active render texture, so it must be set before rendering
            // and reading; it is reset to null afterwards.
            RenderTexture.active = atArgs;
            targetCamera.Render();
            resultTexture.ReadPixels(targetRect, 0, 0);
            RenderTexture.active = null;

            targetCamera.targetTexture = null;
            // Apply uploads the pixels read on the CPU side to the GPU so the texture can be
            // drawn.
            resultTexture.Apply();

            if (!bTargetCameraHasTargetTexture)
            {
                Destroy(atArgs);
            }

            return resultTexture;
        }

        /// <summary>
        /// Rejects null, sizes under 10 pixels, a size mismatch, or a centre pixel with alpha below
        /// 0.5, which counts as a failed capture.
        /// </summary>
        private bool IsCapturedTextureValid(Texture2D texture, int allegedWidth, int allegedHeight)
        {
            if (texture == null)
            {
                return false;
            }

            if (allegedWidth < 10 || allegedHeight < 10)
            {
                return false;
            }

            if (texture.width != allegedWidth || texture.height != allegedHeight)
            {
                return false;
            }

            if (texture.GetPixel(allegedWidth / 2, allegedHeight / 2).a < 0.5f)
            {
                return false;
            }

            return true;
        }
    }
}
