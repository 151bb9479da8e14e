/*
 * Builds the event detail page's button row: a main button (register, unregister, enter lobby,
 * enter event), watch buttons, invitation accept and reject, a start-list button, and a
 * DownloadRouteButton paired with a "downloaded" panel. Clicks go to an EventButtonsController,
 * which also receives the view model in Set and is ticked once a second. ButtonUpdate maps an
 * EventDetailState to which buttons show and how the main button looks. Container-loaded callbacks
 * for either view model type funnel into the same Set. The download button and the downloaded
 * panel are kept mutually exclusive, both when data is set and on every download status change.
 */
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Event.Invitation.Model;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Translation;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail {
  public class EventButtons : DetailContainerScript {
    readonly Sprite spriteRegister;
    readonly Sprite spriteUnregister;
    readonly Sprite spriteEnterLobby;
    readonly Sprite spriteStartEvent;
    readonly Button mainButton;
    readonly Button lateWatchButton;
    readonly Button watchButton;
    readonly VisualElement invitation;
    readonly Label invitationLabel;
    readonly Button invitationAcceptButton;
    readonly Button invitationRejectButton;
    readonly DownloadRouteButton downloadButton;
    readonly VisualElement downloadedInfo;
    readonly Button startListButton;
    readonly EventButtonsController controller;

    EventButtonsViewModel data;

    /// <summary>
    /// Each container overload first runs the root constructor, which registers both load
    /// callbacks, and then calls InitContainer.
    /// </summary>
    public EventButtons(VisualElement root, DetailPageButtonsContainer<EventButtonsViewModel> container) : this(root) {
      InitContainer(container);
    }
    public EventButtons(VisualElement root, DetailPageButtonsContainer<EventInvitationButtonsViewModel> container) : this(root) {
      InitContainer(container);
    }

    public EventButtons(VisualElement root) : base(root) {
      // Sprites are loaded once here and swapped onto the main button in ButtonUpdate.
      spriteRegister = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-user_plus");
      spriteUnregister = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-user_minus");
      spriteEnterLobby = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-bicycle_standby");
      spriteStartEvent = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-just_ride");

      // The controller is created before any click handler or update function refers to it.
      controller = new EventButtonsController(this);
      RegisterContainerLoaded<DetailPageButtonsContainer<EventButtonsViewModel>>(Set);
      RegisterContainerLoaded<DetailPageButtonsContainer<EventInvitationButtonsViewModel>>(Set);

      mainButton = root.AssertQ<Button>("Main");
      lateWatchButton = root.AssertQ<Button>("LateWatch");
      watchButton = root.AssertQ<Button>("Watch");
      invitation = root.AssertQ("Invitation");
      invitationLabel = invitation.AssertQ<Label>("InvitationLabel");
      invitationAcceptButton = invitation.AssertQ<Button>("Accept");
      invitationRejectButton = invitation.AssertQ<Button>("Reject");
      downloadButton = new DownloadRouteButton(root.AssertQ<Button>("Download"));
      downloadedInfo = root.AssertQ("DownloadedInfo");
      startListButton = root.AssertQ<Button>("StartList");

      mainButton.AsyncClicked(controller.MainAction);
      watchButton.Clicked(controller.Watch, "watchbutton");
      lateWatchButton.Clicked(controller.Watch, "watchbutton");
      invitationAcceptButton.AsyncClicked(controller.AcceptInvitation, "acceptinvitationbutton");
      invitationRejectButton.AsyncClicked(controller.RejectInvitation, "rejectinvitationbutton");
      startListButton.Clicked(controller.ShowStartList, "startlistbutton");

      // Fires only when the polled status changes; Done shows the downloaded panel in place of the
      // button.
      downloadButton.DownloadStatusChanged += status => {
        var isDownloaded = status == RouteVideoDownloadStatus.Done;
        downloadedInfo.SetDisplay(isDownloaded);
        downloadButton.SetDisplay(!isDownloaded);
      };
      // Ticks the controller once a second for as long as the update function stays registered.
      RegisterUpdateFunc(controller.Update, System.TimeSpan.FromSeconds(1));
      // Starts in the Ended layout, which hides all event buttons and reads nothing from data,
      // which is still null at this point.
      ButtonUpdate(EventButtonsController.EventDetailState.Ended);
    }

    public void Set(DetailPageButtonsContainer<EventButtonsViewModel> container) => Set(container.Data);
    /// <summary>
    /// The invitation view model is passed to the EventButtonsViewModel overload, so it goes
    /// through the same controller and download setup.
    /// </summary>
    public void Set(DetailPageButtonsContainer<EventInvitationButtonsViewModel> container) => Set(container.Data);
    public void Set(EventButtonsViewModel viewModel) {
      data = viewModel;
      controller.SetData(data);
      // SetRoute redraws right away and restarts polling; IsDownloaded is then read directly so
      // the panels are correct before any status event arrives.
      downloadButton.SetRoute(data.Route.Id);
      var isDownloaded = downloadButton.IsDownloaded;
      downloadedInfo.SetDisplay(isDownloaded);
      downloadButton.SetDisplay(!isDownloaded);
    }

    public void ButtonUpdate(EventButtonsController.EventDetailState buttonState) {
      if (buttonState == EventButtonsController.EventDetailState.Ended) {
        mainButton.SetDisplay(false);
        invitation.SetDisplay(false);

        // The late watch button is shown and hidden through its parent, so anything grouped with
        // it toggles along with it.
        lateWatchButton.parent.SetDisplay(false);
        watchButton.SetDisplay(false);
      }
      else if (buttonState == EventButtonsController.EventDetailState.Invited) {
        mainButton.SetDisplay(false);
        lateWatchButton.parent.SetDisplay(false);
        watchButton.SetDisplay(false);
        invitation.SetDisplay(true);
        // Expects data to be an EventInvitationButtonsViewModel whenever this state is shown,
        // because the cast result is dereferenced without a check.
        invitationLabel.text = I18n.Get(data.Type == EventType.Race
                                          ? "EventInvitationDetailButtonsRaceInfoText"
                                          : "EventInvitationDetailButtonsGroupRideInfoText",
                                        (data as EventInvitationButtonsViewModel).FromUserName);
      }
      else if (buttonState == EventButtonsController.EventDetailState.CannotJoin) {
        mainButton.SetDisplay(false);
        invitation.SetDisplay(false);
        watchButton.SetDisplay(false);
        // The early return skips the start-list update below, so that button keeps its previous
        // visibility in this state.
        lateWatchButton.parent.SetDisplay(controller.WatchButtonEnabled);
        return;
      }
      else {
        invitation.SetDisplay(false);
        lateWatchButton.parent.SetDisplay(false);

        mainButton.SetDisplay(true);
        watchButton.SetDisplay(controller.WatchButtonEnabled);
        // Joined uses the default style; every other state in this branch is highlighted.
        mainButton.EnableInClassList("highlight", buttonState != EventButtonsController.EventDetailState.Joined);
        mainButton.EnableInClassList("default", buttonState == EventButtonsController.EventDetailState.Joined);
        // A state outside the four listed gets no icon, and its text below falls back to an empty
        // string.
        mainButton.iconImage = Background.FromSprite(buttonState switch {
                                                       EventButtonsController.EventDetailState.Joinable => spriteRegister,
                                                       EventButtonsController.EventDetailState.Joined => spriteUnregister,
                                                       EventButtonsController.EventDetailState.EnterLobby => spriteEnterLobby,
                                                       EventButtonsController.EventDetailState.EnterEvent => spriteStartEvent,
                                                       _ => null
                                                     });
        mainButton.text = (buttonState switch {
                            EventButtonsController.EventDetailState.Joinable => I18n.Get("EventDetailButtonsRegisterButton"),
                            EventButtonsController.EventDetailState.Joined => I18n.Get("EventDetailButtonsUnregisterButton"),
                            EventButtonsController.EventDetailState.EnterLobby => I18n.Get("EventDetailButtonsEnterLobbyButton"),
                            EventButtonsController.EventDetailState.EnterEvent => I18n.Get("EventDetailButtonsEnterButton"),
                            _ => string.Empty
                          }).ToUpper();
        watchButton.SetDisplay(controller.WatchButtonEnabled);
      }

      // Reached by every state except CannotJoin, which returns earlier.
      startListButton.SetDisplay(controller.StartListButtonEnabled);
    }
  }
}
