/*
 * ApiErrorException subtype that ApiOperation throws for error code "404".
 */
namespace Sydenor.Backend.Api
{
    public class ApiNotFoundErrorException : ApiErrorException
    {
        public ApiNotFoundErrorException(ApiError error) : base(error) {}
    }
}
