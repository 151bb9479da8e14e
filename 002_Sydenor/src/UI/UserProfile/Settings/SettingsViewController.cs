/*
 * Fills the SettingsView from the user profile and writes edits back. Awake caches the view, the
 * profile manager, the cached user and the platform. Start shows the cached profile, then
 * asynchronously fetches a fresh one and shows it too. Start also makes the FTP, weight and gender
 * rows editable with their ranges and callbacks. Each Set callback updates the row text
 * immediately and saves through SaveIf, and the two message handlers redisplay incoming profile
 * data unless the controller is destroyed.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Threading;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.UserProfile.Settings
{
    public class SettingsViewController : ViewController, IHandle<UserDataChangedMessage>, IHandle<UserRefreshedMessage>
    {
        private SettingsView view;
        private IUserProfileManager userProfileManager;
        private IUserProfile user;
        private PlatformType platform;
        
        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<SettingsView>();
            userProfileManager = IoC.Get<IUserProfileManager>();
            user = userProfileManager.GetUser();
            platform = Platform.Type();
        }

        protected override void Start()
        {
            base.Start();
            UpdateUserData(user);
            UpdateWithFreshData().AsyncCall();

            var ftpMin = UserConstants.MmdFtp.Min;
            var ftpMax = UserConstants.MmdFtp.Max;
            view.FtpItem.SetEditable(ftpMin, ftpMax, I18n.Other.Get("userProfileFtpErrorMessageFormat", ftpMin, ftpMax), SetFtp);
            
            // Weight limits depend on the user's unit system. The int casts drop any fraction of
            // those limits.
            var weightMin = (int)UserConstants.MmdWeight.GetMin(user.UnitSystem);
            var weightMax = (int)UserConstants.MmdWeight.GetMax(user.UnitSystem);
            view.WeightItem.SetEditable(weightMin, weightMax, I18n.Other.Get("userProfileWeightErrorMessageFormat", weightMin, weightMax), SetWeight);
            // Gender is edited as the number 0 or 1, and SetGender casts that number to
            // UserGender.
            view.GenderItem.SetEditable(0,1,"", SetGender);
        }

        protected void Update()
        {
            // On desktop and tvOS the edited row is checked every frame so an edit ends once focus
            // moves elsewhere.
            if(platform == PlatformType.Desktop || platform == PlatformType.TvOS)
                SettingsItem.UpdateNavigationForTvOS();
        }

        public void SetWeight(double newValue)
        {
            // With English units the typed weight is in pounds. It is converted to kilograms
            // before being displayed and saved, because both expect kilograms.
            if (user.UnitSystem == UnitSystem.English)
            {
                newValue = UnitConverter.ConvertMass(newValue, Unit.Pound, Unit.Kilogram);
            }
            
            view.SetWeight(newValue, user.UnitSystem);
            userProfileManager.SaveIf(u => u.WithWeight(newValue).Done());
        }

        public void SetGender(double newValue)
        {
            view.SetGender((UserGender)(int)newValue);
            userProfileManager.SaveIf(u => u.WithGender((UserGender)(int)newValue).Done());
        }

        public void SetFtp(double newValue)
        {
            view.SetFtp((int) newValue);
            userProfileManager.SaveIf(u => u.WithFtp((int)newValue).Done());
        }

        private void UpdateUserData(IUserProfile userProfile)
        {
            if (userProfile == null)
            {
                return;
            }

            view.SetUserName(userProfile.Username);
            // A missing birth date becomes DateTime.MinValue, which SetDateOfBirth shows as not
            // set.
            view.SetDateOfBirth(userProfile.BirthDate ?? DateTime.MinValue);
            view.SetGender(userProfile.Gender);
            view.SetWeight(userProfile.Weight, userProfile.UnitSystem);
            view.SetHeight(userProfile.Height, userProfile.UnitSystem);
            view.SetFtp(userProfile.Ftp);
        }

        private async Task UpdateWithFreshData()
        {
            IUserProfile freshUser = await userProfileManager.GetUserAsync(true);
            UpdateUserData(freshUser);
        }

        void IHandle<UserDataChangedMessage>.Handle(UserDataChangedMessage message)
        {
            // Messages can arrive after the view is gone, so destroyed controllers ignore them.
            if (IsDestroyed)
            {
                return;
            }

            UpdateUserData(message.Data);
        }

        void IHandle<UserRefreshedMessage>.Handle(UserRefreshedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }

            UpdateUserData(message.User);
        }
    }
}
