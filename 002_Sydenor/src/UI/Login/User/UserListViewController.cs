/*
 * Bridges UserListView and ILoginManager: it loads the remembered users into the view and forwards
 * removals to the login manager.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Auth;
using Sydenor.Backend.User.Model;

namespace Sydenor.UI.Login.User
{
    public class UserListViewController : ViewController
    {
        private ILoginManager loginManager;
        UserListView view;

        protected override void Awake()
        {
            base.Awake();
            loginManager = IoC.Get<ILoginManager>();
        }

        public void LoadData()
        {
            // The view is fetched here rather than in Awake; LoadData is first called from the
            // view's own Initialize.
            view = GetComponent<UserListView>();
            IReadOnlyList<RememberMeUserData> rememberedUsers = loginManager.GetRememberedUsers();
            view.SetUsers(rememberedUsers);
        }

        public void RemoveRememberMe(string firebaseUid)
        {
            loginManager.RemoveRememberMe(firebaseUid);
        }
    }
}
