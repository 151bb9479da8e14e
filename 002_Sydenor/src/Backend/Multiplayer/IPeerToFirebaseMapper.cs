/*
 * Maps an int peer id to a Firebase uid, either directly or through a bool-returning form with an
 * out parameter.
 */
namespace Sydenor.Backend.Multiplayer
{
    public interface IPeerToFirebaseMapper
    {
        string GetFirebaseUidByPeerId(int peerId);
        bool TryGetFirebaseUidByPeerId(int peerId, out string firebaseUid);
    }
}
