/*
 * A screen that holds an IScreenAddress, read through a property and set through SetAddress.
 */
using Sydenor.Backend.ContentProvider;

namespace Sydenor.UI.Common.Content.Screens
{
    public interface IAddressableScreen
    {
        IScreenAddress Address { get; }
        void SetAddress(IScreenAddress address);
    }
}
