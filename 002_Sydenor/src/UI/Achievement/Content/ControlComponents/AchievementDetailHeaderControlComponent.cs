/*
 * Supplies the current user's UnitSystem from an IUserProfileManager fetched via IoC in Awake, or
 * the enum's default when the manager or user is null.
 */
using Caliburn.Micro;
using Sydenor.Backend.User;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Achievement.Content.ControlComponents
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
