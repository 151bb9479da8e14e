/*
 * Debug and editor flags, the application data path, and the build number.
 */
namespace PeldaRia.Configurations
{
    public interface IBuildConfig
    {
        bool IsDebug { get; }
        bool IsEditor { get; }
        string ApplicationDataPath { get; }
        string BuildNumber { get; }
    }
}
