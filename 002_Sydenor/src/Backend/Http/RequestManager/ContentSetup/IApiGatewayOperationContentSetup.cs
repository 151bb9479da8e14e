/*
 * Builders of request bodies: either a whole HttpContent or named parts with a file name for
 * multipart forms.
 */
using System.Net.Http;

namespace Sydenor.Backend.Http.RequestManager.ContentSetup
{
    public interface IApiGatewayOperationContentSetup
    {
        HttpContent CreateHttpContent();
    }

    public interface IMultiPartFormAssignable
    {
        public string Name { get; }

        public string FileName { get; }

        public HttpContent GetContent();
    }
}
