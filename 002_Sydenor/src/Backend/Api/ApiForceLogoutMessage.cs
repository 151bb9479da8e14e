/*
 * Immutable message carrying a FirebaseUid and an InvalidClient flag, both set once in the
 * constructor.
 */
namespace Sydenor.Backend.Api
{
    public class ApiForceLogoutMessage
    {
        public readonly string FirebaseUid;
        public readonly bool InvalidClient;

        public ApiForceLogoutMessage(string firebaseUid, bool invalidClient)
        {
            InvalidClient = invalidClient;
            FirebaseUid = firebaseUid;
        }
    }
}
