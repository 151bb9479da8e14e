/*
 * Turns a live set of training screen widgets into click targets while this overlay is open. A
 * click opens the widget's editor if it has one; otherwise it toggles the widget's visibility.
 * Reset restores the defaults of the editable widgets only. SetWidgets must be given the widgets
 * before clicks do anything. Done and Escape both go through Close, which runs the base close
 * before OnClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training.Customization;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Customization
{
    /// <summary>
    /// Overlay over a mocked training screen: a click on a widget opens its own editor (or flips
    /// its visibility when it has none), Reset restores every editable widget's defaults, Done
    /// closes and hands back to the caller through OnClose.
    /// </summary>
    public class CustomizationScreen : UitkScreen, IScaling<DashboardScaling>
    {
        private Button doneButton;
        private Button resetButton;
        /// <summary>
        /// Starts empty and is replaced in full by SetWidgets. Only entries that are
        /// ITrainingScreenWidget get click handling.
        /// </summary>
        private List<UitkTemplateScript> widgets = new();

        /// <summary>
        /// Called after every close, including Escape, since both go through Close.
        /// </summary>
        public Action OnClose { get; set; }
        /// <summary>
        /// Raised after a visibility toggle and after Reset, so the caller can refresh its layout.
        /// </summary>
        public Action OnWidgetVisibilityUpdate { get; set; }
        public RideScreenVariant Variant { get; private set; }

        public override string AnalyticName => "ride-screen-customization";

        protected override void Awake()
        {
            base.Awake();
            IsOverlayScreen = true;
        }

        public void SetWidgets(RideScreenVariant variant, List<UitkTemplateScript> widgetsToCustomize)
        {
            Variant = variant;
            widgets = widgetsToCustomize;
            foreach (var widget in widgets.OfType<ITrainingScreenWidget>())
            {
                widget.Root.DeactivateChildrenPicking();
                widget.Root.RegisterCallback<ClickEvent>(_ => Edit(widget));
            }
        }

        private void Edit(ITrainingScreenWidget widget)
        {
            // The editor takes priority: a widget that is both editable and visibility-toggled
            // opens its editor and is never toggled.
            if (widget is ICustomizableEditation editable)
            {
                editable.OnCustomizeEdit();
            }
            else if (widget is ICustomizableVisibility visibility)
            {
                visibility.SetWidgetVisibility(!visibility.GetWidgetVisibility());
                OnWidgetVisibilityUpdate?.Invoke();
            }
        }

        private void Reset()
        {
            // Widgets that only toggle visibility are left as they are. Each editable widget is
            // reset and then updated, in that order.
            foreach (var widget in widgets.OfType<ICustomizableEditation>())
            {
                widget.OnCustomizeReset();
                widget.OnCustomizeUpdate();
            }
            OnWidgetVisibilityUpdate?.Invoke();
        }

        protected override void LoadViews()
        {
            base.LoadViews();
            doneButton = root.AssertQ<Button>("DoneButton");
            resetButton = root.AssertQ<Button>("ResetButton");
            doneButton.Clicked(Close);
            resetButton.Clicked(Reset);
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            navigationToSet.Default = doneButton;
        }

        public override void OnEscape()
        {
            Close();
        }

        public override void Close()
        {
            // The base close runs first, then the callback, so the caller sees the overlay already
            // closed.
            base.Close();
            OnClose?.Invoke();
        }
    }
}
