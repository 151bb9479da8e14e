/*
 * Checks that selecting a row of a list view tagged for analytics publishes an interaction event
 * with the row's id and content name. A fake publisher keeps the event given to PublishAsync. The
 * collector built on that publisher is handed out through IoC by a fake analytics manager.
 */
using System.Threading.Tasks;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;
using PeldaRia.Analytics.Model;
using PeldaRia.UI;
using PeldaRia.UI.Analytics.Basic;
using PeldaRia.UI.ListView;
using Sydenor.Tests.Support;
using Sydenor.UI.Sys.RemoteAnalytics;
using Xunit;

namespace Sydenor.Tests.UI
{
    public class AnalyticsInteractionComponentListTests
    {
        [Fact]
        public void A_selected_item_sends_its_content_id()
        {
            AnalyticEvent sent = null;
            // Every call answers true; a PublishAsync call also keeps its first argument as the
            // event sent.
            var publisher = Fake<IAnalyticEventPublisher>.Of((name, args) =>
            {
                if (name == nameof(IAnalyticEventPublisher.PublishAsync)) sent = (AnalyticEvent)args[0];
                return Task.FromResult(true);
            });
            var collector = new InteractionAnalyticsEventDataCollector();
            collector.Init(new BasicAnalyticEventDataCollector(null, publisher));
            using var ioc = new TestIoC(Fake<IUiAnalyticsManager>.Of((name, _) => name == nameof(IUiAnalyticsManager.CreateInteractionDataCollector) ? collector : null));
            var list = UIRect.Create<UIListView>(name: "parts");
            // The name function maps a row to "part-{row}", so section 0, row 2 is expected to
            // give "part-2", and the interaction id is expected to be the given name followed by
            // "[0,2]".
            list.gameObject.AddComponent<AnalyticsInteractionComponentList>().Init("SelectHair_SelectItem", "hair", (section, row) => $"part-{row}");

            list.OnItemSelected.Invoke(0, 2);

            Assert.Equal("SelectHair_SelectItem[0,2]", sent.Parameters["interaction_id"]);
            Assert.Equal("part-2", sent.Parameters["button_name"]);
        }
    }
}
