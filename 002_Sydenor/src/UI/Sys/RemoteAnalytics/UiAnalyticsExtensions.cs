/*
 * Extension helpers for UI analytics. They map enum values to the fixed strings sent in events,
 * derive screen names and transform paths used as identifiers, and get or attach analytics
 * components on UI objects. The component helpers share one rule: reuse an existing component of
 * the requested type, otherwise add it and call Initialize once. The Add methods then also call
 * Init. The path helpers walk up the transform hierarchy and lower-case the last dot-separated
 * part of each node name.
 */
using System;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Search;
using Sydenor.UI.Common.Views;
using Sydenor.UI.Training.Analytics;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.UI.Controller;
using PeldaRia.Analytics;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.Settings;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Sys.RemoteAnalytics.Basic;
using Sydenor.UI.Sys.Video;
using Sydenor.UI.UIToolkit.Detail;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sydenor.Backend.Training.Analytics;

namespace Sydenor.UI.Sys.RemoteAnalytics
{
    public static class UiAnalyticsExtensions
    {
        /// <summary>
        /// Unknown player types fall back to the enum name as written. The preference and
        /// detail-state maps fall back to the lower-cased name, and the RideNext and FTP maps fall
        /// back to "unknown".
        /// </summary>
        public static string ToAnalyticValue(this VideoPlayerType type)
        {
            return type switch
            {
                VideoPlayerType.SXPlayer => "SXPlayer",
                VideoPlayerType.SydenorVideoPlayer => "SydenorVideoPlayer",
                VideoPlayerType.UnityVideoPlayer => "UnityVideoPlayer",
                _ => type.ToString()
            };
        }

        public static string ToAnalyticValue(this VideoPlayerPreference preference)
        {
            return preference switch
            {
                VideoPlayerPreference.None => "none",
                VideoPlayerPreference.Compatibility => "compatibility",
                VideoPlayerPreference.HighQuality => "high_quality",
                _ => preference.ToString().ToLower()
            };
        }

        public static string ToAnalyticValue(this AnalyticPanoramaModeType mode) => mode.ToString().ToLower();

        /// <summary>
        /// Each state maps to its own word rather than its name; for example, Joinable is sent as
        /// "register" and Joined as "unregister".
        /// </summary>
        public static string ToAnalyticValue(this EventButtonsController.EventDetailState type)
        {
            return type switch
            {
                EventButtonsController.EventDetailState.Joinable => "register",
                EventButtonsController.EventDetailState.Joined => "unregister",
                EventButtonsController.EventDetailState.EnterLobby => "lobby",
                EventButtonsController.EventDetailState.EnterEvent => "event",
                _ => type.ToString().ToLower()
            };
        }

        public static string ToAnalyticValue(this RideNextAnalyticsActionType type)
        {
            return type switch
            {
                RideNextAnalyticsActionType.FailedToShowDialog => "failed_to_show_dialog",
                RideNextAnalyticsActionType.AcceptViaClick => "accept_via_click",
                RideNextAnalyticsActionType.AcceptViaPedalling => "accept_via_pedalling",
                RideNextAnalyticsActionType.AcceptViaCompApp => "accept_via_comp_app",
                RideNextAnalyticsActionType.DeclineViaClick => "decline_via_click",
                RideNextAnalyticsActionType.DeclineViaCompApp => "decline_via_comp_app",
                RideNextAnalyticsActionType.AcceptRideAgain => "accept_ride_again",
                _ => "unknown"
            };
        }

        /// <summary>
        /// Route is reported as "just_ride", not "route".
        /// </summary>
        public static string ToAnalyticValue(this RideNextType type)
        {
            return type switch
            {
                RideNextType.Route => "just_ride",
                RideNextType.Workout => "workout",
                _ => "unknown"
            };
        }

        public static string ToAnalyticValue(this RideNextMode mode)
        {
            return mode switch
            {
                RideNextMode.Ride => "ride",
                RideNextMode.Challenge => "challenge",
                _ => "unknown"
            };
        }
        
        public static string ToAnalyticValue(this NewFtpEstimatedAnalyticsActionType type)
        {
            return type switch
            {
                NewFtpEstimatedAnalyticsActionType.AutoModeOk => "ok",
                NewFtpEstimatedAnalyticsActionType.ManualModeSave => "save",
                NewFtpEstimatedAnalyticsActionType.ManualModeDoNotSave => "do_not_save",
                _ => "unknown"
            };
        }

        /// <summary>
        /// Returns the longest common prefix of the type's name and its base type's name, or the
        /// full name when they share none. "HomeScreen" under "HomeBase" gives "Home", and under
        /// "BaseScreen" gives "HomeScreen". A type with no base type returns its own name.
        /// </summary>
        public static string GetSharedName(this System.Type type)
        {
            var typeName = type.Name;
            var parent = type.BaseType;
            if (parent == null)
                return typeName;
            var parentName = parent.Name;
            var len = 0;
            while (len < typeName.Length && len < parentName.Length && typeName[len].Equals(parentName[len]))
            {
                len++;
            }

            return len >= 1 ? typeName.Substring(0, len) : type.Name;
        }

        /// <summary>
        /// Prefers the controller's class name without a trailing "Controller", so
        /// "SettingsController" gives "Settings". Without a controller it falls back to the shared
        /// prefix of the screen type and its base, and a null screen gives an empty string.
        /// </summary>
        public static string GetScreenName(this BaseScreen screen)
        {
            if (!screen) return string.Empty;
            var controller = screen.GetController();
            if (!controller) return screen.GetType().GetSharedName();
            var screenControllerName = controller.GetType().Name;
            if (screenControllerName.EndsWith("Controller"))
                screenControllerName = screenControllerName
                    .Remove(screenControllerName.Length - 10);
            return screenControllerName;
        }


        /// <summary>
        /// Get-or-add: an existing component is returned as it is, so Initialize runs only for a
        /// component created here.
        /// </summary>
        private static T GetAnalytics<T>(this UIBehaviour uiBehaviour) where T : AnalyticsComponentBase
        {
            var result = uiBehaviour.GetComponent<T>();
            if (result != null)
                return result;
            result = uiBehaviour.AddComponent<T>();
            result.Initialize();

            return result;
        }

        public static AnalyticsComponentButton GetAnalytics(this UIButton uiButton)
        {
            return uiButton.GetAnalytics<AnalyticsComponentButton>();
        }

        public static AnalyticsComponentAddressableButton GetAddressableAnalytics(this UIButton uiButton)
        {
            return uiButton.GetAnalytics<AnalyticsComponentAddressableButton>();
        }

        public static AnalyticsComponentAddressableButton AddAddressableButtonAnalytics(this UIButton uiButton)
        {
            // Init runs on every call, even when the component was already attached.
            var analyticsComponent = uiButton.GetAnalytics<AnalyticsComponentAddressableButton>();
            analyticsComponent.Init();
            return analyticsComponent;
        }

        public static AnalyticsComponentAddressableButton AddAddressableButtonAnalytics(this Button button)
        {
            var analyticsComponent = button.GetAnalytics<AnalyticsComponentAddressableButton>();
            analyticsComponent.Init();
            return analyticsComponent;
        }

        /// <summary>
        /// This method lacks the this modifier, so it is called as a plain static method rather
        /// than as an extension.
        /// </summary>
        public static AnalyticsComponentAddressableButton AddAddressableButtonAnalytics(UIRect uiButton)
        {
            var analyticsComponent = uiButton.GetAnalytics<AnalyticsComponentAddressableButton>();
            analyticsComponent.Init();
            return analyticsComponent;
        }

        public static void RefreshAddressableButtonAnalytics(this UIButton uiButton)
        {
            // Unlike the Add methods, this one calls no Init before Refresh.
            var analyticsComponent = uiButton.GetAnalytics<AnalyticsComponentAddressableButton>();
            analyticsComponent.Refresh();
        }

        public static AnalyticsComponentAddressableFilterButton AddAddressableFilterButtonAnalytics(
            this SearchFilterButtonView filterButton)
        {
            var analyticsComponent = filterButton.GetAnalytics<AnalyticsComponentAddressableFilterButton>();
            analyticsComponent.Init();

            return analyticsComponent;
        }

        public static void RemoveInteractionAnalytics(this UIButton uiButton)
        {
            // GetComponent with the base type matches any subclass, so both list and button
            // interaction components are found; nothing happens when none is attached.
            var analytics = uiButton.GetComponent<AnalyticsInteractionComponentBase>();
            if (analytics != null)
                analytics.Destroy();
        }

        public static AnalyticsComponentView GetAnalytics(this UIView uiView)
        {
            return uiView.GetAnalytics<AnalyticsComponentView>();
        }

        public static AnalyticsInteractionComponentList GetListInteractionAnalytics(this UIListView uiView)
        {
            // Adds the list component when it is missing, but the caller still has to call its
            // Init overload with the content-id callback before selections are reported.
            return uiView.GetAnalytics<AnalyticsInteractionComponentList>();
        }

        public static IAddressableAnalyticView GetParentAddressableAnalyticsView(this MonoBehaviour uiView)
        {
            // The search starts at the parent, so a matching component on this object itself is
            // skipped. The object needs a parent transform, and the result is null when no
            // ancestor has the component.
            return uiView.transform.parent.GetComponentInParent<IAddressableAnalyticView>();
        }

        /// <summary>
        /// Builds up to maxDeep node names ending at this transform. For A/B/C/D called on D with 3
        /// it gives "b/c/d"; with 1 or less it gives only "d".
        /// </summary>
        public static string GetAnalyticsPath(this Transform current, int maxDeep)
        {
            if (current.parent != null && maxDeep > 1)
            {
                return current.parent.GetAnalyticsPath(maxDeep: --maxDeep) + "/" + ProcessNode(current.name);
            }

            return ProcessNode(current.name);
        }

        public static string GetParentAnalyticsPath(this Transform current, int maxDeep)
        {
            // The same walk, started from the parent, so D with 3 gives "b/c". With no parent, or
            // a maxDeep of 1 or less, it returns this node's own name instead.
            if (current.parent != null && maxDeep > 1)
            {
                return current.parent.GetAnalyticsPath(maxDeep: --maxDeep);
            }

            return ProcessNode(current.name);
        }

        private static string ProcessNode(string name)
        {
            // Keeps only the text after the last dot, so "Menu.Item.Play" becomes "play"; names
            // without a dot are only lower-cased.
            if (name.Contains("."))
                name = name.Substring(name.LastIndexOf(".", StringComparison.Ordinal) + 1);
            return name.ToLower();
        }
    }
}
