/*
 * Shows how many friends are online, with an indicator that appears when at least one is online,
 * and clicking opens the friends overview. The count is fetched once from the constructor and
 * again whenever a friend status message reports someone going online or offline.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Friend;
using Sydenor.Backend.Friend.Content;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.UserStatus.Model;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Threading;

using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Dashboard.Status
{
  public class StatusBarFriends : StatusBarItem,
    IHandle<FriendStatusUpdateUIMessage>
  {
    private readonly IFriendManager friendManager;
    private readonly Label label;
    private readonly VisualElement indicator;

    public StatusBarFriends(VisualElement root)
      : base(root)
    {
      friendManager = IoC.Get<IFriendManager>();

      label = root.AssertQ<Label>("Label");
      // Placeholder until the first fetch returns.
      label.text = "0";

      VisualElement background = root.AssertQ("Background");
      indicator = root.AssertQ("Indicator");

      background.Clicked(() => { Screens.NavigateTo(new FriendsOverviewScreenAddress()); });
      NavigableElements = new() { background };

      RefreshFriendsOnlineCount().AsyncCall();
    }

    private async Task RefreshFriendsOnlineCount()
    {
      FriendsCountData counts = await friendManager.GetFriendsCountsAsync(CancellationToken.None);
      // Skips the write if the root left its panel during the await.
      if (Root.panel == null)
      {
        return;
      }

      label.text = counts.Online.ToString();
      // For example, Online 3 shows "3" with the indicator, and Online 0 shows "0" with the
      // indicator hidden.
      indicator.SetDisplay(counts.Online > 0);
    }

    void IHandle<FriendStatusUpdateUIMessage>.Handle(FriendStatusUpdateUIMessage message)
    {
      UserStatusType status = message.Status;
      // Only Online and Offline statuses trigger a refetch; other statuses are ignored.
      if (status is UserStatusType.Online or UserStatusType.Offline)
      {
        RefreshFriendsOnlineCount().AsyncCall();
      }
    }
  }
}
