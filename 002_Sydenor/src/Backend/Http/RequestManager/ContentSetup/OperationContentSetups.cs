/*
 * Body builders for API operations. Each setup holds its inputs and creates a fresh HttpContent
 * whenever CreateHttpContent is called, which is how BaseHttpApiOperation uses it as a body
 * factory. One setup wraps raw bytes with an optional content type, one assembles a multipart form
 * from parts in the order they were added, and one part type supplies a text value.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Sydenor.Backend.Http.RequestManager.ContentSetup
{
    public class OperationByteArrayContentSetup : IApiGatewayOperationContentSetup
    {
        private readonly byte[] data;
        private readonly string contentType;

        public OperationByteArrayContentSetup(byte[] data, string contentType)
        {
            this.data = data;
            this.contentType = contentType;
        }

        public HttpContent CreateHttpContent()
        {
            // Null data sends an empty body; a null or empty content type leaves Content-Type
            // unset.
            var content = new ByteArrayContent(data ?? new byte[0]);
            if (!string.IsNullOrEmpty(contentType))
                content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            return content;
        }
    }

    /// <summary>
    /// A multipart form; boundary null lets the framework make one.
    /// </summary>
    public class MultipartFormDataContentSetup : IApiGatewayOperationContentSetup
    {
        private readonly string boundary;
        /// <summary>
        /// Written into the form in the order they were added.
        /// </summary>
        private readonly List<IMultiPartFormAssignable> parts = new List<IMultiPartFormAssignable>();

        public MultipartFormDataContentSetup(string boundary)
        {
            this.boundary = boundary;
        }

        /// <summary>
        /// Returns this, so parts can be chained, as in new
        /// MultipartFormDataContentSetup(null).WithPart(a).WithPart(b).
        /// </summary>
        public MultipartFormDataContentSetup WithPart(IMultiPartFormAssignable part)
        {
            parts.Add(part);
            return this;
        }

        public HttpContent CreateHttpContent()
        {
            var content = boundary == null ? new MultipartFormDataContent() : new MultipartFormDataContent(boundary);
            foreach (var part in parts)
            {
                // Without a file name the part is a plain field; with one, its disposition also
                // names a file.
                if (part.FileName == null)
                    content.Add(part.GetContent(), part.Name);
                else
                    content.Add(part.GetContent(), part.Name, part.FileName);
            }
            return content;
        }
    }

    public class StringMultiPartFormPart : IMultiPartFormAssignable
    {
        private readonly string value;

        public string Name { get; }

        public string FileName { get; }

        public StringMultiPartFormPart(string name, string value, string fileName)
        {
            Name = name;
            this.value = value;
            FileName = fileName;
        }

        /// <summary>
        /// A null value sends an empty text. StringContent marks the part as text/plain in UTF-8.
        /// </summary>
        public HttpContent GetContent() => new StringContent(value ?? string.Empty, Encoding.UTF8);
    }
}
