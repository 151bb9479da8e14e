/*
 * Pairs a gender with its icon sprite loaded from Resources. Instances come only from
 * GetGenderViewData, because the constructor is private.
 */
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Common.Picker.Gender
{
    public class GenderViewData
    {
        public UserGender Gender { get; private set; }
        public Sprite Icon { get; private set; }

        private GenderViewData(UserGender gender, Sprite icon)
        {
            Gender = gender;
            Icon = icon;
        }

        /// <summary>
        /// Each call loads the sprite and returns a new instance.
        /// </summary>
        public static GenderViewData GetGenderViewData(UserGender gender)
        {
            switch (gender)
            {
                case UserGender.Male: return new GenderViewData(gender, Resources.Load<Sprite>("Images/Icons/gender-male"));
                case UserGender.Female: return new GenderViewData(gender, Resources.Load<Sprite>("Images/Icons/gender-female"));
                // Any gender other than Male or Female falls back to the male icon.
                default: return new GenderViewData(gender, Resources.Load<Sprite>("Images/Icons/gender-male"));
            }
        }
    }
}
