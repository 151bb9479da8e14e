/*
 * Wraps an ApiError; the base message is "Code: Message", or null when error is null.
 */
namespace Sydenor.Backend.Api
{
    public class ApiErrorException : ApiException
    {
        public ApiError Error { get; }
        
        public ApiErrorException(ApiError error) : 
            base(error == null ? null : error.Code + ": " + error.Message)
        {
            Error = error;
        }
    }
}
