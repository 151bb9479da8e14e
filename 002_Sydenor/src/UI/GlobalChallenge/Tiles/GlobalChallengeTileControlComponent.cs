/*
 * Supplies a global challenge tile with the registration manager and the current user's profile
 * image URL. It fetches both from the IoC container on Awake and again whenever a
 * UserMandatoryDataLoadedMessage arrives, and exposes registration as an awaitable task.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.GlobalChallenge.Tiles
{
    public class GlobalChallengeTileControlComponent : ViewController, IHandle<UserMandatoryDataLoadedMessage>
    {
        private IGlobalChallengeRegistrationManager globalChallengeRegistrationManager;
        public string AvatarUrl { get; set; }

        protected override void Awake()
        {
            base.Awake();
            Setup();
        }

        public void Handle(UserMandatoryDataLoadedMessage message)
        {
                Setup();
        }

        private void Setup()
        {
            globalChallengeRegistrationManager = IoC.Get<IGlobalChallengeRegistrationManager>();
            AvatarUrl = IoC.Get<IUserProfileManager>().GetUser().ProfileImageUrl;
        }

        /// <summary>
        /// Passes CancellationToken.None, so a registration started from here is not cancelled by
        /// this component.
        /// </summary>
        public Task RegisterToChallengeAsync() => globalChallengeRegistrationManager.RegisterForChallengeAsync(CancellationToken.None);
    }
}
