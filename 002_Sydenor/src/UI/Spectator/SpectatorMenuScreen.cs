/*
 * Builds the spectator menu with three rows: video and map buttons on top, riders and an optional
 * splits toggle in the middle, and settings and end-watch on the bottom. Most button clicks are
 * forwarded to public Action properties that the owner assigns. Settings is the exception and goes
 * straight to the controller created in CreateController. CreateSplitsButton adds the splits
 * toggle on demand. CreateNavigationMap wires directional focus moves between whichever buttons
 * exist, falling back to other buttons when video, map or splits are absent.
 */
using Sydenor.Backend.Translation;
using System;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Menu;
using Sydenor.UI.Menu.Settings;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Spectator
{
    public class SpectatorMenuScreen : MenuScreenBase
    {
        public MenuButtonView VideoButton { get; private set; }
        public MenuButtonView MapButton { get; private set; }
        public MenuToggleButtonView RidersButton { get; private set; }
        public MenuToggleButtonView SplitsButton { get; private set; }
        public MenuButtonView SettingsButton { get; private set; }
        public MenuButtonView EndWatchButton { get; private set; }
        public MenuButtonView Bt { get; private set; }
        public MenuButtonView Volume { get; private set; }

        public Action VideoButtonClicked { get; set; }
        public Action MapButtonClicked { get; set; }
        public Action RidersButtonClicked { get; set; }
        public Action SplitsButtonClicked { get; set; }
        public Action EndWatchButtonClicked { get; set; }

        public SpectatorMenuScreenController Controller { get; private set; }

        protected override void CreateController()
        {
            // Initialize binds SettingsButton to Controller.ShowSettings using the instance held
            // at that moment, so Controller has to be set before Initialize runs.
            Controller = this.AddComponent<SpectatorMenuScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            var topRowTransform = topRow.transform;

            VideoButton = UIRect.Create<MenuButtonView>(topRowTransform, "VideoButton");
            VideoButton.SetButtonLabel(I18n.Other.Get("menuVideo"));
            VideoButton.SetButtonIcon(Resources.Load<Sprite>(String.Format(IconsPathFormat, iconVideo)));
            // The lambda reads VideoButtonClicked at click time. The owner can therefore assign or
            // replace the handler after Initialize, and a null handler makes the click do nothing.
            // The other forwarded buttons work the same way.
            VideoButton.ButtonClickAction = () => VideoButtonClicked?.Invoke();

            MapButton = UIRect.Create<MenuButtonView>(topRowTransform, "MapButton");
            MapButton.SetButtonLabel(I18n.Other.Get("menuMap"));
            MapButton.SetButtonIcon(Resources.Load<Sprite>(String.Format(IconsPathFormat, iconMap)));
            MapButton.ButtonClickAction = () => MapButtonClicked?.Invoke();

            var middleRowTranform = middleRow.transform;

            RidersButton = UIRect.Create<MenuToggleButtonView>(middleRowTranform, "RidersButton");
            RidersButton.SetButtonIcon(Resources.Load<Sprite>(String.Format(IconsPathFormat, iconFindRider)));
            RidersButton.ButtonClickAction = () => RidersButtonClicked?.Invoke();

            var bottomRowTranform = bottomRow.transform;

            SettingsButton = UIRect.Create<MenuButtonView>(bottomRowTranform, "SettingsButton");
            SettingsButton.SetButtonLabel(I18n.Other.Get("menuSettings"));
            SettingsButton.SetButtonIcon(Resources.Load<Sprite>(String.Format(IconsPathFormat, iconSettings)));
            SettingsButton.ButtonClickAction = Controller.ShowSettings;

            EndWatchButton = UIRect.Create<MenuButtonView>(bottomRowTranform, "EndWatchButton");
            EndWatchButton.SetButtonLabel(I18n.Other.Get("menuQuit"));
            EndWatchButton.SetButtonIcon(Resources.Load<Sprite>(String.Format(IconsPathFormat, iconEndRide)));
            EndWatchButton.ButtonClickAction = () => EndWatchButtonClicked?.Invoke();

            RidersButton.SetButtonLabel(I18n.Other.Get("menuRiders"));
        }

        public void CreateSplitsButton()
        {
            // Splits is optional and starts null. Once it is created here, navigation is refreshed
            // so the new toggle gets its own node.
            SplitsButton = UIRect.Create<MenuToggleButtonView>(middleRow.transform, "SplitsButton");
            SplitsButton.SetButtonLabel(I18n.Other.Get("menuSplits"));
            SplitsButton.SetButtonIcon(Resources.Load<Sprite>(String.Format(IconsPathFormat, iconSplits)));
            SplitsButton.ButtonClickAction = () => SplitsButtonClicked?.Invoke();

            UpdateNavigation();
        }

        protected override void CreateNavigationMap()
        {
            base.CreateNavigationMap();

            var closeNode = Navigation.Add(title.CloseButton.ButtonComponent);
            // Video and map nodes exist only when their buttons are active, and the splits node
            // only after CreateSplitsButton. The close, riders, settings and end-watch nodes are
            // always added.
            var videoNode = VideoButton.Active ? Navigation.Add(VideoButton.Button.ButtonComponent) : null;
            var mapNode = MapButton.Active ? Navigation.Add(MapButton.Button.ButtonComponent) : null;
            var ridersNode = Navigation.Add(RidersButton.Button.ButtonComponent);
            var splitsNode = SplitsButton == null ? null : Navigation.Add(SplitsButton.Button.ButtonComponent);
            var settingNode = Navigation.Add(SettingsButton.Button.ButtonComponent);
            var endWatchNode = Navigation.Add(EndWatchButton.Button.ButtonComponent);

            // Each target takes the first node that exists. For example, with map present but no
            // video and no splits: rightMiddle is riders, and leftBottom, rightBottom, leftMiddle
            // and rightTop all resolve to map.
            var rightMiddle = splitsNode ?? ridersNode;
            var leftBottom = mapNode ?? videoNode ?? rightMiddle;
            var rightBottom = videoNode ?? mapNode ?? ridersNode;
            var leftMiddle = videoNode ?? mapNode ?? closeNode;
            var rightTop = mapNode ?? videoNode ?? closeNode;

            // When neither top button exists, riders moves sideways to close, unless splits
            // exists, which takes its right move.
            var noTopButtons = videoNode == null && mapNode == null;
            var leftMid = noTopButtons ? closeNode : splitsNode ?? ridersNode;
            var rightMid = noTopButtons ? closeNode : ridersNode;

            // Up from close wraps to end-watch, and down from settings or end-watch wraps to
            // close, so vertical moves cycle through the menu.
            closeNode.Down(leftBottom).Left(leftBottom).Right(rightBottom).Up(endWatchNode);
            videoNode?.Left(closeNode).Right(mapNode ?? closeNode).Up(closeNode).Down(ridersNode);
            mapNode?.Left(videoNode ?? closeNode).Right(closeNode).Up(closeNode).Down(rightMiddle);
            ridersNode.Left(leftMid).Right(splitsNode ?? rightMid).Up(leftMiddle).Down(settingNode);
            splitsNode?.Left(ridersNode).Right(rightMid).Up(rightTop).Down(endWatchNode);
            settingNode.Left(endWatchNode).Right(endWatchNode).Up(ridersNode).Down(closeNode);
            endWatchNode.Left(settingNode).Right(settingNode).Up(rightMiddle).Down(closeNode);

            // Focus starts on the close button.
            Navigation.Default = closeNode;
        }
    }
}
