using System;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Sys.AppSession
{
    /// <summary>
    /// Holds the id of the current app session; a new id is made on start and on each forced renewal.
    /// </summary>
    public class AppSessionManager : IAppSessionManager
    {
        private readonly IUserProfileManager userProfileManager;
        private readonly int networkListenerMaxRetryAttempts;

        public AppSessionManager(IUserProfileManager userProfileManager, int networkListenerMaxRetryAttempts)
        {
            this.userProfileManager = userProfileManager;
            this.networkListenerMaxRetryAttempts = networkListenerMaxRetryAttempts;
            CurrentSession = Guid.NewGuid().ToString();
        }

        public string CurrentSession { get; private set; }

        public string ForceRenewSession() => CurrentSession = Guid.NewGuid().ToString();
    }
}
