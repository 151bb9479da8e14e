/*
 * Exposes the message Type it handles and resolves a base deep link message.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.UI.Sys.UserDeepLink
{
    public interface IDeeplinkMessageResolver
    {
        Type MessageType { get; }
        void Resolve(BaseSydenorDeepLinkMessage baseMessage);
    }
}
