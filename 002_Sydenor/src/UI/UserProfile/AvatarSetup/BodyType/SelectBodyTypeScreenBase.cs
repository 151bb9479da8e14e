/*
 * Adds a gender toggle bar above the avatar part list so the user can pick a body type. The screen
 * creates a SelectBodyTypeScreenController as its controller, and every toggle change goes to
 * Controller.SelectGender. SetGenders refills the bar from a list of gender items, and
 * UpdateAvatar reloads the 3D model from a setup. Initialize has to run before SetGenders, because
 * the bar is created there.
 */
using Sydenor.Backend.Translation;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Sys.RemoteAnalytics.Model;
using Sydenor.UI.UserProfile.AvatarSetup.Part;
using PeldaRia.UI.ToggleBar;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Sydenor.UI.UserProfile.AvatarSetup.BodyType
{
    /// <summary>
    /// The class that allows showing and configuring the list of available avatar body types
    /// </summary>
    public class SelectBodyTypeScreenBase : SelectPartScreenBase
    {
#region Constants

        private const string MaleBodyTypeIconPath = "Images/Icons/face-man";
        private const string FemaleBodyTypeIconPath = "Images/Icons/face-woman";

#endregion
        
#region Overrides - SelectPartScreenBase

        protected override BaseAvatarPartSetupScreenController<AvatarPartItem> CreateController()
        {
            // The controller is added as a component on this screen's own game object.
            return this.AddComponent<SelectBodyTypeScreenController>();
        }

        protected override string SelectedItemText => I18n.Other.Get("avatarSetupLabelSelected");

#endregion

#region Protected properties

        /// <summary>
        /// The `as` cast gives null if the base controller is not a SelectBodyTypeScreenController.
        /// </summary>
        public SelectBodyTypeScreenController Controller => base.Controller as SelectBodyTypeScreenController;
        protected UIToggleBar genderToggleBar;

#endregion
        
#region Overrides - UIElement

        protected override void Initialize()
        {
            base.Initialize();
            
            // The bar is parented to the scroll view content, so it sits inside the scrolling area
            // next to the list items.
            genderToggleBar = ToggleBarFactory.Workouts.Create(contentScrollView.Content.transform);
            genderToggleBar.name = "genderToggleBar";
            // Controller must already be set when this runs, so this line stays after
            // base.Initialize.
            genderToggleBar.OnValueChanged.AddListener(Controller.SelectGender);
            
            InitListViewAnalytics();
        }

        protected override AnalyticsComponentButtonId GetListAnalyticsId()
        {
            return new AnalyticsComponentButtonId("SelectBody_SelectItem", "SelectBodyTypeScreenBase_ContentListView");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            genderToggleBar.SetPreferredWidth();
            genderToggleBar.Left = 0f;
            // The bar sits 112 from the top, and the list is pushed down by the bar height plus a
            // 48 gap so the two do not overlap.
            genderToggleBar.Top = 112f;
            contentScrollView.Top += genderToggleBar.Height + 48f;
        }

#endregion

#region Public methods

        /// <summary>
        /// Sets the list of genders to display in the gender selection toggle bar
        /// </summary>
        public void SetGenders(List<AvatarGenderItem> genders, int userSelectedGenderIndex)
        {
            genderToggleBar.RemoveAllItems();
            foreach (AvatarGenderItem gender in genders)
            {
                // Any gender other than Male gets the female icon.
                var sprite = gender.Gender == AvatarBodyType.Male ? 
                    Resources.Load<Sprite>(MaleBodyTypeIconPath) : 
                    Resources.Load<Sprite>(FemaleBodyTypeIconPath);
                genderToggleBar.AddLabeledTemplateItem(sprite, gender.Title);
            }

            // The index is set after the items are rebuilt, so it points into the new list.
            genderToggleBar.SelectedIndex = userSelectedGenderIndex;
            // The labels may have changed, so the bar width is measured again.
            genderToggleBar.SetPreferredWidth();
        }

        /// <summary>
        /// Updates the avatar by reloading the 3D model with the given setup
        /// </summary>
        public async Task UpdateAvatar(UserAvatarSetup setup)
        {
            await avatarView.SetupModel(setup);
        }

#endregion
    }
}
