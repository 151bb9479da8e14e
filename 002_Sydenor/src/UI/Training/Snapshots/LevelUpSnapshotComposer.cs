/*
 * Builds a level-up image by drawing a notification on a separate canvas, capturing it with that
 * canvas's camera and blending the capture onto a given screenshot. Start instantiates the canvas
 * prefab and keeps its camera disabled, so it renders only inside Compose. OnDestroy removes the
 * canvas. Compose is a coroutine that checks its inputs, builds the notification and captures it.
 * It then alpha-blends the overlay pixel by pixel into the screenshot, prepares that texture for
 * posting and hands it to the callback.
 */
using Sydenor.Backend.Translation;
using System;
using System.Collections;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Career.Session;
using Sydenor.UI.Training.Notifications.Basic;
using PeldaRia.Logging;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Snapshots
{
    public class LevelUpSnapshotComposer : MonoBehaviour
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        
        
        private Camera uiCamera;
        private Transform uiCanvas;

        private void Start()
        {
            GameObject levelUpCanvasPrefab = Resources.Load<GameObject> ("AnimatedObjects/LevelUp/LevelUpCanvas"); 
            uiCanvas = Instantiate(levelUpCanvasPrefab.transform);
            uiCamera = uiCanvas == null ? null : uiCanvas.GetComponentInChildren<Camera>();
            if (uiCamera != null)
            {
                uiCamera.enabled = false;
            }
        }

        private void OnDestroy()
        {
            if (uiCanvas != null)
            {
                Destroy(uiCanvas.gameObject);
            }
        }
        
        public IEnumerator Compose(Texture2D screenshot, CareerLevelChange levelChangedInfo, Action<Texture2D> resultAction)
        {
            yield return new WaitForEndOfFrame();
            if (uiCamera == null)
            {
                Log.Warn("Composing level up image failed; couldn't create canvas/camera for overlay");
                // In the failure paths where a screenshot exists it is destroyed, and the callback
                // is never invoked; callers should not reuse the texture they passed in.
                Destroy(screenshot);
                yield break;
            }
            
            if (screenshot == null)
            {
                Log.Warn("Composing level up image failed; no screenshot");
                yield break;
            }
            
            if (levelChangedInfo == null)
            {
                Log.Warn("Composing level up image failed; no level change info");
                Destroy(screenshot);
                yield break;
            }

            BasicNotificationContentView notification = CreateNotification(levelChangedInfo);
            
            // Yielding once more lets the notification created above be built before the camera
            // renders it.
            yield return new WaitForEndOfFrame();
            uiCamera.enabled = true;
            // The overlay is captured at the screenshot's own dimensions, so BlendOn can read both
            // textures with the same pixel coordinates.
            Texture2D screenshotWithOverlay = ScreenshotMaker.Capture(uiCamera, screenshot.width, screenshot.height);
            uiCamera.enabled = false;
            
            // Destroys the notification GameObject so it does not appear in later captures.
            if (notification != null)
            {
                Destroy(notification.gameObject);
            }
            
            // blend with screenshot, destroying second screenshot
            BlendOn(screenshot, screenshotWithOverlay);
            Destroy(screenshotWithOverlay);
            
            // scale image down if needed
            ScaleDown(screenshot);
            
            // The callback receives the caller's original texture, modified in place and possibly
            // resized, not a new texture.
            resultAction(screenshot);
        }

        private void ScaleDown(Texture2D image)
        {
            ImageProcessor.PrepareImageForPosting(image);
        }

        private static void SetLayerRecursive(GameObject go, int layer)
        {
            go.layer = layer;
            // GetComponentsInChildren returns the object itself as well as its descendants, so the
            // self check is what stops the recursion from calling itself on the same object
            // forever.
            foreach (Transform child in go.GetComponentsInChildren<Transform>())
            {
                if (child.gameObject != go)
                {
                    SetLayerRecursive(child.gameObject, layer);
                }
            }
        }

        private BasicNotificationContentView CreateNotification(CareerLevelChange levelChangedInfo)
        {
            BasicNotificationContentView notification = UIRect.Create<BasicNotificationContentView>(uiCanvas, "levelUpNotification");
            // This is only a starting size; SetPreferredSizes below may change it, which is why
            // Width is read after that call.
            notification.Size = new Vector2(560, 124);
            
            var rectTransform = notification.transform as RectTransform;
            if (rectTransform == null)
            {
                Log.Warn("Composing level up image failed! Could not get notification transform");
                Destroy(notification.gameObject);
                return null;
            }
            // With both anchors at the top center, Position is measured from the top middle of the
            // canvas: x = -Width/2 centers the notification horizontally and y is set to 60.
            rectTransform.anchorMin = new Vector2(0.5f, 1);
            rectTransform.anchorMax = new Vector2(0.5f, 1);

            var currentLevel = levelChangedInfo.CurrentMainLevel;
            var newLevelIndex = levelChangedInfo.NewLevelIndex;
            string text = I18n.Training.Get("levelUpNotificationText");
            // The level index is zero-based, so an index of 4 is shown as "Title 5".
            string title = $"{currentLevel.Title} {newLevelIndex + 1}";
            string url = currentLevel.BadgeData.Url;
            Color color = currentLevel.GetColor();
            
            notification.Set(new BasicNotificationData { Text = text, Title = title, TitleColor = color, Url = url });
            notification.SetPreferredSizes();
            notification.Position = new Vector2(-notification.Width / 2, 60);
            
            // Puts the notification and every child on this composer's GameObject layer.
            SetLayerRecursive(notification.gameObject, gameObject.layer);
            return notification;
        }

        private void BlendOn(Texture2D texture, Texture2D layer)
        {
            for (int i = 0; i < texture.height; i++)
            {
                for (int j = 0; j < texture.width; j++)
                {
                    Color c = texture.GetPixel(j, i);
                    // Rebuilding the color without alpha makes every output pixel fully opaque.
                    c = new Color(c.r, c.g, c.b);
                    Color x = layer.GetPixel(j, i);
                    if (x.a > 0.0f)
                    {
                        // Overlay pixels are mixed in by their alpha. A black base under a white
                        // overlay at alpha 0.5 becomes grey 0.5, and fully transparent overlay
                        // pixels leave the base unchanged.
                        c = Color.Lerp(c, new Color(x.r, x.g, x.b), x.a);
                    }
                    texture.SetPixel(j, i, c);
                }
            }
            // Apply uploads the SetPixel changes to the GPU; without it, rendering would still
            // show the unblended screenshot.
            texture.Apply();
        }
    }

}
