/*
 * Keeps the status bar view in step with the user's subscription, avatar equipment and
 * unseen-notification count, and routes its buttons to other screens or commands. Awake resolves
 * the managers and the view that every later method relies on. Start then launches the
 * subscription and equipment loads without awaiting them and shows the current notification count.
 * The Caliburn.Micro message handlers keep the view current afterwards: they request a relayout,
 * update the subscription button or its loading state, reload equipment, or update the badge.
 * Every handler and every resumed async step checks IsDestroyed before touching the view.
 */
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.ScreenSystem;
using Caliburn.Micro;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Content;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Friend.Content;
using Sydenor.Backend.Notification;
using Sydenor.Backend.Notification.Messages;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.User;
using Sydenor.UI.Subscription.Command;
using Sydenor.UI.UserProfile.AvatarSetup;
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using ScreenSystem = Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.StatusBar {

/// <summary>
/// ViewController for the StatusBar UI.
/// </summary>
public class StatusBarViewController : ViewController,
    IHandle<LevelProgressViewRefreshedMessage>,
    IHandle<CoinsViewRefreshedMessage>,
    IHandle<UserSubscriptionUpdatedMessage>,
    IHandle<SubscriptionWebPageLoadingStateMessage>,
    IHandle<CompAppRefreshedMessage>,
    IHandle<UserAvatarSetupChangedMessage>,
    IHandle<UnseenNotificationsCountUpdatedMessage>
{
    private IUserSubscriptionManager userSubscriptionManager;
    private IAvatarInfoManager avatarInfoManager;
    private IUserAvatarManager userAvatarManager;
    private INotificationManager notificationManager;
    private StatusBarView view;
    /// <summary>
    /// The dispatcher comes from UIController.Instance rather than the IoC container, so
    /// UIController must exist before Awake runs.
    /// </summary>
    private Sydenor.Backend.Sys.AppCommand.IAppCommandDispatcher commandDispatcher;

    protected override void Awake() {
        base.Awake();
        // The view must sit on the same GameObject. Unity runs Awake before Start, so these fields
        // are set before Start uses them.
        view = GetComponent<StatusBarView>();
        userSubscriptionManager = IoC.Get<IUserSubscriptionManager>();
        avatarInfoManager = IoC.Get<IAvatarInfoManager>();
        userAvatarManager = IoC.Get<IUserAvatarManager>();
        notificationManager = IoC.Get<INotificationManager>();
        commandDispatcher = UIController.Instance.AppCommandDispatcher;
    }

    protected override void Start() {
        base.Start();
        // Both loads start here and are not awaited, so Start returns and the notification button
        // shows before they finish.
        CheckAndSetSubscriptionAsync().AsyncCall();
        LoadAvatarSetupAsync().AsyncCall();
        view.ShowNotificationButton = true;
        // This is only the count at startup. Later changes arrive through
        // UnseenNotificationsCountUpdatedMessage.
        SetNotificationsCount(notificationManager.UnseenNotificationsCount);
    }
    
    private async Task CheckAndSetSubscriptionAsync() {
        try {
            UserSubscription userSubscription = await userSubscriptionManager.GetUserSubscriptionAsync(false);
            // The component can be destroyed while the await is pending, so the view is only
            // touched if it still exists.
            if (IsDestroyed) {
                return;
            }
            view.SetSubscriptionButton(userSubscription);
        }
        catch (Exception e) {
            log.Warn(e, "Failed to get subscription info from manager");
            // On any failure the button falls back to the manager's UserSubscription property
            // instead of being left unset.
            view.SetSubscriptionButton(userSubscriptionManager.UserSubscription);
        }
    }

    /// <summary>
    /// The frame and wheels lookups run one after the other, with a destroy check after each await.
    /// Either item may end up null. The view is still updated with whatever was found, and a
    /// warning is logged for each missing item. The method runs from Start and again on every
    /// UserAvatarSetupChangedMessage.
    /// </summary>
    private async Task LoadAvatarSetupAsync() {
        if (avatarInfoManager == null || userAvatarManager == null) {
            return;
        }
        var avatarSetup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync();
        if (IsDestroyed) {
            return;
        }
        // Find frame part
        var framePart = avatarSetup.Parts.FirstOrDefault(x => x.Category == "frame");
        // FirstOrDefault yields null when the setup has no "frame" part, so the item lookup is
        // skipped then.
        var frameInfo = framePart == null ? null : await userAvatarManager.GetAvatarPartItemById(framePart.Id);
        if (IsDestroyed) {
            return;
        }

        // Find wheels part
        var wheelsPart = avatarSetup.Parts.FirstOrDefault(x => x.Category == "wheels");
        // The same holds here for a part in the "wheels" category.
        var wheelInfo = wheelsPart == null ? null : await userAvatarManager.GetAvatarPartItemById(wheelsPart.Id);
        if (IsDestroyed) {
            return;
        }

        // The null-conditionals pass null to SetEquipment for a missing frame or wheels item
        // rather than throwing.
        var frameUrl = frameInfo?.PreviewImageUrl;
        var frameName = frameInfo?.Title;
        var wheelName = wheelInfo?.Title;
        view.SetEquipment(frameUrl, frameName, wheelName);
        if (frameInfo == null) {
            log.Warn("Couldn't get user's frame info from setup!");
        }

        if (wheelInfo == null) {
            log.Warn("Couldn't get user's wheels info from setup!");
        }
    }

    private void SetNotificationsCount(int count) {
        view.SetNotificationCount(count);
    }

    public void ShowPairedDevicesScreen() {
        ScreenSystem.Screens.Push(new BasicScreenAddress(ScreenType.PairedDevices));
    }

    public void ShowSubscription() {
        commandDispatcher.Dispatch(new ShowSubscriptionCommand());
    }

    public void ShowCareer() {
        ScreenSystem.Screens.NavigateTo(new BasicScreenAddress(ScreenType.Career));
    }

    public void ShowAvatarSetup() {
        ScreenSystem.Screens.NavigateTo(new GarageScreenAddress(null, true));
    }

    public void ShowFriendsScreen() {
        ScreenSystem.Screens.NavigateTo(new FriendsOverviewScreenAddress());
    }

    public void ShowNotificationsCenter() {
        ScreenSystem.Screens.NavigateTo(new NotificationOverlayScreenAddress());
    }

    void IHandle<CompAppRefreshedMessage>.Handle(CompAppRefreshedMessage a) {
        if (IsDestroyed) {
            return;
        }
        // These three handlers only flag a relayout, presumably because the related content may
        // have changed size.
        view.NeedsLayoutChildren = true;
    }

    void IHandle<LevelProgressViewRefreshedMessage>.Handle(LevelProgressViewRefreshedMessage a) {
        if (IsDestroyed) {
            return;
        }
        view.NeedsLayoutChildren = true;
    }

    void IHandle<CoinsViewRefreshedMessage>.Handle(CoinsViewRefreshedMessage a) {
        if (IsDestroyed) {
            return;
        }
        view.NeedsLayoutChildren = true;
    }

    void IHandle<UserSubscriptionUpdatedMessage>.Handle(UserSubscriptionUpdatedMessage message) {
        // A message without a subscription is ignored, so the button keeps its last state.
        if (IsDestroyed || message.CurrentUserSubscription == null) {
            return;
        }
        view.SetSubscriptionButton(message.CurrentUserSubscription);
    }

    void IHandle<SubscriptionWebPageLoadingStateMessage>.Handle(SubscriptionWebPageLoadingStateMessage stateMessage) {
        if (IsDestroyed) {
            return;
        }
        // The loading state is passed straight through. Nothing here clears it, so it stays until
        // a later message says otherwise.
        view.ToggleSubscriptionButtonLoading(stateMessage.IsLoading);
    }

    void IHandle<UserAvatarSetupChangedMessage>.Handle(UserAvatarSetupChangedMessage a) {
        if (IsDestroyed) {
            return;
        }
        // Reloads the whole setup, frame and wheels included, even if only one part changed.
        LoadAvatarSetupAsync().AsyncCall();
    }

    void IHandle<UnseenNotificationsCountUpdatedMessage>.Handle(UnseenNotificationsCountUpdatedMessage message) {
        // A null message is dropped so the current badge count stays as it is.
        if (IsDestroyed || message is null) {
            return;
        }
        SetNotificationsCount(message.UnseenNotificationsCount);
    }
}
}
