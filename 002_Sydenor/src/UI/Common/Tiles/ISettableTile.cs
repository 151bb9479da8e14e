/*
 * A tile that receives a typed container together with the unit system and exposes the container
 * it holds.
 */
using Sydenor.Backend.ContentProvider.Container;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Common.Tiles
{
    public interface ISettableTile<TContainer> where TContainer : ITileContainer
    {
        void Set(TContainer dataContainer, UnitSystem unitSystem);
        TContainer Data { get; }
    }
}
