/*
 * Abstract base for content provider failures that records which provider the failure concerns;
 * the message and inner exception are optional.
 */
using System;

namespace Sydenor.Backend.ContentProvider.Exceptions
{
    public abstract class ContentProviderException : Exception
    {
        public IContentProvider TargetProvider { get; }
        
        protected ContentProviderException(IContentProvider targetProvider, string message = null, Exception innerException = null) : base(message, innerException)
        {
            TargetProvider = targetProvider;
        }
    }
}
