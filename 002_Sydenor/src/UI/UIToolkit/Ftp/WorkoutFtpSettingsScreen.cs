/*
 * Lets the user edit their FTP, either typed in or taken from an automatic estimate, and their
 * weight. When exhibition mode and a feature flag are on, it also edits an athlete id, gender and
 * birth year. Awake resolves the services and builds the gender options, and LoadViews depends on
 * both. LoadViews seeds working fields from the stored profile and local settings, binds the UI
 * elements, and wires validation callbacks that copy only valid input back into those fields.
 * Close writes the fields back: it saves or resets the FTP depending on the toggle, then saves the
 * exhibition data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Sort;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Dropdown;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Threading;
using PeldaRia.Utils.Units;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;
using QRDialog = Sydenor.UI.UIToolkit.Common.Dialogs.QRDialog;

namespace Sydenor.UI.UIToolkit.Ftp
{
    public class WorkoutFtpSettingsScreen : UitkScreen, IScaling<DashboardScaling>
    {
        /// <summary>
        /// Amount the minus and plus buttons add to or take from the FTP field; for example, 200
        /// becomes 195 or 205.
        /// </summary>
        private const int ModifyFtpStep = 5;
        /// <summary>
        /// Lowest birth year the birth year field accepts; the upper bound is maxBirthYear.
        /// </summary>
        private const int MinBirthYear = 1900;
        /// <summary>
        /// Birth year shown when no exhibition athlete info was loaded.
        /// </summary>
        private const int DefaultBirthYear = 2000;
        /// <summary>
        /// Smallest athlete id treated as valid; anything lower shows the error and sets
        /// athleteIdValue to -1.
        /// </summary>
        private const int MinAthleteId = 1;

        private Button closeButton;
        private Button backgroundButton;

        private Toggle autoEstimateFtpToggle;
        private Label autoEstimateFtpValueLabel;
        private IntegerFieldContainer ftpValueFieldContainer;
        private Button ftpValueMinusButton;
        private Button ftpValuePlusButton;
        private Label ftpValueErrorLabel;
        private Label tryFtpLabel;

        // Exhibition mode
        private VisualElement exhibitionModeSection;
        private VisualElement athleteIdSection;
        private IntegerFieldContainer athleteIdValueFieldContainer;
        private Label athleteIdValueErrorLabel;

        private IntegerFieldContainer weightValueFieldContainer;
        private Label weightUnitLabel;
        private Label weightValueErrorLabel;

        private VisualElement genderSection;
        private Button genderValueButton;

        private VisualElement birthYearSection;
        private IntegerFieldContainer birthYearValueFieldContainer;
        private Label birthYearValueErrorLabel;

        private Button powerAndHeartZoneSettigsButton;

        private IUserProfileManager userProfileManager;
        private IUserSettingsManager userSettingsManager;
        private IAppSettingsManager appSettingsManager;
        private IFeatureFlagManager featureFlagManager;
        private SydenorUrlProvider urlProvider;

        /// <summary>
        /// Last valid FTP entered. Invalid input leaves it unchanged, and Close saves it in manual
        /// mode.
        /// </summary>
        private int ftpValue;

        /// <summary>
        /// Always held in kilograms, whatever unit system the field displays.
        /// </summary>
        private float weightValue;
        private UserGender genderValue;
        /// <summary>
        /// Becomes -1 while the id field holds invalid input, so closing in that state stores the
        /// id as "-1".
        /// </summary>
        private int athleteIdValue;

        /// <summary>
        /// Read once when the screen is constructed; it is the inclusive upper bound for the birth
        /// year.
        /// </summary>
        private readonly int maxBirthYear = DateTime.Now.Year;
        private int birthYearValue = DefaultBirthYear;

        /// <summary>
        /// Filled in Awake. The order of its entries is the order the gender dropdown lists them,
        /// and that index order is how a selection maps back to a gender.
        /// </summary>
        private Dictionary<UserGender, string> categoryDropdownOptions;

        protected override bool ApplySafeRightOffset => true;

        public override void OnEscape()
        {
            Close();
        }

        protected override void LoadViews()
        {
            base.LoadViews();

            // Working values start from the stored profile. Exhibition info can override them
            // below.
            var user = userProfileManager.GetUser();

            ftpValue = user.Ftp;

            weightValue = user.Weight;
            // Read once here; it decides whether stored athlete info is applied and whether the
            // athlete id, gender and birth year sections are shown.
            var exhibitionModeEnabled = featureFlagManager.GetBool(FeatureFlag.AthleteSnapshotCCA, defaultValue: false);
            var exhibitionModeAthletInfo = userSettingsManager.GetLocalSettings()?.ValvoLiaAthleteInfo;
            if (exhibitionModeAthletInfo != null && exhibitionModeEnabled)
            {
                // If the stored id is not a number, athleteIdValue keeps its current value, which
                // is 0 on a fresh screen.
                if (int.TryParse(exhibitionModeAthletInfo.Id, out var parsedAthleteId))
                {
                    athleteIdValue = parsedAthleteId;
                }

                // Stored exhibition weight replaces the profile weight.
                weightValue = (float)exhibitionModeAthletInfo.WeightKg;
                genderValue = exhibitionModeAthletInfo.Gender;
                birthYearValue = exhibitionModeAthletInfo.BirthYear;
            }

            closeButton = root.AssertQ<Button>("CloseButton");
            backgroundButton = root.AssertQ<Button>("BackgroundButton");

            autoEstimateFtpToggle = root.AssertQ<Toggle>("AutoestimateFtpToggle");
            autoEstimateFtpValueLabel = root.AssertQ<Label>("AutoestimateFtpValueLabel");
            ftpValueFieldContainer = new IntegerFieldContainer(root.AssertQ("ModifyFtpFieldContainer"));
            ftpValueMinusButton = root.AssertQ<Button>("FtpValueMinusButton");
            ftpValuePlusButton = root.AssertQ<Button>("FtpValuePlusButton");
            ftpValueErrorLabel = root.AssertQ<Label>("FtpValueErrorLabel");
            tryFtpLabel = root.AssertQ<Label>("TryFtpLabel");

            exhibitionModeSection = root.AssertQ("ExhibitionModeSection");
            athleteIdSection = root.AssertQ("AthleteIdSection");
            athleteIdValueFieldContainer = new IntegerFieldContainer(root.AssertQ("AthleteIdValueFieldContainer"));
            athleteIdValueErrorLabel = root.AssertQ<Label>("AthleteIdValueErrorLabel");

            weightValueFieldContainer = new IntegerFieldContainer(root.AssertQ("WeightValueFieldContainer"));
            weightUnitLabel = root.AssertQ<Label>("WeightUnitLabel");
            weightValueErrorLabel = root.AssertQ<Label>("WeightValueErrorLabel");

            genderSection = root.AssertQ("GenderSection");
            genderValueButton = root.AssertQ<Button>("GenderValueButton");

            birthYearSection = root.AssertQ("BirthYearSection");
            birthYearValueFieldContainer = new IntegerFieldContainer(root.AssertQ("BirthYearValueFieldContainer"));
            birthYearValueErrorLabel = root.AssertQ<Label>("BirthYearValueErrorLabel");

            powerAndHeartZoneSettigsButton = root.AssertQ<Button>("PowerAndHeartZoneSettingsButton");


            closeButton.Clicked(Close);
            backgroundButton.Clicked(Close);

            // In auto mode only the estimate label is visible. In manual mode the field is shown,
            // and its error stays visible while the current entry is invalid; an empty field is
            // checked as 0.
            autoEstimateFtpToggle.Toggled(enabled =>
            {
                autoEstimateFtpValueLabel.SetDisplay(enabled);
                ftpValueFieldContainer.SetDisplay(!enabled);
                ftpValueErrorLabel.SetDisplay(!enabled && !UserConstants.MmdFtp.IsValid(ftpValueFieldContainer.Value.GetValueOrDefault()));
            }, null);
            autoEstimateFtpToggle.value = user.AutoEstimatedFtpMode;

            // Not awaited; the estimate label fills in when the request completes.
            SetAutoEstimateFtp().AsyncCall();

            // Invalid or empty input marks the field with the error style but leaves ftpValue at
            // its last valid value.
            ftpValueFieldContainer.OnChanged = val =>
            {
                if (val.HasValue && UserConstants.MmdFtp.IsValid(val.Value))
                {
                    ftpValueErrorLabel.SetDisplay(false);
                    ftpValueFieldContainer.Root.AssertQ<TextField>().EnableInClassList("textFieldError", enable: false);
                    ftpValue = val.Value;
                }
                else
                {
                    ftpValueErrorLabel.SetDisplay(true);
                    ftpValueFieldContainer.Root.AssertQ<TextField>().EnableInClassList("textFieldError", enable: true);
                }
            };
            ftpValueFieldContainer.Value = ftpValue;

            // Value is nullable, so on an empty field these lifted operations yield null and the
            // field stays empty.
            ftpValueMinusButton.Clicked(() => ftpValueFieldContainer.Value -= ModifyFtpStep);
            ftpValuePlusButton.Clicked(() => ftpValueFieldContainer.Value += ModifyFtpStep);

            // Message shows the accepted FTP range taken from the same bounds used for validation.
            ftpValueErrorLabel.text = I18n.Get("FtpOutOfRangeLabel", UserConstants.MmdFtp.Min, UserConstants.MmdFtp.Max);

            tryFtpLabel.Clicked(() =>
            {
                AnalyticsExtensions.Fire("workout-detail/ftp-panel", "try-ftp-tests");
                Screens.Push(new CollectionDetailScreenAddress("ftp-test", "Workout"));
            });

            // Visible only when the loaded app settings have ExhibitionMode set to true; null
            // settings hide it. TrySaveExhibitionOnClose checks this visibility before saving
            // anything.
            exhibitionModeSection.SetDisplay(appSettingsManager?.Load()?.ExhibitionMode == true);
            // The athlete specific sections also need the feature flag.
            athleteIdSection.SetDisplay(exhibitionModeEnabled);

            athleteIdValueFieldContainer.OnChanged = val =>
            {
                if (val.HasValue && val.GetValueOrDefault() >= MinAthleteId)
                {
                    athleteIdValueErrorLabel.SetDisplay(false);
                    athleteIdValueFieldContainer.Root.AssertQ<TextField>().EnableInClassList("textFieldError", enable: false);
                    athleteIdValue = val.Value;
                }
                else
                {
                    athleteIdValueErrorLabel.SetDisplay(true);
                    athleteIdValueFieldContainer.Root.AssertQ<TextField>().EnableInClassList("textFieldError", enable: true);
                    // Invalid ids are stored as -1 rather than keeping the previous valid id.
                    athleteIdValue = -1;
                }
            };
            athleteIdValueFieldContainer.Value = athleteIdValue;

            athleteIdValueErrorLabel.text = I18n.Get("AthleteIdErrorLabel", 0);

            weightValueFieldContainer.OnChanged = val =>
            {
                // The entry is converted to kilograms before the range check, so validation always
                // happens in metric. For example, 150 lb becomes about 68 kg.
                float? weightInKg = val.HasValue ? GetWeightInKilograms(val.Value) : null;
                if (weightInKg != null && UserConstants.MmdWeight.IsValid(weightInKg.Value, UnitSystem.Metric))
                {
                    weightValueErrorLabel.SetDisplay(false);
                    weightValueFieldContainer.Root.AssertQ<TextField>().EnableInClassList("textFieldError", enable: false);
                    weightValue = weightInKg.Value;
                }
                else
                {
                    weightValueErrorLabel.SetDisplay(true);
                    weightValueFieldContainer.Root.AssertQ<TextField>().EnableInClassList("textFieldError", enable: true);
                }
            };
            // The stored kilograms are shown in the user's unit, rounded down when converted to
            // pounds, without firing the validation callback.
            weightValueFieldContainer.SetValueWithoutNotify(GetWeightInUserUnitSystem(weightValue, false));

            weightUnitLabel.text = UnitSystem == UnitSystem.Metric ? "KG" : "LB";
            // The minimum is rounded up and the maximum rounded down, so both shown bounds fall
            // inside the range that is actually accepted.
            weightValueErrorLabel.text = I18n.Other.Get("userProfileWeightErrorMessageFormat",
                GetWeightInUserUnitSystem(UserConstants.MmdWeight.Min, true),
                GetWeightInUserUnitSystem(UserConstants.MmdWeight.Max, false));
            weightValueErrorLabel.SetDisplay(false);

            genderSection.SetDisplay(exhibitionModeEnabled);
            genderValueButton.Clicked(OpenGenderCategoryDropdown);
            // genderValue must be a key of categoryDropdownOptions, or this indexer throws.
            genderValueButton.text = categoryDropdownOptions[genderValue];

            birthYearSection.SetDisplay(exhibitionModeEnabled);

            birthYearValueFieldContainer.OnChanged = val =>
            {
                // Accepts years from MinBirthYear through the current year, both inclusive.
                if (val.HasValue && val.Value >= MinBirthYear && val.Value <= maxBirthYear)
                {
                    birthYearValueErrorLabel.SetDisplay(false);
                    birthYearValueFieldContainer.Root.AssertQ<TextField>().EnableInClassList("textFieldError", enable: false);
                    birthYearValue = val.Value;
                }
                else
                {
                    birthYearValueErrorLabel.SetDisplay(true);
                    birthYearValueFieldContainer.Root.AssertQ<TextField>().EnableInClassList("textFieldError", enable: true);
                }
            };
            birthYearValueFieldContainer.Value = birthYearValue;

            birthYearValueErrorLabel.text = I18n.Get("BirthYearErrorLabel", MinBirthYear, maxBirthYear);

            // Opens the zone settings page directly when an external browser is available;
            // otherwise it shows the same URL as a QR code.
            powerAndHeartZoneSettigsButton.Clicked(() =>
            {
                var powerAndHeartZonesSettingsWebUrl =
                    urlProvider.GetPublicUrl(RidersPortalAuthUrl.ZonesSettings.ToPublic());

                if (AppConfig.CanUseExternalBrowser)
                {
                    UIUtils.OpenUrl(powerAndHeartZonesSettingsWebUrl);
                }
                else
                {
                    var viewModel = QRDialogViewModelFactory.CreateFromStringUrl(
                        powerAndHeartZonesSettingsWebUrl.ToString(),
                        title: I18n.Get("WorkoutSettingsPowerZoneSettings"));

                    var dialog =
                        QRDialog.Create(viewModel);
                    ShowDialog(dialog);
                }
            });
        }

        /// <summary>
        /// Where a neighbour can be hidden by the exhibition checks, Up and Down list more than one
        /// candidate, nearest first, following the layout sketched below.
        /// </summary>
        protected override void SetUpNavigation(global::Sydenor.UI.UIToolkit.Common.UitkNavigation navigation)
        {
            // Close      ftpValueMinusButton
            //            autoEstimateFtpToggle
            //              athleteIdValueFieldContainer
            //              weightValueFieldContainer               ftpValuePlusButton
            //              genderValueButton
            //              birthYearValueFieldContainer
            //              powerAndHeartZoneSettigsButton
            closeButton
                .Navigation(navigation)
                .Down(autoEstimateFtpToggle);

            autoEstimateFtpToggle
                .Navigation(navigation)
                .Up(closeButton)
                .Right(ftpValueMinusButton)
                .Down(athleteIdValueFieldContainer, weightValueFieldContainer, powerAndHeartZoneSettigsButton);

            ftpValueMinusButton
                .Navigation(navigation)
                .Left(autoEstimateFtpToggle)
                .Right(ftpValuePlusButton)
                .Up(closeButton)
                .Down(athleteIdValueFieldContainer, weightValueFieldContainer, powerAndHeartZoneSettigsButton);

            ftpValuePlusButton
                .Navigation(navigation)
                .Left(ftpValueMinusButton)
                .Up(closeButton)
                .Down(athleteIdValueFieldContainer, weightValueFieldContainer, powerAndHeartZoneSettigsButton);

            ftpValueFieldContainer.Root
                .Navigation(navigation)
                .Up(closeButton)
                .Down(athleteIdValueFieldContainer, weightValueFieldContainer, powerAndHeartZoneSettigsButton)
                .Right(ftpValueMinusButton);

            athleteIdValueFieldContainer.Root
                .Navigation(navigation)
                .Up(autoEstimateFtpToggle)
                .Down(weightValueFieldContainer, powerAndHeartZoneSettigsButton);

            weightValueFieldContainer.Root
                .Navigation(navigation)
                .Up(athleteIdValueFieldContainer, autoEstimateFtpToggle)
                .Down(genderValueButton, powerAndHeartZoneSettigsButton);

            genderValueButton
                .Navigation(navigation)
                .Up(weightValueFieldContainer)
                .Down(birthYearValueFieldContainer);

            birthYearValueFieldContainer.Root
                .Navigation(navigation)
                .Up(genderValueButton)
                .Down(powerAndHeartZoneSettigsButton);

            powerAndHeartZoneSettigsButton
                .Navigation(navigation)
                .Up(birthYearValueFieldContainer, weightValueFieldContainer, autoEstimateFtpToggle)
                .Down(closeButton);

            // Focus starts on the close button.
            navigation.Default = closeButton;
        }

        protected override void Awake()
        {
            base.Awake();

            // Marks the screen as an overlay drawn over the screen beneath it.
            IsOverlayScreen = true;

            // Male is index 0 and Female is index 1; OpenGenderCategoryDropdown maps dropdown
            // indexes back to genders through this order.
            categoryDropdownOptions = new Dictionary<UserGender, string>
            {
                { UserGender.Male, I18n.Get("GenderMale").ToUpper() },
                { UserGender.Female, I18n.Get("GenderFemale").ToUpper() }
            };

            userProfileManager = IoC.Get<IUserProfileManager>();
            userSettingsManager = IoC.Get<IUserSettingsManager>();
            // Resolved by its concrete type, not by the interface the field is declared as.
            appSettingsManager = IoC.Get<AppSettingsManager>();
            featureFlagManager = IoC.Get<IFeatureFlagManager>();
            urlProvider = IoC.Get<SydenorUrlProvider>();
        }

        /// <summary>
        /// Every close path (the close button, background, Escape) ends here, so the values are
        /// saved after the base close runs.
        /// </summary>
        public override void Close()
        {
            base.Close();

            if (!autoEstimateFtpToggle.value)
            {
                // Saves ftpValue, the last valid entry, not whatever text is in the field now.
                userProfileManager.SaveIf(u =>
                {
                    u.WithFtp(ftpValue);
                    return u.Done();
                });
            }
            else
            {
                // In auto mode the stored FTP is reset instead; the call is not awaited.
                userProfileManager.ResetUserFtpAsync().AsyncCall();
            }

            TrySaveExhibitionOnClose();
        }

        /// <summary>
        /// Does nothing unless the exhibition section was shown. Weight is then saved to the
        /// profile, whether or not the flag is on. Athlete info is written only when the flag is on
        /// and local settings exist.
        /// </summary>
        private void TrySaveExhibitionOnClose()
        {
            if (!exhibitionModeSection.GetDisplay()) return;

            userProfileManager.SaveIf(u =>
            {
                u.WithWeight(weightValue);
                return u.Done();
            });

            var exhibitionModeEnabled = featureFlagManager.GetBool(FeatureFlag.AthleteSnapshotCCA, defaultValue: false);
            if (exhibitionModeEnabled is false) return;

            var localSettings = userSettingsManager.GetLocalSettings();
            if (localSettings == null) return;

            userSettingsManager.SaveLocalSettings(s =>
            {
                // The whole athlete record is replaced with the current working values, including
                // an athlete id of -1 after invalid input.
                s.ValvoLiaAthleteInfo = new ValvoLiaAthlete
                {
                    Id = athleteIdValue.ToString(),
                    WeightKg = weightValue,
                    BirthYear = birthYearValue,
                    Gender = genderValue
                };
            });
        }

        /// <summary>
        /// Fills the auto-estimate label with the FTP returned by the profile manager.
        /// </summary>
        private async Task SetAutoEstimateFtp()
        {
            autoEstimateFtpValueLabel.text =
                (await userProfileManager.GetEstimatedUserFtpAsync()).ToString();
        }

        private void OpenGenderCategoryDropdown()
        {
            // Always 0, so the dropdown opens on the first option whatever gender is currently
            // chosen.
            var selected = 0;
            var dropdown = new DropdownList(genderValueButton, categoryDropdownOptions.Values, selected);

            dropdown.OnSelect += (i) =>
            {
                // Values and Keys of an unchanged dictionary enumerate in matching order, so index
                // i selects a label and its gender together.
                genderValueButton.text = categoryDropdownOptions.Values.ElementAt(i);
                genderValue = categoryDropdownOptions.Keys.ElementAt(i);
            };

            // The toggled style is added once the dropdown is shown and removed again by the
            // callback passed here.
            ShowDropdown(dropdown, () => genderValueButton.EnableInClassList("toggled", enable: false));

            genderValueButton.EnableInClassList("toggled", enable: true);
        }

        /// <summary>
        /// Converts kilograms to the user's display unit as a whole number. In English units, 70 kg
        /// is about 154.32 lb, which gives 155 when rounding up and 154 when rounding down. In
        /// metric the int cast truncates, so 70.7 kg shows as 70.
        /// </summary>
        private int GetWeightInUserUnitSystem(double weightInKg, bool roundToTop)
        {
            var result = weightInKg;
            if (UnitSystem == UnitSystem.English)
            {
                var calculatedValue = UnitConverter.ConvertMass(weightInKg, Unit.Kilogram, Unit.Pound);
                result = roundToTop ? Math.Ceiling(calculatedValue) : Math.Floor(calculatedValue);
            }

            return (int)result;
        }

        /// <summary>
        /// Inverse of GetWeightInUserUnitSystem without rounding; for example, 154 lb gives about
        /// 69.85 kg. Metric input passes through unchanged.
        /// </summary>
        private float GetWeightInKilograms(float weightInUserUnit)
        {
            if (UnitSystem == UnitSystem.Metric) return weightInUserUnit;
            
            var result = UnitConverter.ConvertMass(weightInUserUnit, Unit.Pound, Unit.Kilogram);

            return (float)result;
        }
    }
}
