/*
 * Init takes optional initial settings, Load returns the data, and Save and SaveIf come from
 * IDataEditable.
 */
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Settings
{
    public interface IAppSettingsManager : IDataEditable<AppSettingsData>
    {
        void Init(AppSettingsData? initialSettings = null);
        AppSettingsData Load();
    }
}
