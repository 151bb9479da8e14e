/*
 * Builds and sends UI analytics events: screen and tile views, and interactions with MonoBehaviour
 * views and UI Toolkit buttons, toggles and visual elements. Every public sender creates a fresh
 * collector, fills in names, ids, types and parent-screen data, and sends it. The void methods
 * start the send without waiting for it, through AsyncCall. The Fire and FireAnalytics methods
 * await the send. Each sender catches exceptions around building the event and logs them as
 * warnings. Tile views are sent only when the TileViewAnalytics feature flag is on.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;
using PeldaRia.Analytics.Model;
using PeldaRia.UI.Analytics.Basic;
using PeldaRia.Logging;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.FeatureFlags;
using Sydenor.UI.Common.Content.SwimLane;
using Sydenor.UI.UIToolkit;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.Sys.RemoteAnalytics.Basic
{
    [UsedImplicitly]
    public class UiAnalyticsManager : IUiAnalyticsManager
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// These platform postfixes are removed from plain screen names, so the same screen reports
        /// under one name on every platform.
        /// </summary>
        private const string MobilePostFix = "Mobile";
        private const string DesktopPostFix = "Desktop";
        private const string AppleTvPostFix = "AppleTv";

        /// <summary>
        /// This caps the node count passed to the transform path helpers when an interaction path
        /// is built.
        /// </summary>
        private const int MaxNodeCount = 3;
        private readonly IAnalyticEventManager analyticEventManager;
        private readonly IFeatureFlagManager featureFlagManager;

        public UiAnalyticsManager(IAnalyticEventManager analyticEventManager, IFeatureFlagManager featureFlagManager)
        {
            this.analyticEventManager = analyticEventManager;
            this.featureFlagManager = featureFlagManager;
        }

        public ScreenViewAnalyticsEventDataCollector CreateViewDataCollector()
        {
            return analyticEventManager.CreateEventDataCollector<ScreenViewAnalyticsEventDataCollector>();
        }

        public InteractionAnalyticsEventDataCollector CreateInteractionDataCollector()
        {
            return analyticEventManager.CreateEventDataCollector<InteractionAnalyticsEventDataCollector>();
        }

        public void SendTileView(TileContainerView tileView)
        {
            try
            {
                // The fallback here is default(bool), which is false.
                var isSendTileAnalyticsEnabled = featureFlagManager.GetBool(FeatureFlag.TileViewAnalytics, default);
                if (isSendTileAnalyticsEnabled)
                {
                    // If the tile has no addressable parent, the parent path passed on is null,
                    // and the private overload forwards null parent data.
                    SendTileView(tileView.AnalyticPath, tileView.GetParentAddressableAnalyticsView()?.AnalyticPath, tileView.RowIndex, tileView.ColumnIndex);
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cannot send screen view event for tile, cause: {Cause}", e.Message);
            }
        }

        /// <summary>
        /// Screens are sent with only their own name, id and type. Any other view type also gets
        /// its parent screen's id and path, when a parent exists.
        /// </summary>
        public void SendView<T>(T addressableView) where T : MonoBehaviour, IAddressableAnalyticView
        {
            try
            {
                ScreenViewAnalyticsEventDataCollector view = CreateViewDataCollector();

                view.WithName(addressableView.AnalyticPath.AnalyticPath)
                    .WithId(addressableView.AnalyticPath.Id)
                    .WithType(addressableView.AnalyticPath.AnalyticViewType);

                if (addressableView.AnalyticPath.AnalyticViewType != AnalyticsComponentType.Screen)
                {
                    var parentScreenPath = addressableView.GetParentAddressableAnalyticsView();
                    if (parentScreenPath != null)
                    {
                        view.WithParentScreenId(parentScreenPath.AnalyticPath.Id).WithParentScreenPath(parentScreenPath.AnalyticPath.AnalyticPath);
                    }
                }

                // The method returns without awaiting the send. The send is handed to AsyncCall
                // under the label "SendView".
                view.SendAsync().AsyncCall("SendView");
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cannot send screen view event for screen, cause: {Cause}", e.Message);
            }
        }

        public void SendScreenView(IAddressableViewAnalyticsData namedViewAnalyticsData)
        {
            try
            {
                CreateViewDataCollector()
                    .WithName(namedViewAnalyticsData.AnalyticPath)
                    .WithId(namedViewAnalyticsData.Id)
                    .WithType(namedViewAnalyticsData.AnalyticViewType)
                    .SendAsync()
                    .AsyncCall("SendScreenView");
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cannot send screen view event for screen, cause: {Cause}", e.Message);
            }
        }

        public void SendScreenView(string name)
        {
            try
            {
                // A null or empty name sends nothing.
                if (!string.IsNullOrEmpty(name))
                {
                    // Replace removes each postfix wherever it appears, not just at the end. For
                    // example, "SettingsMobile" becomes "Settings", and "DesktopHomeAppleTv"
                    // becomes "Home".
                    var modifiedName = name.Replace(MobilePostFix, string.Empty)
                        .Replace(DesktopPostFix, string.Empty)
                        .Replace(AppleTvPostFix, string.Empty);

                    CreateViewDataCollector()
                        .WithName(modifiedName)
                        .WithType(AnalyticsComponentType.Screen)
                        .SendAsync()
                        .AsyncCall("SendScreenView");
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cannot send screen view event for screen, cause: {Cause}", e.Message);
            }
        }

        public void SendAddressableInteraction<T>(T view, string interactionName = null, string status = null, bool viewNameInclude = false) where T :
            MonoBehaviour, IAddressableAnalyticView
        {
            try
            {
                // Views that are inactive or disabled produce no event.
                if (!view.isActiveAndEnabled)
                {
                    return;
                }

                // The view serves as both the transform source and the addressable data.
                SendAddressableInteractionInternal(view, view, interactionName, status, viewNameInclude);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cannot send interaction event, cause: {Cause}", e.Message);
            }
        }

        public void SendInteraction<T>(T view, string interactionName = null, string status = null) where T : MonoBehaviour
        {
            try
            {
                if (!view.isActiveAndEnabled)
                {
                    return;
                }

                // A plain MonoBehaviour reports through its nearest addressable parent. If there
                // is none, no event is sent.
                var retVal = view.GetParentAddressableAnalyticsView();
                if (retVal != null)
                {
                    SendAddressableInteractionInternal(view, retVal, interactionName, status);
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cannot send interaction event, cause: {Cause}", e.Message);
            }
        }

        /// <summary>
        /// Both interaction senders end up here. view supplies the transform path, the parent
        /// lookup and the fallback name, while analyticsData supplies the addressable identity.
        /// </summary>
        private void SendAddressableInteractionInternal(MonoBehaviour view, IAddressableAnalyticView analyticsData, string interactionName, string status,
            bool viewNameInclude = false)
        {
            try
            {
                var builder = CreateInteractionDataCollector();

                // With viewNameInclude, the path comes from GetAnalyticsPath and includes the
                // view's own transform. Without it, GetParentAnalyticsPath is used. Either way,
                // the path is capped at MaxNodeCount.
                builder.WithAddressable(analyticsData, viewNameInclude
                    ? view.transform.GetAnalyticsPath(MaxNodeCount)
                    : view.transform.GetParentAnalyticsPath(MaxNodeCount));

                // for Screen we cannot send addressable view!
                if (analyticsData.AnalyticPath.AnalyticViewType != AnalyticsComponentType.Screen)
                {
                    builder.WithParentAddressable(view.GetParentAddressableAnalyticsView());
                }

                // Tiles are tagged as tile elements. Every other type, Screen included, is tagged
                // as a button.
                if (analyticsData.AnalyticPath.AnalyticViewType == AnalyticsComponentType.Tile)
                {
                    builder.WithTileElementType();
                }
                else
                {
                    builder.WithButtonElementType();
                }

                // When no interaction name is given, the GameObject's name is used instead. The
                // status may stay null.
                builder.WithButtonName(interactionName ?? view.name)
                    .WithButtonStatus(status);

                builder.SendAsync()
                    .AsyncCall("SendAddressableInteractionInternal");
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cannot send interaction event, cause: {Cause}", e.Message);
            }
        }

        /// <summary>
        /// This overload is reached only from the public SendTileView, after the feature flag
        /// check. Row and column indexes go in unchanged.
        /// </summary>
        private void SendTileView(IAddressableViewAnalyticsData namedViewAnalyticsData, IAddressableViewAnalyticsData parentData, int rowIndex, int columnIndex)
        {
            try
            {
                CreateViewDataCollector()
                    .WithName(namedViewAnalyticsData.AnalyticPath)
                    .WithType(namedViewAnalyticsData.AnalyticViewType)
                    .WithRowIndex(rowIndex)
                    .WithParentScreenPath(parentData?.AnalyticPath)
                    .WithParentScreenId(parentData?.Id)
                    .WithId(namedViewAnalyticsData.Id)
                    .WithColumnIndex(columnIndex)
                    .SendAsync()
                    .AsyncCall("SendTileView");
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cannot send screen view event for tile, cause: {Cause}", e.Message);
            }
        }

        /// <summary>
        /// This sends only the given ui id and interaction id. No addressable, element type or
        /// button data is added.
        /// </summary>
        public async Task Fire(string uiId, string interactionId)
        {
            try
            {
                await CreateInteractionDataCollector()
                    .WithUid(uiId)
                    .WithInteractionId(interactionId)
                    .SendAsync();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cannot send interaction event, cause: {Cause}", e.Message);
            }
        }

        public async Task FireAnalytics(Button button, string analyticsName = null)
        {
            try
            {
                InteractionAnalyticsEventDataCollector dataCollector = CreateInteractionDataCollector();

                // The screen is looked up from the button's panel. If none is found, the event is
                // sent without addressable data.
                UitkScreen screen = UitkScreen.GetScreen(button.panel);

                if (screen != null)
                {
                    dataCollector.WithAddressable(screen.ScreenAnalytics, screen.AnalyticName);
                }

                await dataCollector
                    .WithButtonName(analyticsName ?? button.name)
                    .WithAlwaysIncludeButtonName(true)
                    .SendAsync();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cannot send interaction event for button, cause: {Cause}", e.Message);
            }
        }

        public async Task FireAnalytics(Toggle toggle, bool newValue, string analyticsName = null)
        {
            try
            {
                InteractionAnalyticsEventDataCollector dataCollector = CreateInteractionDataCollector();

                UitkScreen screen = UitkScreen.GetScreen(toggle.panel);

                if (screen is not null)
                {
                    dataCollector.WithAddressable(screen.ScreenAnalytics, screen.AnalyticName);
                }

                // The toggle's new value is sent as status "on" or "off", with element type
                // "toggle". Unlike the button and visual-element senders, this one does not set
                // WithAlwaysIncludeButtonName.
                await dataCollector
                    .WithElementType("toggle")
                    .WithButtonName(analyticsName ?? toggle.name)
                    .WithButtonStatus(newValue ? "on" : "off")
                    .SendAsync();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cannot send interaction event for toggle, cause: {Cause}", e.Message);
            }
        }

        /// <summary>
        /// This follows the same steps as the button overload, for any visual element. The name
        /// falls back to ve.name.
        /// </summary>
        public async Task FireAnalytics(VisualElement ve, string analyticsName = null)
        {
            try
            {
                InteractionAnalyticsEventDataCollector dataCollector = CreateInteractionDataCollector();

                UitkScreen screen = UitkScreen.GetScreen(ve.panel);

                if (screen != null)
                {
                    dataCollector.WithAddressable(screen.ScreenAnalytics, screen.AnalyticName);
                }

                await dataCollector
                    .WithButtonName(analyticsName ?? ve.name)
                    .WithAlwaysIncludeButtonName(true)
                    .SendAsync();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cannot send interaction event for visual element, cause: {Cause}", e.Message);
            }
        }
    }
}
