/*
 * Keeps a full-screen dimmed layer on top of its siblings while it holds any dialog. ShowDialog
 * moves a dialog into the layer, LayoutChildren centres it, and HideDialog removes it and
 * deactivates the layer once none remain.
 */
using System;
using UnityEngine;

namespace PeldaRia.UI.Dialogs
{
    /// <summary>
    /// A full-screen layer over a screen that holds its modal dialogs centred on a dimmed overlay;
    /// it hides itself when the last dialog is gone.
    /// </summary>
    public class UIDialogsView : UIView
    {
        public Color ModalOverlayColor
        {
            get => BackgroundColor;
            set => BackgroundColor = value;
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Black at 60% opacity.
            ModalOverlayColor = new Color(0f, 0f, 0f, 0.6f);
            RaycastTarget = true;
        }

        public void ShowDialog(UIView dialog, Action completed = null)
        {
            // False keeps the dialog's local placement instead of its world position; layout then
            // centres it.
            dialog.transform.SetParent(transform, false);
            Active = true;
            SetAsLastSibling();
            NeedsLayoutChildren = true;
            completed?.Invoke();
        }

        public void HideDialog(UIView dialog, Action completed = null)
        {
            if (dialog != null)
            {
                dialog.transform.SetParent(null, false);
                // Detached first because Destroy takes effect only at the end of the frame, and
                // the child count below must already leave this dialog out.
                Destroy(dialog.gameObject);
            }

            // A null dialog still re-evaluates whether the layer stays shown.
            Active = transform.childCount > 0;
            completed?.Invoke();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            StretchToParentSize();
            foreach (Transform child in transform)
            {
                var rect = child.GetComponent<UIRect>();
                if (rect != null)
                    rect.Center = Size / 2;
            }
        }
    }
}
