/*
 * Authenticated GET of the "personal-records" gateway endpoint, returning a PersonalRecordData
 * array. The response content is read in full before parsing, and a constant-delay retry policy
 * applies.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.PersonalRecords.Api
{
    public class PersonalRecordsApiGatewayOperation : BaseAuthApiGatewayOperation<PersonalRecordData[]>
    {
        private const string Endpoint = "personal-records";

        public PersonalRecordsApiGatewayOperation(CancellationToken cancellationToken = default)
            : base(HttpMethod.Get, Endpoint, HttpCompletionOption.ResponseContentRead,
                new RetryHttpRequestAsyncPolicy.Builder().WithConstDelay(2, 2).Build(), cancellationToken)
        {
        }
    }
}
