/*
 * A start button whose main part starts either Just Ride or Time Trial. The JustRide flag picks
 * its icon, text and which event fires, and setting the flag asks for a relayout.
 */
using Sydenor.Backend.Translation;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Route.Content.Widgets
{
    public class StartRideButton : MainDetailButton
    {
        /// <summary>
        /// Defaults to true, so Just Ride shows until a ride mode is set.
        /// </summary>
        private bool justRide = true;
        public bool JustRide
        {
            get { return justRide; }
            set
            {
                justRide = value;
                NeedsLayoutChildren = true;
            }
        }

        private Sprite justRideSprite;
        private Sprite timeTrialSprite;

        protected override void Initialize()
        {
            base.Initialize();

            justRideSprite = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-just_ride");
            timeTrialSprite = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-time_trial");

            // Called after the sprites load, so the first icon is not null.
            UpdateContent();
        }

        protected override void UpdateContent()
        {
            MainButton.Icon = justRide ? justRideSprite : timeTrialSprite;
            MainButton.Image.Active = true;
            MainButton.Text = I18n.Get(justRide ? "RouteDetailStartRideJustRide" : "RouteDetailStartRideTimeTrial");
        }

        protected override void MainButtonClicked()
        {
            (JustRide ? StartJustRide : StartTimeTrial)?.Invoke();
        }

        /// <summary>
        /// Public delegate fields that the row view wires up with += to its controller.
        /// </summary>
        public System.Action StartJustRide;
        public System.Action StartTimeTrial;
    }
}
