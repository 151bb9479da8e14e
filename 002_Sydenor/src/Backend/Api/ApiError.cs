/*
 * Holds an error code and message from an API response, printable for logs.
 */
namespace Sydenor.Backend.Api
{
    public class ApiError
    {
        public string Code;
        public string Message;

        public override string ToString()
        {
            return "code: " + Code + ", message: " + Message;
        }
    }
}
