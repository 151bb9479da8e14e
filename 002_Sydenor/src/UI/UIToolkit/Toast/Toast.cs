/*
 * Builds one toast from the shared toast template: message text and colour, an icon tinted and
 * loaded from Resources, and a close button that detaches the toast. It tags its root with the
 * toast class, which ToastController uses to find existing toasts.
 */
using Sydenor.UI.Common.Styles;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Toast
{
    public class Toast : UitkTemplateScript
    {
        public Toast(ToastStyle style, string text) : base(UitkScreensManager.Toast.CloneTree())
        {
            Root.EnableInClassList("toast", true);

            var label = Root.AssertQ<Label>("Message");
            label.style.color = style.TextColor;
            label.text = text;

            var icon = Root.AssertQ("Icon");
            icon.style.unityBackgroundImageTintColor = style.IconColor;
            icon.style.backgroundImage = Resources.Load<Texture2D>(style.IconPath);

            var closeButton = Root.AssertQ<Button>("CloseButton");
            closeButton.clicked += () => Root.RemoveFromHierarchy();
            
            // On tvOS these toasts can disappear only through the controller's timeout.
            if(Platform.IsTvOs)
                closeButton.SetDisplay(false);
        }
    }
}
