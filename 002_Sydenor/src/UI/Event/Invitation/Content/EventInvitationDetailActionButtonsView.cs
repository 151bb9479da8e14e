/*
 * Builds the action area of an invitation detail page: an expandable info button that holds the
 * accept/reject pair, a download button and a start-list button. All of them are driven by an
 * EventInvitationDetailActionButtonsController that is added as a component. Initialize builds the
 * widgets and wires their actions to the controller, and Populate passes the page data to the
 * controller and fills the expanded text. Update polls the controller for download status every
 * frame and asks for a new layout when it reports a change. GetNodes feeds the visible buttons to
 * directional navigation.
 */
using Sydenor.Backend.Translation;
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Event.Invitation.Model;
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

namespace Sydenor.UI.Event.Invitation.Content
{
    public class EventInvitationDetailActionButtonsView : ActionButtonsView<DetailPageButtonsContainer<EventInvitationButtonsViewModel>>
    {
        private EventInvitationDetailActionButtonsController controller;
        private InfoExpandedOutline expandedButton;
        private EventInvitationButtonsView invitationActionButtons;
        private DownloadRouteButton downloadButton;
        private SimpleButton startListButton;

        protected override void Initialize()
        {
            base.Initialize();

            var startListButtonSprite = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-start_list");
            
            // The controller is added before any button is wired, since the handlers below are
            // bound to its methods.
            controller = this.AddComponent<EventInvitationDetailActionButtonsController>();

            expandedButton = this.AddButton<InfoExpandedOutline>(UIRect.Create<InfoExpandedOutline>(transform, "expandedButton"));

            // Parented under the expanded button, which also receives it as its content in
            // Populate.
            invitationActionButtons = UIRect.Create<EventInvitationButtonsView>(expandedButton.transform, "EventInvitationButtonsView");

            invitationActionButtons.AcceptInvitationButton.AsyncAction = controller.AcceptButtonClicked;
            invitationActionButtons.RejectInvitationButton.AsyncAction = controller.RejectButtonClicked;
            
            // Exposes the inner accept and reject buttons as the expanded button's own selectable
            // controls.
            expandedButton.CustomSelectables = new List<Selectable>()
            {
                invitationActionButtons.AcceptInvitationButton.ButtonComponent!,
                invitationActionButtons.RejectInvitationButton.ButtonComponent!,
            };

            downloadButton = this.AddButton<DownloadRouteButton>(UIRect.Create<DownloadRouteButton>(transform, "downloadButton"));
            ButtonFactory.Design3.Style(downloadButton, ButtonStyles.Tertiary.XLarge);
            downloadButton.Action += controller.DownloadButtonClicked;

            startListButton = AddButton("startListButton", ButtonStyles.Tertiary.XLarge, I18n.Get("EventDetailButtonsStartListButton"), startListButtonSprite,
                                        controller.StartListButtonClicked);
        }

        protected override void Update()
        {
            base.Update();

            // The result is OR-ed in, so a true requests a layout and an earlier pending request
            // is never cleared.
            NeedsLayoutChildren |= controller.UpdateDownloadButton(DownloadButtonUpdate);
        }

        protected override void Populate()
        {
            base.Populate();

            controller.Set(ContentContainer.Data);

            // Races get the race text, and any other event type falls back to the group ride text;
            // the sender's user name is passed as the format argument.
            var text = ContentContainer.Data.Type == Backend.Event.Model.EventType.Race
                           ? "EventInvitationDetailButtonsRaceInfoText"
                           : "EventInvitationDetailButtonsGroupRideInfoText";

            expandedButton.SetContent(I18n.Get(text, ContentContainer.Data.FromUserName), invitationActionButtons);

            // force makes the download button reflect the new data at once instead of waiting
            // for the next Update.
            NeedsLayoutChildren |= controller.UpdateDownloadButton(DownloadButtonUpdate, force: true);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Flags the expanded button to lay out its own children again after this view's
            // layout.
            expandedButton.NeedsLayoutChildren = true;
        }

        private void DownloadButtonUpdate(RouteVideoDownloadStatus status, RouteVideoDownloadProgress progress)
        {
            downloadButton.Set(status, progress);
        }

        protected override List<Node> GetNodes(UINavigation navigation)
        {
            var exBtnNodes = expandedButton.SelectableComponent()
                                           .Select(exBtn => navigation.Add(exBtn))
                                           .ToList();

            var nodes = new List<Node>(exBtnNodes)
            {
                navigation.Add(downloadButton.ButtonComponent),
                navigation.Add(startListButton.ButtonComponent),
            };

            // Only nodes whose rect is active in the hierarchy are returned, so hidden buttons are
            // skipped in navigation.
            return nodes.Where(item => item.Rect.ActiveInHierarchy).ToList();
        }
    }
}
