/*
 * Keeps the quality badge in step with the shared graphics quality controller and with the rider
 * prioritization state. Clicking the badge toggles prioritization on the training screen's update
 * resolver, then asks the AR controller, if one exists, to refresh it.
 */
using Caliburn.Micro;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Training;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.GraphicQuality;
using Sydenor.UI.Training.AR;
using Sydenor.UI.UIToolkit.Training;
using PeldaRia.Logging;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Sys.Debug.AdminDebugView
{
	public class GraphicsQualityViewController : ViewController
	{
		private GraphicsQualityView view;
		private IFeatureFlagManager featureFlagManager;
		private ScreenStack screensStack;

		protected override void Awake()
		{
			base.Awake();

			view = GetComponent<GraphicsQualityView>();
			view.ButtonClicked = OnButtonClick;

			featureFlagManager = IoC.Get<IFeatureFlagManager>();

			screensStack = UIController.Instance.ScreenStack;
		}

		private void Update()
		{
			// Level updates run on frames where frameCount mod 10 is 0, and prioritization on
			// frames where it is 1, so the two never share a frame.
			if (Time.frameCount % 10 == 0)
			{
				UpdateLevel();
			}

			if (Time.frameCount % 10 == 1)
			{
				UpdatePriorityRiders();
			}
		}

		private void UpdateLevel()
		{
			var gfx = GraphicsQualityController.SharedInstance;
			if (gfx == null)
			{
				return;
			}

			if (gfx.QualityMode == GraphicsQualityController.QualityModeEnum.NewQuality)
			{
				// Level 5 shows the automatically chosen level with an "A" suffix, such as "3A".
				// Any other mode than NewQuality shows "-".
				if (gfx.QualityLevel == 5)
				{
					view.SetLevel($"{gfx.AutoQualityLevel}A");
				}
				else
				{
					view.SetLevel($"{gfx.QualityLevel}");
				}
			}
			else
			{
				view.SetLevel("-");
			}
		}

		private void UpdatePriorityRiders()
		{
			// With no training screen or controller, the feature flag is shown instead, defaulting
			// to false.
			bool isEnabled = GetUpdateResolver()?.CanUsePriorityRiders ?? featureFlagManager.GetBool(FeatureFlag.RidersPrioritization, false);
			view.SetRidersPrioritization(isEnabled);
		}

		private RidersUpdateResolver GetUpdateResolver()
		{
			var screen = screensStack?.GetScreen(s => s is TrainingScreen) as TrainingScreen;
			if (screen == null || screen.BaseController == null)
			{
				return null;
			}

			return screen.BaseController.UpdateResolver;
		}

		private void OnButtonClick()
		{
			var resolver = GetUpdateResolver();
			if (resolver == null)
			{
				return;
			}

			resolver.CanUsePriorityRiders = !resolver.CanUsePriorityRiders;

			var controller = GameObject.FindFirstObjectByType<TrainingARController>();
			if (controller != null)
			{
				controller.RefreshUpdateResolver();
			}
		}
	}
}
