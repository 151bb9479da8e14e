/*
 * Checks that a content refresh started for one address is dropped when the screen gets a new
 * address before the content arrives. A fake provider holds the container request on a pending
 * task. The controller is then told the old address's container changed, the address is switched,
 * and only afterwards does the task complete. The test screen records every Refresh call, so an
 * empty record shows that the late container never reached the screen.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.UI;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Messages;
using Sydenor.Backend.TrainingPlan.Content;
using Sydenor.Tests.Support;
using Sydenor.UI;
using Sydenor.UI.Common.Content.Screens;
using Xunit;

namespace Sydenor.Tests.UI
{
    public class AddressableScreenTests
    {
        [Fact]
        public void A_refresh_for_the_old_address_does_not_fill_the_screen_after_the_address_changes()
        {
            var pending = new TaskCompletionSource<IContentContainer>();
            // Only GetContentContainerAsync is answered, with the pending task tied to the
            // cancellation token passed as its third argument, so a cancelled request ends
            // cancelled instead of taking the later result; every other member gets null.
            var provider = Fake<IContentProvider>.Of((name, args) => name == nameof(IContentProvider.GetContentContainerAsync)
                ? pending.Task.WaitAsync((CancellationToken)args[2])
                : null);
            // Until disposal at the end of the test, IoC resolves by type to these three instances
            // only.
            using var ioc = new TestIoC(provider, new EventAggregator(), Fake<IViewAnalyticDataFactory>.Of());
            new UnityEngine.GameObject("input").AddComponent<InputController>();
            var screen = UIRect.Create<Screen>(name: "screen");
            // Hidden, as a screen under another is, so no screen stack is asked for the top screen.
            screen.gameObject.SetActive(false);
            // The update message below carries this same address, 301, so it matches the screen's
            // address when it is handled.
            var oldAddress = new TrainingPlanDetailScreenAddress(301);
            screen.SetAddress(oldAddress);

            ((IHandle<ContainerUpdatedMessage>)screen.GetComponent<AddressableScreenController>()).Handle(new ContainerUpdatedMessage(oldAddress));
            screen.SetAddress(new TrainingPlanDetailScreenAddress(302));
            // Completing the request only now puts its result after the switch to 302.
            pending.SetResult(Fake<ICompositeContentContainer>.Of());

            Assert.Empty(screen.Refreshed);
        }

        /// <summary>
        /// Loading containers on its own is turned off, so only the update message starts a
        /// request; Refresh records what it gets and the other overrides do nothing.
        /// </summary>
        private class Screen : AddressableScreen
        {
            public readonly List<IContentContainer> Refreshed = new();

            protected override bool ShouldLoadContainers() => false;

            protected override void Populate(IContentContainer container)
            {
            }

            protected override void Refresh(IContentContainer container) => Refreshed.Add(container);

            protected override void ShowErrorView(bool show)
            {
            }
        }
    }
}
