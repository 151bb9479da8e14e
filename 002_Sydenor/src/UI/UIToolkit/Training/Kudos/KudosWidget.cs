/*
 * A dropdown with three kudos buttons, mapped to the NetRideResponse, NetRideSignal and
 * NetRideLeading kudos types. It is placed just above its toggle button and sets up left/right
 * navigation among the three buttons. A click first closes the dropdown if it is attached to a
 * panel, then sends the kudos if the manager allows it. Button enablement follows the manager's
 * CanSendKudosChanged event once Init has subscribed.
 */
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Kudos;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Dropdown;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Toasts;
using System;
using System.Linq;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using Styles = Sydenor.UI.Common.Styles;
using Sydenor.UI.UIToolkit.Common.Analytics;

namespace Sydenor.UI.UIToolkit.Training.Kudos
{
    public class KudosWidget : UitkTemplateScript, IDropdown, ITrainingScreenWidget
    {
        private readonly Button[] kudosButtons;
        private readonly KudosButtonWidget widgetToggleButton;

        private KudosManager kudosManager;
        private UitkNavigation navigation;
        UitkNavigation IDropdown.Navigation => navigation;
        VisualElement IDropdown.Element => Root;
        Action IDropdown.OnCloseAction { get; set; }
        Action IDropdown.CloseDropdown { get; set; }

        private bool CanSendKudos => kudosManager?.CanSendKudos ?? false;
        /// <summary>
        /// The dropdown counts as shown while its root is attached to a panel.
        /// </summary>
        private bool Shown => Root.panel != null;

        public KudosWidget(VisualElement root, KudosButtonWidget kudosButton) : base(root)
        {
            // Taken from IoC so clicks work before Init. Init replaces it and is the only place
            // that subscribes to enablement changes.
            kudosManager = IoC.Get<KudosManager>();
            widgetToggleButton = kudosButton;

            var description = root.AssertQ<Label>("Description");
            // The description text key depends on whether the unit system is metric.
            description.text = I18n.Get(UnitSystem == global::PeldaRia.Utils.Units.UnitSystem.Metric ? "KudosWidgetDescription" : "KudosWidgetDescriptionImperial");

            var niceButton = root.AssertQ<Button>("KudosNice");
            var goAheadButton = root.AssertQ<Button>("KudosGoAhead");
            var followMeButton = root.AssertQ<Button>("KudosFollowMe");
            kudosButtons = new[] { niceButton, goAheadButton, followMeButton };

            niceButton.Clicked(() => SendKudos(MPCommon.Messages.KudosType.NetRideResponse));
            goAheadButton.Clicked(() => SendKudos(MPCommon.Messages.KudosType.NetRideSignal));
            followMeButton.Clicked(() => SendKudos(MPCommon.Messages.KudosType.NetRideLeading));
        }

        public void Init(KudosManager manager)
        {
            kudosManager = manager;
            kudosManager.CanSendKudosChanged += ChangeKudosButtonsEnablement;
        }

        private void SendKudos(MPCommon.Messages.KudosType type)
        {
            // The dropdown closes on any click, even when the kudos cannot be sent.
            if (Shown)
                ParentScreen.HideDropdown();

            if (!CanSendKudos)
                return;

            if (kudosManager.SendKudos(type) == SendKudosResult.Error)
                new Toast(I18n.Get("KudosFailedToSend"), Styles.ToastStyle.Error).Show(isSilent: true);

            AnalyticsExtensions.Fire($"TrainingScreen_{type}KudosButton", $"Training_SendKudos_{type}");
        }

        private void ChangeKudosButtonsEnablement(bool enabled)
        {
            kudosButtons.ForEach(button => button.SetSoftEnabled(enabled));
        }

        void IDropdown.RefreshPlacement()
        {
            if (widgetToggleButton?.Root == null || !Shown) return;

            // Converts the toggle button's content rect into the coordinate space of the
            // dropdown's parent, where top and right are applied.
            var rect = widgetToggleButton.Root.ChangeCoordinatesTo(Root.parent, widgetToggleButton.Root.contentRect);

            Root.style.right = 40;
            var MAX_Y = rect.yMin;
            var BLOCK_HEIGHT = 310f;
            // Places a 310-unit block above the button, with the top at least 40. Example: yMin
            // 500 gives top 190, while yMin 300 gives -10 and is clamped to 40.
            Root.style.top = Mathf.Max(40, MAX_Y - BLOCK_HEIGHT);
        }

        void IDropdown.ReScan()
        {
            // Created once and reused. Each rescan clears it and rebuilds the links before
            // focusing the default.
            if (navigation == null)
                navigation = new UitkNavigation(Root);

            navigation.Clear();
            SetUpNavigation(navigation);
            navigation.SetUp(Root);
            navigation.FocusDefault();
        }

        private void SetUpNavigation(UitkNavigation navigation)
        {
            var buttons = kudosButtons.Select(x => x as VisualElement).ToList();
            navigation.Default = buttons;
            // Left and right both move among the same three buttons, which are also the default
            // focus set.
            buttons.ForEach(x => x.Navigation(navigation).Left(buttons).Right(buttons));
        }
    }
}
