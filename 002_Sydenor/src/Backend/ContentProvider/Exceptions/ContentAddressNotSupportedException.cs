/*
 * Raised when a provider has no handler for an address; MainContentProvider catches it to move on
 * to the next registered provider.
 */
namespace Sydenor.Backend.ContentProvider.Exceptions
{
    public class ContentAddressNotSupportedException : ContentProviderException
    {
        public IAddressable Address { get; }
        
        public ContentAddressNotSupportedException(IContentProvider provider, IAddressable address) : base(provider, $"Provider {provider.GetType().Name} not supported to handle address of path {address}.")
        {
            Address = address;
        }
    }
}
