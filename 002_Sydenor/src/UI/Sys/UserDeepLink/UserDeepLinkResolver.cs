/*
 * Sends each deep-link message to the single resolver registered for its exact runtime type. The
 * constructor builds a type-to-resolver map and rejects duplicates, and Resolve looks messages up
 * in it, logging a warning for any type it can't find.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sydenor.Backend.Http.DeepLink.Messages;
using PeldaRia.Logging;

namespace Sydenor.UI.Sys.UserDeepLink
{
    public class UserDeepLinkResolver
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Keys are exact message types, as reported by each resolver's MessageType.
        /// </summary>
        private readonly Dictionary<Type, IDeeplinkMessageResolver> typeToResolver = new();

        public UserDeepLinkResolver(List<IDeeplinkMessageResolver> resolvers)
        {
            foreach (var resolver in resolvers)
            {
                // TryAdd returns false for a type already present, so a second resolver for the
                // same type fails the whole construction.
                if (!typeToResolver.TryAdd(resolver.MessageType, resolver))
                {
                    throw new ArgumentException($"There can be only one resolver for {resolver.MessageType}!");
                }
            }
        }
        
        public void Resolve(BaseSydenorDeepLinkMessage message)
        {
            // The lookup uses GetType, so a subclass of a registered message type doesn't match
            // its parent's resolver. A null message throws here, because GetType is called on it.
            if (typeToResolver.TryGetValue(message.GetType(), out var resolver))
            {
                resolver.Resolve(message);
            }
            else
            {
                // Unhandled messages are dropped after this warning; nothing is thrown to the
                // publisher.
                Log.Warn("There is no resolver for message: {MessageType}", message.GetType());
            }
        }
    }
}
