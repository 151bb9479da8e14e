/*
 * CheckVersions publishes these messages when it finds a required or an optional update; each
 * carries the VersionUpdateInfo that triggered it.
 */
namespace Sydenor.Backend.Updater
{
    public class UpdateAvailableMessage
    {
        public VersionUpdateInfo UpdateInfo { get; }

        public UpdateAvailableMessage(VersionUpdateInfo info)
        {
            UpdateInfo = info;
        }
    }
    
    public class UpdateRequiredMessage
    {
        public VersionUpdateInfo UpdateInfo { get; }

        public UpdateRequiredMessage(VersionUpdateInfo info)
        {
            UpdateInfo = info;
        }
    }
}
