/*
 * Hosts at most one dialog at a time over a tinted overlay, then shows, scales, positions and
 * removes it. ShowDialog replaces any current dialog, reparents the new one and sizes
 * Design3Dialog instances. It also moves their close button onto this view and shrinks the dialog
 * when it does not fit. HideDialog hands the close button back, clears navigation, destroys the
 * dialog's game object and deactivates this view. LayoutChildren centers the dialog or pins it
 * near the top according to its Alignment, and places the moved close button in the top-right
 * corner.
 */
using System;
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Common.Dialog
{
    public class Design3DialogsView : UIView
    {
        /// <summary>
        /// Scale applied to Design3Dialog instances when the parent screen is not
        /// IScaling&lt;DashboardScaling&gt;.
        /// </summary>
        private readonly float legacyScreenDialogRatio = .7111111f;
        /// <summary>
        /// Top margin for top-aligned dialogs, multiplied by the dialog's x scale; at scale 0.7111
        /// it becomes about 56.9.
        /// </summary>
        private const float DialogInset = 80.0f;
        
        UIView currentDialog;

        /// <summary>
        /// Added in Initialize; disabled there and on every HideDialog.
        /// </summary>
        public UINavigation DialogNavigation { get; private set; }
        public bool IsDialogActive => currentDialog != null;

        private UIRect closeButton;
        Color DefaultOverlayColor => Colors.Design3.Background.Overlay;
        
        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = DefaultOverlayColor;

            DialogNavigation = gameObject.AddComponent<UINavigation>();
            DialogNavigation.enabled = false;
            
            Active = false;
        }

        /// <summary>
        /// A null dialog only logs a warning, and showing the current dialog again does nothing. A
        /// different dialog replaces the current one, which is destroyed through HideDialog first.
        /// </summary>
        public virtual void ShowDialog(UIView dialog, Action completed = null)
        {
            if (dialog == null)
            {
                log.Warn("Trying to show dialog that is null!");
                return;
            }

            if (currentDialog == dialog)
            {
                return;
            }

            if (currentDialog != null)
            {
                log.Warn($"Dialog {currentDialog.name} was not closed properly, but was replaced by another ({dialog.name})");
                HideDialog(currentDialog);
            }

            Active = true;

            this.BackgroundColor = DefaultOverlayColor;

            currentDialog = dialog;
            dialog.Parent = transform;

            if (dialog is Design3Dialog dialog3)
            {
                dialog3.SetPreferredSize();

                this.BackgroundColor = dialog3.CustomOverlayColor ?? DefaultOverlayColor;
                    
                // scale down legacy screens
                if (this.Parent.TryGetComponent<BaseScreen>(out var screen) &&
                    screen is not IScaling<DashboardScaling>)
                {
                    dialog.RectTransform.localScale = Vector3.one * legacyScreenDialogRatio;
                }

                // The close button is reparented to this view so LayoutChildren can place it in
                // the overlay's corner, and it takes the dialog's scale.
                if (dialog3.CloseButton != null)
                {
                    this.closeButton = dialog3.CloseButton;
                    this.closeButton.Parent = this.transform;
                    this.closeButton.RectTransform.localScale = dialog.RectTransform.localScale;
                }
            }

            // Fit example: a 1000x600 view with an 840x700 dialog at scale 1 gives ratios of about
            // 1.19 and 0.857. The scale is then multiplied by 0.857.
            var dialogScaleRatio = CheckForFit(dialog, out var requiredScaledown);

            if (!dialogScaleRatio)
            {
                var localScale = dialog.RectTransform.localScale;
                localScale *= requiredScaledown;
                dialog.RectTransform.localScale = localScale;
            }
            
            // Moves this overlay above its siblings so the dialog draws on top.
            SetAsLastSibling();
            completed?.Invoke();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Ignores any dialog other than the current one. The close button is put back under the
        /// dialog first, so Destroy removes it together with the dialog's game object.
        /// </summary>
        public virtual void HideDialog(UIView dialog, Action completed = null)
        {
            if (dialog == null || currentDialog != dialog)
                return;

            if (this.closeButton != null)
            {
                this.closeButton.Parent = dialog.transform;
                this.closeButton = null;
            }

            this.DialogNavigation.enabled = false;
            this.DialogNavigation.Deselect();
            this.DialogNavigation.Clear();
            
            Destroy(dialog.gameObject);
            currentDialog = null;
            completed?.Invoke();

            Active = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (currentDialog == null)
            {
                return;
            }

            var alignment = currentDialog is Design3Dialog dialog
                ? dialog.Alignment
                : Design3Dialog.VerticalAlignment.Center;

            switch (alignment)
            {
                case Design3Dialog.VerticalAlignment.Center:
                    this.currentDialog.RectTransform.pivot = new Vector2(0.5f, 0.5f);
                    this.currentDialog.Position = this.Size / 2f;
                    break;
                
                case Design3Dialog.VerticalAlignment.Top:
                    var inset = currentDialog.RectTransform.localScale.x * DialogInset;
                    this.currentDialog.RectTransform.pivot = new Vector2(0.5f, 1f);
                    this.currentDialog.Position = new Vector2(Width / 2f, inset);
                    break;
            }

            if (closeButton != null)
            {
                // A 40-unit corner margin scaled by the close button's own scale.
                var topRight = closeButton.RectTransform.localScale.x * 40;
                    
                this.closeButton.Top = topRight;
                this.closeButton.Right = this.Width - topRight;
            }
        }

        /// <summary>
        /// Reports a fit without scaling when the parent has no BaseScreen or its size is not
        /// positive. Otherwise it compares this view's size to the scaled dialog size. Both ratios
        /// must be strictly above 1, and on failure the smaller ratio is returned.
        /// </summary>
        private bool CheckForFit(UIView dialog, out float requiredScaledown)
        {
            requiredScaledown = 1;

            if (!this.Parent.TryGetComponent<BaseScreen>(out var screen))
            {
                return true;
            }

            var screenSize = screen.Size;

            if (screenSize.x <= 0 || screenSize.y <= 0)
            {
                return true;
            }

            var dialogSize = dialog.Size * (Vector2)dialog.RectTransform.localScale;
            var ratio = this.Size / dialogSize;

            if (ratio.x > 1 && ratio.y > 1)
            {
                return true;
            }


            requiredScaledown = Mathf.Min(ratio.x, ratio.y);

            return false;
        }
    }
}
