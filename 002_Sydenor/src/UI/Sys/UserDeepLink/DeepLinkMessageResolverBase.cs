/*
 * Base for deep-link resolvers that each handle one message type T. MessageType is the key a
 * dispatcher can look a resolver up by, and the public Resolve casts the message down before
 * calling the typed overload.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.UI.Sys.UserDeepLink
{
    public abstract class DeepLinkMessageResolverBase<T> : IDeeplinkMessageResolver where T : BaseSydenorDeepLinkMessage
    {
        public Type MessageType => typeof(T);

        public void Resolve(BaseSydenorDeepLinkMessage baseMessage)
        {
            // A null message also fails this pattern test, so it gets the ArgumentException too.
            if (!(baseMessage is T message))
            {
                throw new ArgumentException($"{baseMessage} is not of type {typeof(T)}");    
            }
            Resolve(message);
        }

        protected abstract void Resolve(T message);
    }
}
