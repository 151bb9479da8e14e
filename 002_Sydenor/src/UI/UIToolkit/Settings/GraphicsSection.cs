/*
 * Shows the graphics quality, video quality and video hardware acceleration settings, and sends
 * each change through the inherited controller. The constructor finds the three controls. Init
 * fills them from the app settings and then wires the buttons to dropdowns and the toggle to the
 * controller.
 */
using System.Linq;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Translation;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;
using VisualElementExtensions = Sydenor.UI.UIToolkit.Common.Elements.Utils.VisualElementExtensions;

namespace Sydenor.UI.UIToolkit.Settings
{
    public class GraphicsSection : SettingsSection
    {
        private readonly Button graphicsQualityButton;
		private readonly Button videoQualityButton;
		private readonly Toggle hwAccelerationToggle;

        public GraphicsSection(VisualElement root) : base(root)
        {
            graphicsQualityButton = VisualElementExtensions.AssertQ<Button>(root, "GraphicsQualityButton");
			videoQualityButton = VisualElementExtensions.AssertQ<Button>(root, "VideoQualityButton");
			hwAccelerationToggle = VisualElementExtensions.AssertQ<Toggle>(root, "HwAccelerationToggle");
        }

        public override void Init(SettingsController controller)
        {
            base.Init(controller);

			// Values are filled before the toggle's change callback is registered, so assigning
			// the stored hardware acceleration value here does not send it back to the controller
			// during Init.
			SetItemValues();

			graphicsQualityButton.Clicked(() => OpenGraphicsQualityDropdown(graphicsQualityButton));
			videoQualityButton.Clicked(() => OpenVideoQualityDropdown(videoQualityButton));

			// When the controller says hardware acceleration cannot be shown, the toggle is hidden
			// and gets no callback, so it never pushes a change.
			if (controller.CanShowVideoHwAcceleration)
				hwAccelerationToggle.RegisterValueChangedCallback(evt => controller.UpdateVideoHwAcceleration(evt.newValue));
            else hwAccelerationToggle.SetDisplay(false);
        }

        protected override void InitOnHoverHints()
        {
			OnItemHover(Root.AssertQ("GraphicsQuality"), SettingsType.GraphicsQuality);
			OnItemHover(Root.AssertQ("VideoQuality"), SettingsType.VideoQuality);
			OnItemHover(Root.AssertQ("HardwareAcceleration"), SettingsType.VideoHwAcceleration);
        }

		public void SetItemValues()
        {
			var setting = controller.AppSettingsData;
            // GraphicsQualityNew is used as a position in the item list, so a stored value of 2
            // shows the third item in upper case, and a value past the end makes ElementAt throw.
            graphicsQualityButton.text = controller.GetGraphicsQualityItems.ElementAt(setting.GraphicsQualityNew).ToUpper();
			videoQualityButton.text = controller.GetVideoQualityItem().ToUpper();
			hwAccelerationToggle.value = setting.VideoHWAcceleration;
		}

		private void OpenGraphicsQualityDropdown(Button button)
        {
			ShowDropdown(
			    button, 
			    controller.GetGraphicsQualityItems, 
			    controller.AppSettingsData.GraphicsQualityNew, 
			    i => controller.UpdateGraphicsQuality(i));
        }

        private void OpenVideoQualityDropdown(Button button)
        {
			// The label function ignores its argument and reads the settings instead. It returns
			// the translated auto label while automatic video quality is on, and the current
			// quality name otherwise.
			ShowDropdown(
			    button, 
			    controller.GetVideoQualityItems(), 
			    controller.GetVideoQualityIndex(), 
			    i => controller.UpdateVideoQuality(i), 
			    _ => controller.AppSettingsData.VideoAutoQuality ? I18n.Settings.Get("settingsGraphicsQualityItemAuto").ToUpper() : controller.GetVideoQualityItem().ToUpper());
        }
    }
}
