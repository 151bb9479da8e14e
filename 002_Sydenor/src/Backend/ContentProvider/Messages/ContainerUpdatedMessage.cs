/*
 * Event message naming the address whose container changed, published by SubContentProvider.
 */
namespace Sydenor.Backend.ContentProvider.Messages
{
    public class ContainerUpdatedMessage
    {
        public IAddressable Address { get; }

        public ContainerUpdatedMessage(IAddressable address)
        {
            Address = address;
        }
    }
}
