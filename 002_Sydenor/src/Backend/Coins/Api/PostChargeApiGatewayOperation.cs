/*
 * Builds a POST to the wallet charge endpoint with a ChargeRequestData JSON body and a response
 * typed as ChargeResponseData.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using Sydenor.Backend.Coins.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Coins.Api
{
    public class PostChargeApiGatewayOperation : BaseAuthApiGatewayOperation<ChargeResponseData>
    {
        private const string Endpoint = "/wallet/charges/charge";
        
        public PostChargeApiGatewayOperation(ChargeRequestData data, CancellationToken cancellationToken = default): base(HttpMethod.Post, Endpoint, cancellationToken)
        {
            // These options turn enums into camelCase strings instead of numbers, so ResourceType
            // is sent by name. The true argument still allows integer enum values.
            var serializationOptions = new JsonSerializerOptions
            {
                Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true) }
            };
            
            SetJsonBody(data, serializationOptions);
        }
    }
}
