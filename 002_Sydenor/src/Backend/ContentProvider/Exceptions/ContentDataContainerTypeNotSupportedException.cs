/*
 * Out-of-range argument exception for a content data container type that is not supported, with
 * the rejected type string kept in ContentDataContainerType.
 */
using System;

namespace Sydenor.Backend.ContentProvider.Exceptions
{
    public class ContentDataContainerTypeNotSupportedException : ArgumentOutOfRangeException
    {
        /// <summary>
        /// Filled in with string.Format, so a null type gives empty quotes.
        /// </summary>
        const string ExceptionTextTemplate = "Content data container type '{0}' is not supported.";

        public string ContentDataContainerType { get; }

        public ContentDataContainerTypeNotSupportedException(string dataContainerType)
            : base(string.Format(ExceptionTextTemplate, dataContainerType), nameof(dataContainerType))
        {
            ContentDataContainerType = dataContainerType;
        }
    }
}
