/*
 * Copies the data object and caption tag out of a ContentContractDataOld container, throwing
 * ArgumentNullException for a null container, so both properties always come from a real
 * container.
 */
using System;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.ContentProvider.Model
{
    public class ContentData
    {
        public object Content { get; }
        public string TranslatedCaptionTag { get; }

        public ContentData(ContentContractDataOld container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            Content = container.Data;
            TranslatedCaptionTag = container.ContentCaptionTag;
        }
    }
}
