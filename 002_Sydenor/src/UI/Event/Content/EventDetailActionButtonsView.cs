/*
 * Builds the event detail page's row of action buttons and keeps them in step with
 * EventDetailActionButtonsController. Initialize loads the icons, attaches the controller, and
 * creates the main, expanded watch, watch, download and start list buttons, whose clicks go to the
 * controller. Populate passes the container's data to the controller and forces the first button
 * states. Update then polls the controller at most every half second. Each poll ORs the
 * controller's "changed" result into NeedsLayoutChildren, so any change triggers a relayout.
 * GetNodes gives UI navigation the visible buttons in a fixed order.
 */
using Sydenor.Backend.Translation;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.Backend.Event.Model;
using Sydenor.UI.Sys.RemoteAnalytics;

namespace Sydenor.UI.Event.Content
{
    public class EventDetailActionButtonsView : ActionButtonsView<DetailPageButtonsContainer<EventButtonsViewModel>>
    {
        /// <summary>
        /// Seconds of Time.time between polls in Update.
        /// </summary>
        private const float UpdateTimeInterval = 0.5f;

        private SimpleButton mainEventButton;

        private SimpleButton watchButton;
        private DownloadRouteButton downloadButton;
        private SimpleButton startListButton;

        /// <summary>
        /// Outline with explanatory text and its own watch button. It replaces the plain watch
        /// button when the user cannot join.
        /// </summary>
        private InfoExpandedOutline expandedWatchButton;

        private Sprite spriteRegister;
        private Sprite spriteUnregister;
        private Sprite spriteEnterLobby;
        private Sprite spriteStartEvent;

        /// <summary>
        /// Time.time of the last poll or populate.
        /// </summary>
        private float lastUpdateTime;

        private EventDetailActionButtonsController Controller { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            spriteRegister = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-user_plus");
            spriteUnregister = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-user_minus");
            spriteEnterLobby = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-bicycle_standby");
            spriteStartEvent = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-just_ride");
            var spriteWatch = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-watch");
            var spriteStartList = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-start_list");

            // The click lambdas read Controller when they run, so they always reach this
            // component.
            Controller = AddComponent<EventDetailActionButtonsController>();

            mainEventButton = AddButton("mainEventButton",
                ButtonStyles.Accent.Jumbo, I18n.Get("EventDetailButtonsEnterButton"), spriteStartEvent, null,
                () => Controller.MainEventButtonClicked());
            // The controller sends its own interaction for this button, tagged with the current
            // state, so the default button analytics are removed.
            mainEventButton.RemoveInteractionAnalytics();

            expandedWatchButton = AddButton(UIRect.Create<InfoExpandedOutline>(transform, "expandedWatchButton"));

            expandedWatchButton.SetContent(I18n.Get("EventDetailButtonsWatchInsteadText"),
                ButtonFactory.Design3.Create(expandedWatchButton.transform, "watchButton", ButtonStyles.Secondary.XLarge,
                    I18n.Get("EventDetailButtonsWatchButton"), spriteWatch, true, () => Controller.WatchButtonClicked()));

            // Hidden until EventMainButtonUpdate sees CannotJoin together with an enabled watch
            // option.
            expandedWatchButton.Active = false;

            watchButton = AddButton("watchButton",
                ButtonStyles.Tertiary.XLarge, I18n.Get("EventDetailButtonsWatchButton"), spriteWatch,
                () => Controller.WatchButtonClicked());

            downloadButton = AddButton(UIRect.Create<DownloadRouteButton>(transform, "downloadButton"));
            ButtonFactory.Design3.Style(downloadButton, ButtonStyles.Tertiary.XLarge);
            downloadButton.Action += () => Controller.DownloadButtonClicked();

            startListButton = AddButton("startListButton",
                ButtonStyles.Tertiary.XLarge, I18n.Get("EventDetailButtonsStartListButton"), spriteStartList,
                () => Controller.StartListButtonClicked());
        }

        protected override void Update()
        {
            base.Update();

            // Example: with lastUpdateTime 10.0, a frame at 10.4 is skipped and a frame at 10.6
            // polls.
            if (Time.time <= lastUpdateTime + UpdateTimeInterval)
                return;

            lastUpdateTime = Time.time;

            NeedsLayoutChildren |= Controller.UpdateDownloadButton(DownloadButtonUpdate);

            NeedsLayoutChildren |= Controller.UpdateMainEventButton(EventMainButtonUpdate);

            // The start list is never forced; the controller compares the wanted visibility with
            // startListButton.Active itself.
            NeedsLayoutChildren |= Controller.UpdateStartListButton(StartListButtonUpdate, startListButton.Active);
        }

        protected override void Populate()
        {
            base.Populate();

            Controller.Set(ContentContainer.Data);

            // Set first, so the main button update below can read the same WatchButtonEnabled
            // value.
            watchButton.Active = Controller.WatchButtonEnabled;

            // Forced, because Set refreshes the controller's state without flagging a change.
            NeedsLayoutChildren |= Controller.UpdateMainEventButton(EventMainButtonUpdate, force: true);

            NeedsLayoutChildren |= Controller.UpdateDownloadButton(DownloadButtonUpdate, force: true);

            NeedsLayoutChildren |= Controller.UpdateStartListButton(StartListButtonUpdate, startListButton.Active);

            // Restarts the throttle, so Update does not poll again right after the forced updates.
            lastUpdateTime = Time.time;
        }

        private void StartListButtonUpdate(bool show)
        {
            startListButton.Active = show;
        }

        private void DownloadButtonUpdate(RouteVideoDownloadStatus status, RouteVideoDownloadProgress progress)
        {
            downloadButton.Set(status, progress);
        }

        private void EventMainButtonUpdate(EventDetailButtonState buttonState)
        {
            // Maps each state to icon, label, style and visibility. Hidden and CannotJoin hide the
            // button. Loading and unknown states throw, because GetState never produces them.
            var (sprite, text, buttonStyle, buttonActive) = buttonState switch
            {
                EventDetailButtonState.Register => (spriteRegister, I18n.Get("EventDetailButtonsRegisterButton"),
                    ButtonStyles.Accent.Jumbo, true),
                EventDetailButtonState.Unregister => (spriteUnregister, I18n.Get("EventDetailButtonsUnregisterButton"),
                    ButtonStyles.Secondary.Jumbo, true),
                EventDetailButtonState.EnterLobby => (spriteEnterLobby, I18n.Get("EventDetailButtonsEnterLobbyButton"),
                    ButtonStyles.Accent.Jumbo, true),
                EventDetailButtonState.EnterEvent => (spriteStartEvent, I18n.Get("EventDetailButtonsEnterButton"),
                    ButtonStyles.Accent.Jumbo, true),
                EventDetailButtonState.Hidden => (null, string.Empty, ButtonStyles.Accent.Jumbo, false),
                EventDetailButtonState.CannotJoin => (null, string.Empty, ButtonStyles.Accent.Jumbo, false),
                EventDetailButtonState.Loading => throw new System.NotImplementedException("This state should be handled in a different way"),
                _ => throw new System.NotImplementedException()
            };

            ButtonFactory.Design3.Style(mainEventButton, buttonStyle);
            mainEventButton.Icon = sprite;
            mainEventButton.Text = text;

            // Watching appears in one form at a time. When the user cannot join, the expanded
            // outline shows; otherwise the plain watch button shows, as long as WatchButtonEnabled
            // holds.
            expandedWatchButton.Active = buttonState == EventDetailButtonState.CannotJoin && Controller.WatchButtonEnabled;
            watchButton.Active = expandedWatchButton.Hidden && Controller.WatchButtonEnabled;

            // Navigation is refreshed only when the main button's visibility actually flips.
            if (mainEventButton.Active != buttonActive)
            {
                mainEventButton.Active = buttonActive;
                NeedsNavigationUpdate?.Invoke();
            }

            // If this is not an Event that is up-coming and we are not registered -
            // Register is shown (not active), but the button should be hidden.
            if (!ContentContainer.Data.IsRegistrable && buttonState is EventDetailButtonState.Register)
                mainEventButton.Active = false;
            else if (!ContentContainer.Data.IsRegistrable
                     && buttonState is EventDetailButtonState.EnterLobby or EventDetailButtonState.EnterEvent
                     && !ContentContainer.Data.IsRegistered)
                mainEventButton.Active = false;
        }

        protected override List<Node> GetNodes(UINavigation navigation)
        {
            // The outline can hold several selectables; each one becomes a navigation node in
            // order.
            var expndBtnList = expandedWatchButton.SelectableComponent();

            var itemList = new List<Node> { navigation.Add(mainEventButton.ButtonComponent) };
            itemList.AddRange(expndBtnList.Select(exBtn => navigation.Add(exBtn)));
            itemList.AddRange(new[]
            {
                navigation.Add(watchButton.ButtonComponent),
                navigation.Add(downloadButton.ButtonComponent),
                navigation.Add(startListButton.ButtonComponent)
            });

            // Inactive buttons are dropped, so navigation moves only between visible buttons in
            // the order main, expanded watch, watch, download, start list.
            return itemList.Where(item => item.Rect.ActiveInHierarchy).ToList();
        }
    }
}
