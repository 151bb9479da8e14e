/*
 * Base for composers that draw a UI Toolkit panel into its panel settings' target texture and copy
 * the result back as a Texture2D. Init must run before Compose, because it caches the document
 * root, the target RenderTexture and the user's unit system. Compose starts a coroutine that waits
 * for two end-of-frame points, reads the texture, closes the panel through CloseAction and
 * completes the pending task held in tcs.
 */
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.User;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Composers
{
    public class UitkComposer : MonoBehaviourWithLog
    {
        protected UIDocument document;
        protected VisualElement root;
        protected RenderTexture renderTexture;

        public UnitSystem UnitSystem { get; private set; }

        private TaskCompletionSource<Texture2D> tcs;

        public Action CloseAction { get; set; }

        protected void Close()
        {
            CloseAction?.Invoke();
        }
        
        public virtual void Init()
        {
            document = GetComponent<UIDocument>();
            root = document.rootVisualElement;
            var panelSettings = document.panelSettings;
            renderTexture = panelSettings.targetTexture;
            // Falls back to the enum's default value when no profile manager or user is available.
            UnitSystem = IoC.Get<IUserProfileManager>()?.GetUser()?.UnitSystem ?? default(UnitSystem);
        }

        public async Task<Texture2D> Compose()
        {
            tcs = new TaskCompletionSource<Texture2D>();
            StartCoroutine(WaitForRenderAndGrabAndClear());
            return await tcs.Task;
        }

        protected async Task<bool> WaitForImageLoad(RemoteImage image)
        {
            var tcs = new TaskCompletionSource<bool>();
            Action onImageLoaded = () => tcs.SetResult(true);
            image.ImageLoaded += onImageLoaded;
            await tcs.Task;
           
            // Unsubscribes after the first load so the handler does not set the same completion
            // source again.
            image.ImageLoaded -= onImageLoaded;
            return true;
        }

        private Texture2D RenderAndClose()
        {
            var texture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);
            RenderTexture.active = renderTexture;
            // ReadPixels copies from RenderTexture.active, so the target is made active first and
            // reset to null afterwards.
            texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            texture.Apply(false);
            RenderTexture.active = null;
            Close();
            return texture;
        }

        private IEnumerator WaitForRenderAndGrabAndClear()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            tcs.SetResult(RenderAndClose());
        }
    }
}
