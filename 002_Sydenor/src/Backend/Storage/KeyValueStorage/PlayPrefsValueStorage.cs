/*
 * Keeps a string-to-string dictionary in Unity PlayerPrefs under the single key data_root. The
 * constructor reads and deserializes the stored JSON into keyValues. Save serializes at call time
 * and queues the PlayerPrefs write and flush on the UI thread.
 */
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils;
using System;
using Caliburn.Micro;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;

namespace Sydenor.Backend.Storage.KeyValueStorage
{
    public class PlayPrefsValueStorage : DictionaryValueStorage
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        private const string DataRootName = "data_root";

        public PlayPrefsValueStorage()
            : base(null)
        {
            if (UnityEngine.PlayerPrefs.HasKey(DataRootName))
            {
                try
                {
                    var storedData = UnityEngine.PlayerPrefs.GetString(DataRootName);
                    this.keyValues = JsonUtils.ToObject<System.Collections.Generic.Dictionary<string, string>>(storedData);
                }
                catch (Exception ex)
                {
                    // A failed parse is only logged, so construction still succeeds and keyValues
                    // keeps whatever the base constructor left.
                    Log.Warn(ex, $"cannot read storage data from playperfs");
                }
            }
        }
        
        private void SaveDataOnUIThread(string data)
        {
            UnityEngine.PlayerPrefs.SetString(DataRootName, data);
            UnityEngine.PlayerPrefs.Save();
        }

        public override void Save()
        {
            // Serializing before dispatch fixes the snapshot, so changes made after Save returns
            // are not in this write.
            var data = JsonUtils.ToJSON(this.keyValues);

            Execute.BeginOnUIThread(() => {
                SaveDataOnUIThread(data);
            });
        }
    }
}
