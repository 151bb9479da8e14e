/*
 * Signals that loading content for an address failed, keeping provider and address;
 * MainContentProvider wraps unexpected provider errors in it and marks failed children with it.
 */
using System;

namespace Sydenor.Backend.ContentProvider.Exceptions
{
    public class FailedToLoadContentException : ContentProviderException
    {
        public IAddressable TargetAddress { get; }
        
        public FailedToLoadContentException(IContentProvider provider, IAddressable address, string message, Exception innerException = null) : base(
            provider, message, innerException)
        {
            TargetAddress = address;
        }
    }
}
