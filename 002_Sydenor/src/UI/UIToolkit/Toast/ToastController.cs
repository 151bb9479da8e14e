/*
 * Hosts toasts in a UIDocument created at runtime and shows each one with a fade-in, then a timed
 * fade-out and removal. Awake must run before ShowToast, since it creates the document and finds
 * the container. By default, existing toasts with the same message text are removed before the new
 * one is added.
 */
using System;
using System.Linq;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Toast
{
    public class ToastController : MonoBehaviourWithLog
    {
        private static readonly TimeSpan DefaultHideTimeout = TimeSpan.FromSeconds(6);
        
        UIDocument document;
        private VisualElement Root => document.rootVisualElement;
        private VisualElement toastContainer;

        void Awake()
        {
            document = gameObject.AddComponent<UIDocument>();
            document.panelSettings = UitkScreensManager.Instance.PanelSettings;
            document.visualTreeAsset = UitkScreensManager.ToastContainer;
            // Sorting order 1 draws this document above documents that have a lower order.
            document.sortingOrder = 1;
            toastContainer = Root.AssertQ("Container");
        }

        public void ShowToast(ToastStyle style, string message, TimeSpan? hideTimeout = null, bool hideDuplicates = true)
        {
            if (hideDuplicates)
            {
                var duplicates = toastContainer
                    .Query(className: "toast")
                    .Where(t => t.Q<Label>("Message").text == message);
                duplicates.ForEach(t => t.RemoveFromHierarchy());
            }

            var toast = new Toast(style, message).Root;
            toast.EnableInClassList("fade", true);
            toastContainer.Add(toast);
                
            // The toast is added with the fade class and loses it 10 ms later, so it starts in the
            // faded state and switches out of it after a short delay.
            toast.schedule.Execute(() => toast.EnableInClassList("fade", false)).StartingIn(10);
            // Example: with no timeout given, the fade class returns after 6000 ms and the toast
            // is removed 300 ms after that.
            toast.schedule
                .Execute(() =>
                {
                    toast.EnableInClassList("fade", true);
                    toast.schedule.Execute(toast.RemoveFromHierarchy).StartingIn(300);
                })
                .StartingIn((long)(hideTimeout ?? DefaultHideTimeout).TotalMilliseconds);
        }
    }
}
