/*
 * Exposes build facts of the running app, read from SystemConfig and Unity's Application, through
 * one lazily made instance.
 */
using UnityEngine;

namespace PeldaRia.Configurations
{
    /// <summary>
    /// The one build information of the running app.
    /// </summary>
    public class BuildConfig : IBuildConfig
    {
        private static BuildConfig instance;

        public static BuildConfig GetInstance() => instance ??= new BuildConfig();

        /// <summary>
        /// True for debug or development builds, and always in the editor.
        /// </summary>
        public bool IsDebug => SystemConfig.IsDebugBuildMacro || SystemConfig.IsDevBuildMacro || SystemConfig.IsEditor;

        public bool IsEditor => SystemConfig.IsEditor;

        public string ApplicationDataPath => Application.persistentDataPath;

        public string BuildNumber => Application.version;
    }
}
