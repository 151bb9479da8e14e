/*
 * Base for collection messages. After the base scheme and host checks, the constructor requires a
 * non-blank collection-slug query parameter and stores it in CollectionSlug, throwing
 * ArgumentException otherwise. Subclasses supply CollectionType.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public abstract class BaseShowCollectionDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      private const string CollectionSlugParameter = "collection-slug";

      public abstract string CollectionType { get; }

      public string CollectionSlug { get; }

      /// <summary>
      /// The parameters arrive as (uri, host) but are handed to the base as (host, uri).
      /// </summary>
      protected BaseShowCollectionDeepLinkMessage(Uri uri, string uriHostAction) :
         base(uriHostAction, uri)
      {
         if (!TryGetParameter(ParseParametersFromUri(uri), CollectionSlugParameter, out var collectionName))
         {
            throw new ArgumentException(
               $"Cannot process deeplink: '{uri.Host}'. Missing parameter: 'collection-slug' in the url: {uri.OriginalString}");
         }

         CollectionSlug = collectionName;
      }
   }
}
