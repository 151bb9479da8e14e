/*
 * Holds the multiplayer server address and the connection limitation for a session, and a debug
 * endpoint setting can replace the address.
 */
using MPCommon.Messages;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Multiplayer.Model
{
    public class MultiplayerServerInfo
    {
        private readonly string connectionString;

        public string ConnectionString
        {
            get
            {
                // A non-empty debug endpoint wins over the stored address on every read, even when
                // the object was built with a real address.
                if (!string.IsNullOrEmpty(AppConfig.DebugMpEndpoint))
                {
                    return AppConfig.DebugMpEndpoint;
                }
                return connectionString;
            }
        }

        public ConnectionLimitationStatus ConnectionLimitation { get; }

        public MultiplayerServerInfo(string connectionString, ConnectionLimitationStatus connectionLimitation)
        {
            this.connectionString = connectionString;
            ConnectionLimitation = connectionLimitation;
        }
    }
}
