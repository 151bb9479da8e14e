using System;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.Events;
using PeldaRia.UI.Util;

namespace PeldaRia.UI
{
    /// <summary>
    /// A full-screen view. CreateScreen picks the variant made for the platform.
    /// </summary>
    public class UIScreen : UIView, IEscapeHandler
    {
        public virtual bool BlockEscape => false;

        /// <summary>
        /// The last screen among its siblings is on top.
        /// </summary>
        public bool IsOnTop => transform.parent == null || GetSiblingIndex() == transform.parent.childCount - 1;

        public ScreenStyle Style { get; set; } = ScreenStyle.Plain;

        /// <summary>
        /// Escape closes the screen.
        /// </summary>
        public bool CloseOnEscape { get; set; }

        public virtual void OnEscape()
        {
            if (CloseOnEscape && !BlockEscape)
            {
                Close();
            }
        }

        public virtual void Close() => Destroy(gameObject);

        public ScreenControllerBase GetController() => GetComponent<ScreenControllerBase>();

        public T GetController<T>() where T : ScreenControllerBase => GetComponent<T>();

        private UIDialogsView dialogsView;

        /// <summary>
        /// Created on first use, on top of the screen's children.
        /// </summary>
        protected UIDialogsView DialogsView => dialogsView != null ? dialogsView : dialogsView = CreateDialogsView();

        protected virtual UIDialogsView CreateDialogsView() => Create<UIDialogsView>(transform, "DialogsView");

        public virtual void HideDialog(UIView dialog, Action completed = null) => DialogsView.HideDialog(dialog, completed);

        /// <summary>
        /// In the editor, the platform family the app lays out for (setting EditorPlatformType).
        /// </summary>
        public static PlatformType EditorPlatformType { get; set; } = PlatformType.Desktop;

        /// <summary>
        /// TDesktop on desktop and TV, TBase on mobile.
        /// </summary>
        public static TBase CreateScreen<TBase, TDesktop>() where TBase : UIScreen where TDesktop : TBase =>
            Platform.IsMobile ? Create<TBase>() : Create<TDesktop>();

        public static TBase CreateScreen<TBase, TDesktop, TMobile>() where TBase : UIScreen where TDesktop : TBase where TMobile : TBase =>
            Platform.IsMobile ? Create<TMobile>() : Create<TDesktop>();

        public static TBase CreateScreen<TBase, TDesktop, TMobile, TTvOs>() where TBase : UIScreen where TDesktop : TBase where TMobile : TBase where TTvOs : TBase =>
            Platform.IsTvOs ? Create<TTvOs>() : Platform.IsMobile ? Create<TMobile>() : Create<TDesktop>();
    }
}
