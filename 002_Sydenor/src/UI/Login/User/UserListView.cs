/*
 * Page view of remembered users, with one UserListViewItem per user, filled by
 * UserListViewController on Initialize and on ReloadUsers. Tapping a tile raises UserSelected with
 * the Firebase uid. The remove button deletes the remembered entry and drops the page. It then
 * raises LastItemRemoved when no pages remain, followed by UserRemoved.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using Sydenor.Backend.User.Model;

namespace Sydenor.UI.Login.User
{
    public class UserListView : UIPageView
    {
        public Action<string> UserSelected;
        public Action<string> UserRemoved;
        public Action LastItemRemoved;

        protected UserListViewController controller;

        protected override void Initialize()
        {
            base.Initialize();

            controller = gameObject.AddComponent<UserListViewController>();
            controller.LoadData();
        }

        public void ReloadUsers()
        {
            controller.LoadData();
        }

        public void SetUsers(IReadOnlyList<RememberMeUserData> users)
        {
            // All pages are removed first, so each load replaces the list instead of appending to
            // it.
            RemoveAllPages(true);

            foreach (var user in users)
            {
                AddPage(CreateUserView(user));
            }
        }

        protected UserListViewItem CreateUserView(RememberMeUserData user)
        {
            var item = UIRect.Create<UserListViewItem>(transform);
            // Shows the username once the account is set, otherwise the email.
            string identification = user.AccountSet ? user.Username : user.Email;
            item.Set(user.FirebaseUid, identification, user.AvatarUrl, Backend.Utils.ColorUtils.FromHex(user.JerseyColor), OnRemoveButtonClicked);

            item.OnClick.AddListener(
                () =>
                {
                    UserSelected?.Invoke(user.FirebaseUid);
                }
            );

            return item;
        }

        private void OnRemoveButtonClicked(string firebaseUid)
        {
            controller.RemoveRememberMe(firebaseUid);

            // Only the first page with a matching uid is removed.
            for (int i = 0; i < this.PageCount; i++)
            {
                if (((UserListViewItem)GetPage(i)).FirebaseUid == firebaseUid)
                {
                    RemovePage(i, true);
                    break;
                }
            }

            // LastItemRemoved fires before UserRemoved.
            if (PageCount == 0)
            {
                LastItemRemoved?.Invoke();
            }

            UserRemoved?.Invoke(firebaseUid);
        }
    }
}
