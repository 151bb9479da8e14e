/*
 * Supplies the current user's unit system to the achievement detail header. The profile manager is
 * resolved from IoC in Awake; before then, or when there is no user, UnitSystem falls back to the
 * enum's default value.
 */
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement.Content.ControlComponents
{
    public class AchievementDetailHeaderControlComponent : MonoBehaviour
    {
        private IUserProfileManager userProfileManager;

        public UnitSystem UnitSystem => userProfileManager?.GetUser()?.UnitSystem ?? default;

        protected void Awake()
        {
            userProfileManager = IoC.Get<IUserProfileManager>();
        }
    }
}
