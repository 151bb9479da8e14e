namespace Sydenor.Backend.Logging
{
    /// <summary>
    /// Knows the signed-in user for logs that are written once per user; an empty id when nobody
    /// is signed in.
    /// </summary>
    public class LogOnceManager
    {
        public string FirebaseUid { get; private set; } = string.Empty;

        public void SetFirebaseUid(string firebaseUid) => FirebaseUid = firebaseUid ?? string.Empty;
    }
}
