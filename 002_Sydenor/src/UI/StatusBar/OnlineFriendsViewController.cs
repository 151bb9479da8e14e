/*
 * Fetches the online friend count from IFriendManager and passes it to the OnlineFriendsView on
 * the same object. A refresh runs on Start, on each later OnEnable, and on each
 * FriendStatusUpdateUIMessage reporting Online or Offline. Each refresh skips the fetch while the
 * component is inactive or disabled.
 */
using System.Threading.Tasks;
using Sydenor.Backend.Friend;
using Sydenor.Backend.Friend.Model;
using Sydenor.UI.StatusBar;
using UnityEngine;
using Sydenor.UI.Common;
using Sydenor.Backend.UserStatus.Model;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.StatusBar
{
    public class OnlineFriendsViewController :
        ViewController,
        Caliburn.Micro.IHandle<FriendStatusUpdateUIMessage>
    {
        private OnlineFriendsView view;
        private IFriendManager friendManager; 
        /// <summary>
        /// Set after the first Start so OnEnable, which Unity calls before Start on first enable,
        /// does not fetch a second time.
        /// </summary>
        private bool hasStarted;

        protected override void Awake()
        {
            base.Awake();

            friendManager = Caliburn.Micro.IoC.Get<IFriendManager>();
            view = GetComponent<OnlineFriendsView>();
        }

        protected override void Start()
        {
            base.Start();
            RefreshFriendsOnlineCount().AsyncCall();
            hasStarted = true;
        }

        protected void OnEnable()
        {
            if (hasStarted)
            {
                RefreshFriendsOnlineCount().AsyncCall();
            }
        }

        private async Task RefreshFriendsOnlineCount()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            var result = await friendManager.GetFriendsCountsAsync();

            // The object may be destroyed while the fetch is awaited, so the view is not touched
            // afterwards.
            if (IsDestroyed)
            {
                return;
            }
            
            view.SetOnlineFriends(result.Online);
        }

        public void Handle(FriendStatusUpdateUIMessage message)
        {
            // Only switches to Online or Offline trigger a fetch; other status types are ignored.
            if (message.Status is UserStatusType.Online or UserStatusType.Offline)
            {
                RefreshFriendsOnlineCount().AsyncCall();
            }
        }
    }
}
