/*
 * Shows the workout's route name beside a download button and, when the route may be changed, a
 * change button; a loading overlay covers the card while loading. A VideoDownloadControlComponent
 * holds the download state. Update polls it at most every 0.25 seconds and redraws the download
 * button only when the component reports a change. SetRoute updates canChangeRoute, the download
 * component and the label, then raises NeedsNavigationUpdate because the set of selectable buttons
 * may differ. canChangeRoute is read by sizing, layout, visibility and GetSelectables alike.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.ControlComponents;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.Utils.Clocks;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Content.Widgets {
    public class ChangeRouteActionButtonsWidget : ActionButtonsWidget {
        private const float ButtonSpacing = 16;
        private const float DownloadButtonRefreshInterval = .25f; // Seconds
        
        private DownloadRouteButton downloadButton; 
        private SimpleButton changeButton;
        private VideoDownloadControlComponent downloadComponent;
        private LoadingView loadingView;
        private bool canChangeRoute = true;
        
        private TimeSpan LastDownloadButtonUpdate { get; set; }
        public Action NeedsNavigationUpdate { get; set; }
        public Action ChangeRouteAction {
            set => changeButton.Action += value;
        }

        public DownloadRouteButton DownloadButton => downloadButton;

        protected override void Initialize() {
            base.Initialize();
             
            downloadComponent = AddComponent<VideoDownloadControlComponent>();
            downloadButton = UIRect.Create<DownloadRouteButton>(transform, "downloadButton");
            ButtonFactory.Design3.Style(downloadButton, ButtonStyles.Tertiary.XLargeRoundIcon);
            downloadButton.Action = downloadComponent.DownloadClicked;
            downloadButton.Label.Hidden = true;
            downloadButton.SetPreferredSize();
            
            changeButton = ButtonFactory.Design3.Create(transform, "changeButton",
                ButtonStyles.Secondary.XLarge, I18n.Get("WorkoutSettingsChangeButton"));
            
            loadingView = UIRect.Create<LoadingView>(transform, "loadingView");
            
            // The forced call draws the initial download state even when the component reports no
            // change, and the card stays in loading mode until SetRoute runs.
            UpdateDownloadButton(true);
            ShowLoading(true);
        }

        protected override void Update() {
            base.Update();
            // Throttles polling to at most once every 0.25 seconds of Clock time.
            if (Clock.SecondsSince(LastDownloadButtonUpdate) > DownloadButtonRefreshInterval) {
                LastDownloadButtonUpdate = Clock.Now;
                UpdateDownloadButton();
            }
        }

        public override void SetPreferredSize() {
            base.SetPreferredSize();
            Width += Space + downloadButton.Width;
            // The change button takes space only when the route may be changed; otherwise
            // LayoutChildren moves the download button to the right edge.
            if (canChangeRoute) {
                Width += ButtonSpacing + changeButton.Width;
            }
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            changeButton.CenterY = downloadButton.CenterY = Height * 0.5f;
            changeButton.Right = Width - RightInset;
            if (canChangeRoute) { 
                downloadButton.Right = changeButton.Left - ButtonSpacing;
            }
            else {
                downloadButton.Right = Width - RightInset;
            }
            loadingView.Size = Size;
            loadingView.Center = Size * 0.5f;
        }

        public void SetRoute(int routeId, string routeName, bool routeCanBeChanged) {
            ShowLoading(true);
            // Must be set before SetValue, whose SetPreferredSize reads it for the width, and
            // before ShowLoading(false), which uses it to show or hide the change button.
            canChangeRoute = routeCanBeChanged;
            downloadComponent.SetRoute(routeId);
            SetValue(routeName);
            ShowLoading(false);
            NeedsNavigationUpdate?.Invoke();
        }

        public void UpdateDownloadButton(bool force = false) {
            // Redraws when the component reports a change or when forced; in both cases the status
            // and progress come from the component.
            if (downloadComponent.UpdateButtonStateIfChanged(out RouteVideoDownloadStatus status, out var progress) || force) {
                downloadButton.Set(status, progress);
            }
        }

        public void ShowLoading(bool show) {
            loadingView.Active = show;
            downloadButton.Active = titleLabel.Active = valueLabel.Active = !show;
            // The change button stays hidden when the route can't be changed, even after loading
            // ends.
            changeButton.Active = !show && canChangeRoute;
        }
        
        /// <summary>
        /// Returns download then change, matching the left-to-right layout, or only the download
        /// button when changing the route is not allowed.
        /// </summary>
        public List<Selectable> GetSelectables() {
            if (!canChangeRoute) {
                return new() {
                    downloadButton.ButtonComponent,
                };
            }
            
            return new List<Selectable> {
                downloadButton.ButtonComponent,
                changeButton.ButtonComponent,
            };
        }
    }
}
