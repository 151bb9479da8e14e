/*
 * Feeds a login onboarding screen its three fixed pages and handles language picks made on it.
 * Awake looks up the screen, the settings manager and the shared I18n instance, and copies its
 * supported language list. LoadPageData and LanguageChanged both rely on those fields, so they
 * only work after Awake. A language change applies the language, saves it, announces it and then
 * restarts navigation from the startup screen.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Command;
using Sydenor.UI.Common.Screens;


namespace Sydenor.UI.Login.Onboarding
{
    public class LoginOnboardingController : AppScreenController
    {
        private LoginOnboardingScreenBase screen;

        private AppSettingsManager appSettingsManager;
        private I18n i18n;
        /// <summary>
        /// Copied once in Awake, and LanguageChanged indexes into it, so a picker's index must
        /// follow this array's order.
        /// </summary>
        private string[] supportedLangs;

        public struct PageData
        {
            public string ImagePath;
            public string Title;
            public string Subtitle;
        }
        
        /// <summary>
        /// Pages reach the screen in this order, and their Title and Subtitle strings are handed
        /// over unchanged.
        /// </summary>
        private readonly List<PageData> pages = new List<PageData>
        {
            new PageData
            {
                ImagePath = "Images/Backgrounds/LoginOnBoarding/step1",
                Title = "LoginOnboardingTitleStepOne",
                Subtitle = "LoginOnboardingSubTitleStepOne",
            },
            new PageData
            {
                ImagePath = "Images/Backgrounds/LoginOnBoarding/step2",
                Title = "LoginOnboardingTitleStepTwo",
                Subtitle = "LoginOnboardingSubTitleStepTwo",
            },
            new PageData
            {
                ImagePath = "Images/Backgrounds/LoginOnBoarding/step3",
                Title = "LoginOnboardingTitleStepThree",
                Subtitle = "LoginOnboardingSubTitleStepThree",
            }
        };
        
        protected override void Awake()
        {
            base.Awake();
            screen = GetScreen<LoginOnboardingScreenBase>();
            appSettingsManager = IoC.Get<AppSettingsManager>();
            i18n = I18n.Instance;
            supportedLangs = i18n.SupportedLangs;
        }
        

        public void LanguageChanged(int index)
        {
            // Index 0 picks the first entry of SupportedLangs; an index outside the array throws
            // IndexOutOfRangeException before any state changes.
            var newLang = supportedLangs[index];
            i18n.SetLang(newLang);
            // Stored in the app settings as LocalFallbackLanguage, as well as applied by SetLang
            // above.
            appSettingsManager.Save(s => s.LocalFallbackLanguage = newLang);
            messenger.PublishOnBackgroundThread(new BasicSelectedLanguageChangedMessage(newLang));
            // Navigation runs last, after the language has been set, saved and announced, so the
            // startup screen is built with it already active.
            UIController.Instance.AppCommandDispatcher.Dispatch(new NavigateToStartUpScreenCommand());
        }
        
        public void LoadPageData()
        {
            // Each call appends all three pages again, and nothing here clears the screen first.
            foreach (var page in pages)
            {
                screen.AddPageData(page);
            }
        }
    }
}
