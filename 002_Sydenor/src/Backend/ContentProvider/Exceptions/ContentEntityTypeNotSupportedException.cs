/*
 * Out-of-range argument exception for a content entity type that is not supported, with the
 * rejected type string kept in ContentEntityType.
 */
using System;

namespace Sydenor.Backend.ContentProvider.Exceptions
{
    public class ContentEntityTypeNotSupportedException : ArgumentOutOfRangeException
    {
        /// <summary>
        /// Filled in with string.Format, so a null type gives empty quotes.
        /// </summary>
        const string ExceptionTextTemplate = "Content entity type '{0}' is not supported.";

        public string ContentEntityType { get; }

        public ContentEntityTypeNotSupportedException(string contentEntityType) 
            : base(string.Format(ExceptionTextTemplate, contentEntityType), nameof(contentEntityType))
        {
            ContentEntityType = contentEntityType;
        }
    }
}
