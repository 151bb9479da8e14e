/*
 * Shows the unseen notification count beside a bell animation, and clicking opens the notification
 * overlay. The count is read from the notification manager once at construction. After that, each
 * count-updated message replaces it. The bell plays when the background gains focus or the pointer
 * enters it.
 */
#region

using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Notification;
using Sydenor.Backend.Notification.Messages;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;

using UnityEngine.UIElements;

#endregion

namespace Sydenor.UI.UIToolkit.Common.Elements.Dashboard.Status
{
  public class StatusBarNotifications : StatusBarItem,
    IHandle<UnseenNotificationsCountUpdatedMessage>
  {
    private readonly Label label;
    private readonly LottieImage bellAnimation;

    public StatusBarNotifications(VisualElement root)
      : base(root)
    {
      // Kept local because it is only used for the starting count; later values come from
      // messages.
      var notificationManager = IoC.Get<INotificationManager>();

      label = root.AssertQ<Label>("Label");
      bellAnimation = root.AssertQ<LottieImage>();

      var background = root.AssertQ("Background");
      background.Clicked(() => { Screens.NavigateTo(new NotificationOverlayScreenAddress()); });
      // Focus covers navigation without a pointer, and pointer-enter covers hovering.
      background.RegisterCallback<FocusEvent>(_ => { bellAnimation.Play(); });
      background.RegisterCallback<PointerEnterEvent>(_ => { bellAnimation.Play(); });
      NavigableElements = new List<VisualElement> { background };

      SetNotificationsCount(notificationManager.UnseenNotificationsCount);
    }

    private void SetNotificationsCount(int unseenNotificationsCount)
    {
      label.text = unseenNotificationsCount.ToString();
      // A count of zero hides the label instead of showing "0". A count of 2 shows "2".
      label.SetDisplay(unseenNotificationsCount > 0);
    }

    void IHandle<UnseenNotificationsCountUpdatedMessage>.Handle(UnseenNotificationsCountUpdatedMessage message)
    {
      // A null message is ignored, so the last count stays on screen.
      if (message == null)
      {
        return;
      }

      SetNotificationsCount(message.UnseenNotificationsCount);
    }
  }
}
