/*
 * Gives a panel for typing a deep-link path, picking one from named templates, and sending it to
 * the DeepLinkProcessor with the app scheme in front. Templates live in a static dictionary built
 * once from the template array, and the name of the last picked template is static too, so both
 * survive closing and reopening the panel. Picking a template fills the text field, and triggering
 * writes the current text back under that name. The panel removes itself after every trigger,
 * whether or not the processor handled the link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Toasts;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.Sys.Debug.DebugBar.DeepLink
{
    /// <summary>
    /// For testing convenience, displays a basic text field to input deeplink values, as well as a fluctuating list of templates that can be selected,
    /// </summary>
    public class DebugBarDeepLink : UitkTemplateScript
    {
        /// <summary>
        /// Maps names to paths. All instances share it, and TriggerDeepLink edits it in place.
        /// </summary>
        private static readonly Dictionary<string, string> Templates;
        /// <summary>
        /// Stays null until a template is picked; while it is null, triggering stores nothing back.
        /// </summary>
        private static string lastTemplate = null;

        /// <summary>
        /// Kept as fields because FillTemplate and TriggerDeepLink use them after the constructor
        /// returns.
        /// </summary>
        private readonly TextField textField;
        private readonly VisualElement list;

        #region templates
        /// <summary>
        /// (name, templateUrl)
        /// </summary>
        private static (string, string)[] templates =
        {
            ("GoTo", "go-to?path=DashboardScreen&parameters[active-tab]=WorkoutTab"),
            ("Start Ride", "start-route?route-id=96513"),
            ("Start Workout", "start-workout?workout-id=107827&route-id=78756"),
            ("Buy Subscription", "buy-subscription"),
            ("Extend Trial", "extend-trial?campaign-id=1a2b"),
            ("Show Training Plan", "show-training-plan?training-plan-id=1"),
            ("Show Search", "show-search"),
            ("Show Event", "show-event-detail?event-session-id=a7b2d3e5-4c9f-4e6b-b2e0-94b1f867de2a"),
            ("Show Garage", "show-garage"),
            ("Show Workouts", "show-workouts"),
            ("Show Dashboard", "show-dashboard"),
            ("Show Challenges", "show-challenges"),
            ("Show Challenge Detail", "show-challenge-detail?challenge-id=rel300-workout-challenge"),
            ("Show Profile", "show-profile"),
            ("Show Career", "show-career"),
            ("Show Achievements", "show-achievements"),
            ("Show Achievement", "show-achievement-detail?achievement-id=outdoor013"),
            ("Show Route", "show-route?route-id=96513"),
            ("Show Routes", "show-routes"),
            ("Show Workout", "show-workout-detail?workout-id=99170"),
            ("Show Weekly Goals", "show-weekly-goals"),
            ("Show Quest Log", "show-quest-log"),
            ("Show About App", "show-about-app"),
            ("Connect Strava", "connect-strava"),
            ("Connect Companion", "connect-companion"),
            ("Show loyalty programme", "show-loyalty-programme"),
            ("Show Route Collection", "show-route-collection?collection-slug=5fe656c2f4d6"),
            ("Show Workout Collection", "show-workout-collection?collection-slug=recommended"),
            ("Show Friends", "show-friends"),
            ("Teleport to friend", "teleport-to-friend?firebase-uid=FRIEND_FIREBASE_UID"),
            ("Accept event invitation", "accept-event-invitation?event-invitation-id={ID}"),
            ("Reject event invitation", "reject-event-invitation?event-invitation-id={ID}"),
            ("Accept friend request", "accept-friend-request?friend-request-id={ID}"),
            ("Reject friend request", "reject-friend-request?friend-request-id={ID}"),

            ("Show Global Challenge", "show-global-challenge"),
            ("Show Power Control Workout", "show-power-control-workout"),
            ("Show Slope Control Workout", "show-slope-control-workout"),
            ("Show User Statistics", "show-user-statistics"),
            ("Show Long term challenge", "show-long-term-challenge"),
            ("Show Visited Countries", "show-visited-countries"),
            ("Show Route Segments Trophies", "show-route-segments-trophies")
        };
        #endregion

        static DebugBarDeepLink()
        {
            // ToDictionary throws on a repeated name, so every name in the array must be unique.
            // Some paths hold placeholder values that must be edited in the text field before
            // triggering.
            Templates = templates.ToDictionary(t => t.Item1, t => t.Item2);
        }

        public DebugBarDeepLink(VisualElement root) : base(root)
        {
            root.AssertQ<Button>("CloseButton").clicked += root.RemoveFromHierarchy;

            textField = root.AssertQ<TextField>("InputField");
            var selectButton = root.AssertQ<Button>("SelectButton");
            var triggerButton = root.AssertQ<Button>("TriggerButton");
            list = root.AssertQ("List");

            triggerButton.clicked += TriggerDeepLink;
            // Toggles the template list between shown and hidden.
            selectButton.clicked += () => list.SetDisplay(!list.GetDisplay());

            list.Clear();
            foreach (var template in Templates)
            {
                // Each button captures its own key, so a click fills that template and closes the
                // list.
                var button = new Button(() => FillTemplate(template.Key));
                button.style.marginBottom = 8;
                button.text = template.Key ?? "";
                list.Add(button);
            }
            // The list stays hidden until the select button is pressed.
            list.SetDisplay(false);

            // Restores the template picked when the panel was last open, including any edits
            // stored back into it; with null it only hides the list.
            FillTemplate(lastTemplate);
        }

        /// <summary>
        /// Switches <see cref="textField"/> to the given template and also hides <see cref="list"/>.
        /// </summary>
        private void FillTemplate(string template)
        {
            // A null or unknown name leaves the text field unchanged, but the list is hidden in
            // every case.
            if (template != null &&
                Templates.TryGetValue(template, out string value))
            {
                textField.value = value;
                lastTemplate = template;
            }
            list.SetDisplay(false);
        }

        /// <summary>
        /// Fires off of the currently typed template in the text field.
        /// </summary>
        private void TriggerDeepLink()
        {
            string url = textField.value;

            // Overwrites the last picked template with whatever is typed, even a different link.
            // Example: pick Show Route, change the route id and trigger; the next panel shows the
            // changed path under Show Route.
            if (!string.IsNullOrEmpty(lastTemplate)) Templates[lastTemplate] = url;

            DeepLinkProcessor dlp = IoC.Get<DeepLinkProcessor>();

            // Without a processor, the panel shows an error toast and closes without sending the
            // link.
            if (dlp == null)
            {
                new Toast("Deeplink processor unavailable!", Sydenor.UI.Common.Styles.ToastStyle.Error).Show();
                this.Root.RemoveFromHierarchy();
                return;
            }

            // just the declared links in the app here without schema, e.g. special-calendar-event?calendar-event-id=...
            const string SCHEME = "com.sydenor://";
            string fullUrl = SCHEME + url;
            // ProcessDeepLink reports whether the link was handled; false shows an error toast
            // with the full URL.
            bool success = dlp.ProcessDeepLink(new Uri(fullUrl));
            if (!success)
                new Toast($"Failed to process deeplink {fullUrl}", Sydenor.UI.Common.Styles.ToastStyle.Error).Show();
            
            // Closes after every attempt, handled or not.
            Root.RemoveFromHierarchy();
        }
    }
}
