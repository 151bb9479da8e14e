/*
 * Checks the in-progress training every five seconds and, once per training, logs a warning and
 * shows a five-minute error toast when simulators were used. When the in-progress training
 * changes, any toast is hidden and the warning can fire again. Debug builds skip the check.
 */
using Caliburn.Micro;
using Sydenor.Backend.Training;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.Configurations;
using PeldaRia.UI.Controller;
using System;
using UnityEngine;

namespace Sydenor.UI.Common.Training
{
	public class SimulatorNotificationController : MonoBehaviourWithLog
	{
		private const float CheckTimeStep = 5f;

		private IBuildConfig buildConfig;

		private TrainingManager trainingManager;

		private Toast simulatorNotification;

		private bool simulatorWarningTriggered;

		private float nextCheckTimestamp;

		private ITraining lastTraining;

		private void Awake()
		{
			// Both services are required; a missing registration throws here rather than failing
			// later in Update.
			buildConfig = IoC.Get<IBuildConfig>(null) ?? throw new ArgumentNullException("IBuildConfig", "Can not get IBuildConfig instance from IoC");
			trainingManager = IoC.Get<TrainingManager>(null) ?? throw new ArgumentNullException("TrainingManager", "Can not get TrainingManager instance from IoC");
		}

		private void Update()
		{
			var now = Time.time;
			if (now < nextCheckTimestamp || buildConfig.IsDebug)
			{
				return;
			}
			nextCheckTimestamp = now + CheckTimeStep;
			var training = trainingManager.GetTraining<ITraining>((ITraining training) => training.InProgress);
			if (training != lastTraining)
			{
				TryHideNotification();
				simulatorWarningTriggered = false;
				lastTraining = training;
				// Resetting the timestamp to now overrides the five-second wait set above, so the
				// next frame checks again right away.
				nextCheckTimestamp = now;
			}
			// The flag keeps the toast from being recreated on every check for the same training.
			if (training != null && training.UsedSimulators && !simulatorWarningTriggered)
			{
				log.Warn("The simulator has been used during training!");
				simulatorWarningTriggered = true;
				simulatorNotification = new Toast("Device simulator is used! The activity won't be uploaded.", ToastStyle.Error);
				simulatorNotification.Show(TimeSpan.FromMinutes(5.0));
			}
		}

		private void TryHideNotification()
		{
			if (!(simulatorNotification == null))
			{
				simulatorNotification.Hide();
				simulatorNotification = null;
			}
		}
	}
}
