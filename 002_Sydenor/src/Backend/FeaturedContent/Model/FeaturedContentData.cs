/*
 * Holds a featured tile's payload as an untyped object together with its caption tag, and rejects
 * a null source.
 */
using System;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.FeaturedContent.Model
{
    public class FeaturedContentData
    {
        public FeaturedContentData(FeaturedTilesContractData container)
        {
            // Throwing here is why the manager filters null entries before converting.
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            Content = container.Data;
            TranslatedCaptionTag = container.ContentCaptionTag;
        }

        public object Content { get; }

        public string TranslatedCaptionTag { get; }
    }
}
