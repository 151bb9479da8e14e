/*
 * Loads mandatory user data when the screen starts. The loading view is shown until the load
 * finishes and at least two seconds have passed. A failed load switches the screen to the retry
 * view. A successful load reports true through MandatoryDataRetrieved once, then clears the
 * callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.UI.Common.Screens;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.MandatoryLoadingScreen
{
    public class MandatoryDataWaitingScreenController : AppScreenController
    {
        /// <summary>
        /// Keeps the loading view up for a minimum time even when data arrives at once.
        /// </summary>
        private static readonly TimeSpan ScreenMinDuration = TimeSpan.FromSeconds(2);

        private MandatoryDataWaitingScreen screen;
        private UserContainer userContainer;

        public Action<bool> MandatoryDataRetrieved { get; set; }

        protected override void Awake()
        {
            base.Awake();
            screen = GetComponent<MandatoryDataWaitingScreen>();
            userContainer = IoC.Get<UserContainer>();
        }

        protected override void Start()
        {
            base.Start();
            LoadMandatoryData();
        }

        public void LoadMandatoryData()
        {
            // Started without awaiting; AsyncCall runs the returned task.
            InitMandatoryData()
                .AsyncCall();
        }

        private async Task InitMandatoryData()
        {
            screen.ShowLoading();

            Task<bool> ready = userContainer.MandatoryDataInit(CancellationToken.None);
            // Waits for both tasks. A load that finishes in 0.5 s still waits until 2 s, while a 5
            // s load ends at 5 s.
            await Task.WhenAll(
                             ready,
                             Task.Delay(ScreenMinDuration, CancellationToken.None));
            // A false result means the data is not ready, so the error view is offered.
            if (ready.Result == false)
            {
                screen.ShowRetry();
            }
            else
            {
                MandatoryDataRetrieved?.Invoke(true);
                // Clearing the callback after it fires means a later successful load does not
                // report again.
                MandatoryDataRetrieved = null;
            }
        }
    }
}
