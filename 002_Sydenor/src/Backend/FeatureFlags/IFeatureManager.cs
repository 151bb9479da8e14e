/*
 * A flag check marked obsolete; its attribute points callers to IFeatureFlagManager.
 */
namespace Sydenor.Backend.FeatureFlags
{
    [System.Obsolete("Use IFeatureFlagManager instead.")]
    public interface IFeatureManager
    {
        bool HasFlag(FeatureFlag flag);
    }
}
