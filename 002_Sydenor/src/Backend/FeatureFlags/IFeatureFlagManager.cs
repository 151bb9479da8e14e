/*
 * Feature flag access for a user: InitAsync takes the user profile, OnUserLogout ends that
 * session, and the typed getters take a caller-supplied default.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.User.Model;

namespace Sydenor.Backend.FeatureFlags
{
    public interface IFeatureFlagManager : IDisposable
    {
        Task InitAsync(IUserProfile userProfile);

        void OnUserLogout();

        bool GetBool(FeatureFlag flag, bool defaultValue = false);

        int GetInt(FeatureFlag flag, int defaultValue = 0);

        float GetFloat(FeatureFlag flag, float defaultValue = 0f);

        string GetString(FeatureFlag flag, string defaultValue = null);
    }
}
