/*
 * Shows or hides one pause button according to the ride screen customization settings, and
 * forwards its clicks to whatever handler is assigned to OnPauseClicked. Init, MockInit and
 * OnCustomizeUpdate all end in UpdateVisibility. That method reads the manager's pause-button
 * setting for the stored variant, unless customization is turned off.
 */
using Sydenor.Backend.Training.Customization;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Pause
{
    public class PauseButtonWidget : UitkTemplateScript, ITrainingScreenWidget, ICustomizableMock, ICustomizableAffected
    {
        private IRideScreenCustomizationManager customizationManager;
        private RideScreenVariant rideScreenVariant;

        private readonly Button pauseButton;
        
        public System.Action OnPauseClicked { get; set; }
        public bool AllowCustomization { get; set; }

        /// <summary>
        /// The || stops early, so with customization off the manager is not queried and the button
        /// is displayed whatever the variant.
        /// </summary>
        private bool PauseButtonAllowed => !AllowCustomization || this.customizationManager.GetPauseButtonWidget(rideScreenVariant).PauseButtonVisibility;
        
        public PauseButtonWidget(VisualElement root) : base(root)
        {
            customizationManager = Caliburn.Micro.IoC.Get<IRideScreenCustomizationManager>();
            pauseButton = root.AssertQ<Button>("PauseButton");
            // The lambda reads OnPauseClicked when the click happens, so a handler assigned after
            // construction still receives clicks; with no handler the click does nothing.
            pauseButton.Clicked(() => OnPauseClicked?.Invoke());
        }
        
        /// <summary>
        /// The manager passed here replaces the one taken from the IoC container in the
        /// constructor.
        /// </summary>
        public void Init(IRideScreenCustomizationManager manager, RideScreenVariant variant, bool allowCustomization = true)
        {
            rideScreenVariant = variant;
            customizationManager = manager;
            AllowCustomization = allowCustomization;

            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            pauseButton.SetDisplay(PauseButtonAllowed);
        }

        /// <summary>
        /// Unlike Init, this keeps a manager taken from the container and leaves AllowCustomization
        /// unchanged.
        /// </summary>
        void ICustomizableMock.MockInit(RideScreenVariant variant)
        {
            rideScreenVariant = variant;
            customizationManager = Caliburn.Micro.IoC.Get<IRideScreenCustomizationManager>();
            UpdateVisibility();
        }

        void ICustomizableAffected.OnCustomizeUpdate()
        {
            UpdateVisibility();
        }
    }
}
