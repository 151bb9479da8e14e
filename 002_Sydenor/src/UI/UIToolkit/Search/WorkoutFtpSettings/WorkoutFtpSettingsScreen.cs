/*
 * Lets the user set FTP manually or switch to an auto-estimated FTP, and edit weight when
 * exhibition mode is on. Awake resolves the profile, settings and URL services, and LoadViews
 * depends on them. LoadViews reads the user's FTP and weight, queries the named elements and wires
 * the handlers. Those handlers copy only in-range values into ftpValue and weightValue and flag
 * anything else with an error label and style. Close, reached from the close button, the
 * background or escape, writes the values back through the profile manager.
 */
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.Backend.Localization;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using PeldaRia.Utils.Threading;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.ScreenSystem.UIToolkit;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using System;
using System.Threading.Tasks;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Search.WorkoutFtpSettings
{
	public class WorkoutFtpSettingsScreen : UitkScreen, IScaling<DashboardScaling>, IScaling
	{
		private Button closeButton;
		private Button backgroundButton;

		private Toggle autoestimateFtpToggle;
		private Label autoestimateFtpValueLabel;

		private IntegerFieldContainer ftpValueFieldContainer;
		private Button ftpValueMinusButton;
		private Button ftpValuePlusButton;
		private Label ftpValueErrorLabel;

		private Label tryFtpLabel;

		private VisualElement exhibitionModeSection;
		private IntegerFieldContainer weightValueFieldContainer;
		private Label weightValueErrorLabel;

		private Button powerAndHeartZoneSettigsButton;

		private IUserProfileManager userProfileManager;
		private AppSettingsManager appSettingsManager;
		private SydenorUrlProvider urlProvider;

		/// <summary>
		/// These hold the last values that passed the range check. Invalid entries leave them
		/// unchanged, so Close saves the last accepted value rather than what is on screen.
		/// </summary>
		private int ftpValue;
		private float weightValue;

		private const int ModifyFtpStep = 5;

		public override void OnEscape() => Close();

		protected override void LoadViews()
		{
			base.LoadViews();

			IUserProfile user = userProfileManager.GetUser();
			ftpValue = user.Ftp;
			weightValue = user.Weight;

			closeButton = root.AssertQ<Button>("CloseButton");
			backgroundButton = root.AssertQ<Button>("BackgroundButton");

			autoestimateFtpToggle = root.AssertQ<Toggle>("AutoestimateFtpToggle");
			autoestimateFtpValueLabel = root.AssertQ<Label>("AutoestimateFtpValueLabel");

			ftpValueFieldContainer = new(root.AssertQ("ModifyFtpFieldContainer"));
			ftpValueMinusButton = root.AssertQ<Button>("FtpValueMinusButton");
			ftpValuePlusButton = root.AssertQ<Button>("FtpValuePlusButton");
			ftpValueErrorLabel = root.AssertQ<Label>("FtpValueErrorLabel");

			tryFtpLabel = root.AssertQ<Label>("TryFtpLabel");

			exhibitionModeSection = root.AssertQ("ExhibitionModeSection");
			weightValueFieldContainer = new(root.AssertQ("WeightValueFieldContainer"));
			weightValueErrorLabel = root.AssertQ<Label>("WeightValueErrorLabel");

			powerAndHeartZoneSettigsButton = root.AssertQ<Button>("PowerAndHeartZoneSettingsButton");

			closeButton.Clicked(() => Close());
			backgroundButton.Clicked(() => Close());
			// With auto-estimate on, the estimate label replaces the manual field. The error label
			// shows only in manual mode, and only when the field's current value is missing or
			// outside the MmdFtp range.
			autoestimateFtpToggle.Toggled(enabled =>
			{
				autoestimateFtpValueLabel.SetDisplay(enabled);
				ftpValueFieldContainer.SetDisplay(!enabled);
				ftpValueErrorLabel.SetDisplay(!enabled && !(ftpValueFieldContainer.Value is int currentFtp && UserConstants.MmdFtp.IsValid(currentFtp)));
			});

			autoestimateFtpToggle.value = user.AutoEstimatedFtpMode;
			// Runs without being awaited, so the estimate label fills in whenever the estimate
			// arrives.
			SetAutoestimateFTP().AsyncCall();

			// Only a non-null value inside the MmdFtp range is copied into ftpValue and clears the
			// error state. Any other value shows the error label and the textFieldError class, and
			// ftpValue keeps its previous value.
			ftpValueFieldContainer.OnChanged = val =>
			{
				if (val is int value && UserConstants.MmdFtp.IsValid(value))
				{
					ftpValueErrorLabel.SetDisplay(false);
					ftpValueFieldContainer.Root.AssertQ<TextField>().EnableInClassList("textFieldError", false);

					ftpValue = val.Value;
				}
				else
				{
					ftpValueErrorLabel.SetDisplay(true);
					ftpValueFieldContainer.Root.AssertQ<TextField>().EnableInClassList("textFieldError", true);
				}
			};

			ftpValueFieldContainer.Value = ftpValue;
			// The buttons move the field's Value by ModifyFtpStep, for example 250 to 255.
			// ftpValue follows only through OnChanged.
			ftpValueMinusButton.Clicked(() => ftpValueFieldContainer.Value -= ModifyFtpStep);
			ftpValuePlusButton.Clicked(() => ftpValueFieldContainer.Value += ModifyFtpStep);
			ftpValueErrorLabel.text = I18n.Get("FtpOutOfRangeLabel", UserConstants.MmdFtp.Min, UserConstants.MmdFtp.Max);

			tryFtpLabel.Clicked(() =>
			{
				AnalyticsExtensions.Fire("workout-detail/ftp-panel", "try-ftp-tests");

				Screens.Push(new CollectionDetailScreenAddress("ftp-test", CollectionType.Workout));
			});

			// The weight section is visible only when the saved app settings report exhibition
			// mode. A null manager or null settings hides it.
			exhibitionModeSection.SetDisplay(appSettingsManager?.Load()?.ExhibitionMode == true);

			weightValueFieldContainer.OnChanged = val =>
			{
				if (val is int value && UserConstants.MmdWeight.IsValid(value))
				{
					weightValueErrorLabel.SetDisplay(false);
					weightValueFieldContainer.Root.AssertQ<TextField>().EnableInClassList("textFieldError", false);

					weightValue = val.Value;
				}
				else
				{
					weightValueErrorLabel.SetDisplay(true);
					weightValueFieldContainer.Root.AssertQ<TextField>().EnableInClassList("textFieldError", true);
				}
			};

			// The field holds whole numbers, so a stored weight of 72.8 shows as 72. weightValue
			// itself stays 72.8 unless OnChanged accepts a new value.
			weightValueFieldContainer.Value = (int)weightValue;
			weightValueErrorLabel.text = I18n.Other.Get("userProfileWeightErrorMessageFormat", UserConstants.MmdWeight.Min, UserConstants.MmdWeight.Max);

			// Opens the zone settings page in the external browser when the app allows it.
			// Otherwise the same URL is shown in a QR code dialog for another device.
			powerAndHeartZoneSettigsButton.Clicked(() =>
			{
				Uri url = urlProvider.GetPublicUrl(RidersPortalAuthUrl.ZonesSettings.ToPublic());

				if (AppConfig.CanUseExternalBrowser)
				{
					UIUtils.OpenUrl(url);
					return;
				}

				QRDialog qrDialog = QRDialog.Create(QRDialogViewModelFactory.CreateFromStringUrl(url.ToString(), I18n.Get("WorkoutSettingsPowerZoneSettings")));
				ShowDialog(qrDialog);
			});
		}

		/// <summary>
		/// Wires directional focus moves between the controls, and focus starts on the close
		/// button.
		/// </summary>
		protected override void SetUpNavigation(UitkNavigation navigation)
		{
			closeButton		.Navigation(navigation)
							.Down(autoestimateFtpToggle);

			autoestimateFtpToggle					.Navigation(navigation)
													.Up(closeButton)
													.Right(ftpValueMinusButton)
													.Down(weightValueFieldContainer, powerAndHeartZoneSettigsButton);

			ftpValueMinusButton.Navigation(navigation)
												.Left(autoestimateFtpToggle)
												.Right(ftpValuePlusButton)
												.Up(closeButton)
												.Down(weightValueFieldContainer, powerAndHeartZoneSettigsButton);

			ftpValuePlusButton.Navigation(navigation)
												.Left(ftpValueMinusButton)
												.Up(closeButton)
												.Down(weightValueFieldContainer, powerAndHeartZoneSettigsButton);

			ftpValueFieldContainer.Root.Navigation(navigation)
															.Up(closeButton)
															.Down(weightValueFieldContainer, powerAndHeartZoneSettigsButton)
															.Right(ftpValueMinusButton);

			weightValueFieldContainer.Root.Navigation(navigation)
															.Up(autoestimateFtpToggle)
															.Down(powerAndHeartZoneSettigsButton);

			powerAndHeartZoneSettigsButton.Navigation(navigation)
																.Up(weightValueFieldContainer, autoestimateFtpToggle)
																.Down(closeButton);

			navigation.Default = closeButton;
        }

        protected override void Awake()
		{
			base.Awake();
			IsOverlayScreen = true;

			userProfileManager = IoC.Get<IUserProfileManager>();
			appSettingsManager = IoC.Get<AppSettingsManager>();
			urlProvider = IoC.Get<SydenorUrlProvider>();
		}

		/// <summary>
		/// The FTP is saved as double.MinValue when auto-estimate is on, or as the last accepted
		/// manual value otherwise. Weight is saved only while the exhibition section is displayed,
		/// because that is the only time it can be edited.
		/// </summary>
		public override void Close()
		{
			base.Close();

			userProfileManager.SaveIf(u =>
			{
				u.WithFtp(autoestimateFtpToggle.value == true ? double.MinValue : ftpValue);
				return u.Done();
			});

			if (exhibitionModeSection.GetDisplay() is true)
			{
				userProfileManager.SaveIf(u =>
				{
					u.WithWeight(weightValue);
					return u.Done();
				});
			}
		}

		/// <summary>
		/// Shows the estimated FTP in the label as its default string form once the asynchronous
		/// query completes.
		/// </summary>
		private async Task SetAutoestimateFTP()
		{
			autoestimateFtpValueLabel.text = (await userProfileManager.GetEstimatedUserFtpAsync()).ToString();
		}
	}
}
