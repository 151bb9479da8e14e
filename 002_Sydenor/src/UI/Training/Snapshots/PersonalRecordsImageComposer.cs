/*
 * Renders a 1200×800 personal records image offscreen. Start instantiates a canvas prefab and,
 * when the prefab has a camera, points that camera at a render texture and disables it. Compose is
 * a coroutine that builds a PersonalRecordsView on that canvas, scales it and fills it. It then
 * waits until all its images have loaded, captures one frame through the camera, destroys the view
 * and passes the texture to the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sydenor.Backend.PersonalRecords.Model;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.Snapshots
{
    public class PersonalRecordsImageComposer : MonoBehaviour
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private readonly Vector2 imageSize = new Vector2(1200, 800);

        private Camera uiCamera;
        private Transform uiCanvas;
        private PersonalRecordsView personalRecordsView;
        private RenderTexture renderTexture;

        private void Start()
        {
            GameObject personalRecordsCanvasPrefab = Resources.Load<GameObject>("AnimatedObjects/PersonalRecords/PersonalRecordsCanvas");
            uiCanvas = Instantiate(personalRecordsCanvasPrefab.transform);
            uiCamera = uiCanvas == null ? null : uiCanvas.GetComponentInChildren<Camera>();
            if (uiCamera != null)
            {
                // The render texture has a 24-bit depth buffer and matches the output image size,
                // so Capture reads the full frame.
                renderTexture = new RenderTexture(Mathf.RoundToInt(imageSize.x), Mathf.RoundToInt(imageSize.y), 24);
                uiCamera.targetTexture = renderTexture;
                uiCamera.enabled = false;
            }
        }

        private void OnDestroy()
        {
            if (uiCanvas != null)
            {
                Destroy(renderTexture);
                Destroy(uiCanvas.gameObject);
            }
        }

        public IEnumerator Compose(string routePreviewImageUrl, IReadOnlyList<PersonalRecordItem> records, UnitSystem unitSystem, Action<Texture2D> resultAction)
        {
            yield return new WaitForEndOfFrame();
            if (uiCamera == null)
            {
                Log.Warn("Composing level up image failed; couldn't create canvas/camera for overlay");
                // The callback is not invoked on this failure, so a caller waiting for it receives
                // nothing.
                yield break;
            }

            personalRecordsView = UIRect.Create<PersonalRecordsView>(uiCanvas, "personalRecordsView");
            personalRecordsView.Size = ((RectTransform)uiCanvas.transform).rect.size;
            personalRecordsView.Position = Vector2.zero;

            // The view is laid out as if it were 360 units tall and then scaled up. For a canvas
            // 800 high the scale is about 2.22, and the unscaled size becomes 360 high with the
            // width divided by the same factor.
            float scale = personalRecordsView.Height / 360f;
            personalRecordsView.Scale = Vector3.one * scale;
            personalRecordsView.Size /= scale;

            yield return new WaitForEndOfFrame();
            personalRecordsView.Url = routePreviewImageUrl;
            // Set must come after the sizing above, because PersonalRecordsView sizes its gradient
            // shadow from its current Width and Height.
            personalRecordsView.Set(records, unitSystem);
            SetLayerRecursive(personalRecordsView.gameObject, uiCanvas.gameObject.layer);

            // Resumes only once the background image and every record badge report loaded; there
            // is no time limit on this wait.
            yield return new WaitUntil(() => personalRecordsView.IsReady);

            yield return new WaitForEndOfFrame();
            uiCamera.enabled = true;
            Texture2D image = ScreenshotMaker.Capture(uiCamera, Mathf.RoundToInt(imageSize.x), Mathf.RoundToInt(imageSize.y));
            // The camera is enabled just for this capture, so it does not render on other frames.
            uiCamera.enabled = false;

            Destroy(personalRecordsView.gameObject);

            resultAction(image);
        }

        private static void SetLayerRecursive(GameObject go, int layer)
        {
            go.layer = layer;
            foreach (Transform child in go.GetComponentsInChildren<Transform>())
            {
                if (child.gameObject != go)
                {
                    SetLayerRecursive(child.gameObject, layer);
                }
            }
        }
    }
}
