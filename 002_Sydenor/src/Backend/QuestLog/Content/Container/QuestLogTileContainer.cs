/*
 * Tile container for quest log data; its address adds a component named by the type's full name,
 * so its tiles are set apart from other containers.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.QuestLog.Model;

namespace Sydenor.Backend.QuestLog.Content.Container
{
    public class QuestLogTileContainer : TileContainer<QuestLogViewModel>
    {
        public QuestLogTileContainer(IAddressable address, QuestLogViewModel data)
            : base(address.WithComponent($"{typeof(QuestLogTileContainer)}"), data)
        {
        }
    }
}
