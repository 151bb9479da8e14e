/*
 * Builds the in-ride training menu on top of MenuScreenBase. Initialize fills the base's top,
 * middle and bottom rows with buttons. Each button either closes the menu and then calls a
 * delegate on the MenuScreenController, or asks that controller to push a settings screen over the
 * menu. CreateNavigationMap then links the buttons for directional navigation, routing around
 * buttons that are inactive or destroyed, with the title's close button as default.
 * RemoveFindRiderButton and RemoveLapButton prune buttons after Initialize has run.
 */
using System.Collections;
using PeldaRia.UI;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Menu;
using Sydenor.UI.Common.Navigation;
using I18n = Sydenor.Backend.Translation.I18n;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.Device;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Menu
{
    public abstract class MenuScreen : MenuScreenBase
    {
        public MenuButtonView EndRide { get; private set; }

        public MenuButtonView Settings { get; private set; }

        public MenuToggleButtonView Statistics { get; private set; }

        public MenuToggleButtonView FindRider { get; private set; }

        public MenuButtonView Map { get; private set; }

        public MenuButtonView Video { get; private set; }

        public MenuButtonView Sensors { get; private set; }

        public MenuButtonView Bt { get; private set; }

        public MenuButtonView Volume { get; private set; }

        /// <summary>
        /// Added in CreateController on this same GameObject. The click lambdas read it when
        /// clicked, while Sensors and Settings bind its methods during Initialize.
        /// </summary>
        public MenuScreenController Controller { get; private set; }

        protected override void CreateController()
        {
            // MenuScreenController.Awake finds this screen with GetComponent, which works because
            // the controller sits on the screen's own GameObject.
            Controller = this.AddComponent<MenuScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            var topRowTransform = topRow.transform;
            Video = UIRect.Create<MenuButtonView>(topRowTransform, "Video");
            Video.SetButtonLabel(I18n.Other.Get("menuVideo", true));
            Video.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconVideo)));
            // Closes the menu before running the delegate, so with VideoAction unset a click only
            // closes the menu; Map, Statistics and FindRider follow the same pattern.
            Video.ButtonClickAction = () =>
            {
                Close();
                Controller.VideoAction?.Invoke();
            };

            Map = UIRect.Create<MenuButtonView>(topRowTransform, "Map");
            Map.SetButtonLabel(I18n.Other.Get("menuMap", true));
            Map.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconMap)));
            Map.ButtonClickAction = () =>
            {
                Close();
                Controller.MapAction?.Invoke();
            };

            var middleRowTransform = middleRow.transform;
            Statistics = UIRect.Create<MenuToggleButtonView>(middleRowTransform, "Statistics");
            Statistics.SetButtonLabel(I18n.Other.Get("menuStatistics", true));
            Statistics.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconStatistics)));
            Statistics.ButtonClickAction = () =>
            {
                Close();
                Controller.StatisticsAction?.Invoke();
            };

            FindRider = UIRect.Create<MenuToggleButtonView>(middleRowTransform, "FindRider");
            FindRider.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconFindRider)));
            FindRider.ButtonClickAction = () =>
            {
                Close();
                Controller.FindRiderAction?.Invoke();
            };

            var bottomRowTransform = bottomRow.transform;
            Sensors = UIRect.Create<MenuButtonView>(bottomRowTransform, "Sensors");
            Sensors.SetButtonLabel(I18n.Other.Get("menuSensors", true));
            Sensors.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconSensors)));
            // Sensors and Settings do not call Close, so the menu stays under the pushed screen.
            // Binding the method group captures the Controller instance now, so CreateController
            // must have run before this point.
            Sensors.ButtonClickAction = Controller.ShowSensorSettings;

            Settings = UIRect.Create<MenuButtonView>(bottomRowTransform, "Settings");
            Settings.SetButtonLabel(I18n.Other.Get("menuSettings", true));
            Settings.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconSettings)));
            Settings.ButtonClickAction = Controller.ShowSettings;

            EndRide = UIRect.Create<MenuButtonView>(bottomRowTransform, "EndRide");
            EndRide.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconEndRide)));
            EndRide.ButtonClickAction = () =>
            {
                Close();
                // Unlike the other handlers, EndRideAction is called without a null check, so it
                // has to be assigned before this button can be clicked.
                Controller.EndRideAction();
            };

            FindRider.SetButtonLabel(I18n.Other.Get("menuFindRider", true));
            EndRide.SetButtonLabel(I18n.Other.Get("menuEndRide", true));
        }

        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame, so the navigation update waits one
        /// frame. By then FindRider compares equal to null, which is what the null check in
        /// CreateNavigationMap tests.
        /// </summary>
        public void RemoveFindRiderButton()
        {
            Destroy(FindRider.gameObject);
            StartCoroutine(UpdateNavigationInNextFrame());
        }
        
        /// <summary>
        /// Does nothing here; MenuScreenMobile overrides it to destroy its lap button.
        /// </summary>
        public virtual void RemoveLapButton()
        {
        }

        private IEnumerator UpdateNavigationInNextFrame()
        {
            yield return null;
            UpdateNavigation();
        }

        protected override void CreateNavigationMap()
        {
            base.CreateNavigationMap();

            // The title close button is always added and is the usual fallback when a preferred
            // neighbour is missing.
            var titleClose = Navigation.Add(title.CloseButton.ButtonComponent);

            // Video, Map and Statistics enter the map only while Active, and FindRider only while
            // not destroyed. Sensors, Settings and EndRide are always added, so their nodes need
            // no fallbacks.
            var video = Video.Active ? Navigation.Add(Video.Button.ButtonComponent) : null;
            var map = this.Map.Active ? Navigation.Add(this.Map.Button.ButtonComponent) : null;
            var stats = this.Statistics.Active
                ? Navigation.Add(this.Statistics.Button.ButtonComponent)
                : null;
            var findRider = FindRider == null ? null : Navigation.Add(FindRider.Button.ButtonComponent);
            var sensors = Navigation.Add(Sensors.Button.ButtonComponent);
            var settings = Navigation.Add(Settings.Button.ButtonComponent);
            var endRide = Navigation.Add(EndRide.Button.ButtonComponent);

            // Each ?? chain picks the first present button in order of preference. Example: with
            // Video and Map inactive, FindRider removed and Statistics active,
            // findRiderOrStatsNode and mapOrVideoOrStatsOrEndRideNode both resolve to stats, and
            // titleCloseOrStatsNode and statsOrTitleCloseNode resolve to titleClose.
            var findRiderOrStatsNode = findRider ?? stats;
            var mapOrVideoOrStatsOrEndRideNode = map ?? video ?? findRiderOrStatsNode ?? endRide;
            var statsOrMapOrVideoNode = video ?? map ?? stats;
            var mapOrVideoOrTitleCloseNode = video ?? map ?? titleClose;
            var titleCloseOrStatsOrMapNode = map ?? video ?? titleClose;
            var titleCloseOrStatsNode = video == null && map == null ? titleClose : findRider ?? stats;
            var statsOrTitleCloseNode = video == null && map == null ? titleClose : stats;

            // Up from the close button wraps to EndRide on the bottom row, and Down from every
            // bottom-row button wraps back to the close button.
            titleClose.Left(mapOrVideoOrStatsOrEndRideNode).Right(statsOrMapOrVideoNode).Up(endRide).Down(mapOrVideoOrStatsOrEndRideNode);
            video?.Left(titleClose).Right(map ?? titleClose).Up(titleClose).Down(stats);
            map?.Left(video ?? titleClose).Right(titleClose).Up(titleClose).Down(findRiderOrStatsNode);
            stats?.Left(titleCloseOrStatsNode)
                .Right(findRider ?? statsOrTitleCloseNode)
                .Up(mapOrVideoOrTitleCloseNode)
                .Down(settings);
            findRider?.Left(stats).Right(statsOrTitleCloseNode).Up(titleCloseOrStatsOrMapNode).Down(endRide);
            // Left and Right cycle through the bottom row: Sensors, Settings, EndRide, then back
            // to Sensors.
            sensors.Left(endRide).Right(settings).Up(stats ?? titleClose).Down(titleClose);
            settings.Left(sensors).Right(endRide).Up(stats ?? titleClose).Down(titleClose);
            endRide.Left(settings).Right(sensors).Up(findRiderOrStatsNode ?? titleClose).Down(titleClose);

            Navigation.Default = titleClose;
        }
    }
}
